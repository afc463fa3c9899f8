using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetAffxDownloadTool.Tests
{
    /// <summary>
    /// Runs the tool's window as Program.Main does, and plays the user: every message box is read into
    /// Messages and closed (No where it asks a question), and onShown acts on the window once it shows.
    /// </summary>
    internal class WindowRunner
    {
        public readonly List<string> Messages = new List<string>();

        public int Run(string[] args, Action<NetAffxDownload> onShown = null)
        {
            NetAffxDownload form = null;
            bool shown = false;
            Exception failure = null;
            var answered = new HashSet<Form>();
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (var open in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                    {
                        if (open.GetType().Name == "MessageBoxForm" && answered.Add(open))
                        {
                            Messages.Add((string)open.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(open));
                            var buttons = open.Controls.OfType<Button>().ToList();
                            (buttons.FirstOrDefault(b => b.Text.Contains("No")) ?? buttons.First()).PerformClick();
                        }
                        else if (open == form && !shown && onShown != null)
                        {
                            shown = true;
                            // Out of the timer's tick, so that the ticks answer the message boxes it opens
                            form.BeginInvoke(new Action(() =>
                            {
                                try
                                {
                                    onShown(form);
                                }
                                catch (Exception ex)
                                {
                                    failure = ex;
                                    form.Close();
                                }
                            }));
                        }
                    }
                };
                timer.Start();
                form = new NetAffxDownload(CommandLine(args));
                Application.Run(form);
                if (failure != null)
                    throw new Exception("on the shown window: " + failure.Message, failure);
                return form.exitResult;
            }
        }

        /// <summary>What Environment.GetCommandLineArgs() gives the tool: the program, then its arguments.</summary>
        public static string[] CommandLine(string[] args)
        {
            return new[] { "NetAffxDownloadTool.exe" }.Concat(args).ToArray();
        }

        public static T Field<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }
    }
}
