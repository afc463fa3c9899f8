/*
 * Starts the window through WindowRunner with faulty and with good command lines. A faulty line
 * must close the window before the test callback runs, leave the exit code at Cancel and show
 * exactly its one message. A good line opens the window with the stored proxy settings, and a
 * second window built meanwhile is refused by the running-copy check.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;
using static NetAffxDownloadTool.Properties.Resources;

namespace NetAffxDownloadTool.Tests
{
    public class StartTests
    {
        /// <summary>
        /// One fixed folder shared by both tests; the tool creates it when needed.
        /// </summary>
        private static readonly string Library = Path.Combine(Path.GetTempPath(), "netaffx-start-library");

        [Fact]
        public void BadCommandLine_EndsWithCancelAfterItsMessage()
        {
            // GetTempFileName creates a real file, so a library path below it cannot be created.
            string aFile = Path.GetTempFileName();
            // Order matters: an unknown flag is reported before anything else, and the key is
            // checked before the library folder.
            var cases = new[]
            {
                (new string[0], NoArguements),
                (new[] { "-key", "me@example.com:pw", "-library", Library, "-debug", "true" }, InvalidCommandLineArguement),
                (new[] { "-library", Library }, NetAffxKeyNotProvided),
                (new[] { "-key", "me@example.com", "-library", Library }, NetAffxKeyNotProvided),
                (new[] { "-key", "me@example.com:pw" }, LibPathNotProvided),
                (new[] { "-key", "me@example.com:pw", "-library", Path.Combine(aFile, "library") }, LibraryPathError),
                (new[] { "-key", "me@example.com:pw", "-library", Library, "-program", "", "-version", "2.4" }, ProgramNameNotProvided),
                (new[] { "-key", "me@example.com:pw", "-library", Library, "-program", "IGV", "-version", "new" }, ProgramVersionNotProvided),
            };
            foreach (var (args, message) in cases)
            {
                var runner = new WindowRunner();
                bool opened = false;
                // The callback never runs, because Load closes a window that took no mutex.
                Assert.Equal((int)NetAffxResult.Cancel, runner.Run(args, form => opened = true));
                Assert.False(opened);
                Assert.Equal(new[] { message }, runner.Messages);
            }
        }

        [Fact]
        public void GoodCommandLine_OpensWindowWithStoredProxySettings_WhileAnotherStartIsRefused_AndCancelEndsWithCancel()
        {
            var stored = new ProxySettings();
            Assert.True(stored.GetStoredProxyInfo());
            Assert.True(stored.SaveProxySettings("3128", "proxy.example.com", "proxyuser", "proxypwd", true));
            var args = new[] { "-key", "me@example.com:pw", "-library", Library, "-program", "IGV", "-version", "2.4" };
            var runner = new WindowRunner();
            int secondExit = -1;

            int exit = runner.Run(args, form =>
            {
                Assert.True(WindowRunner.Field<CheckBox>(form, "checkBoxProxyEnabled").Checked);
                Assert.Equal("proxy.example.com", WindowRunner.Field<TextBox>(form, "textBoxAddress").Text);
                Assert.Equal("3128", WindowRunner.Field<TextBox>(form, "textBoxPort").Text);
                Assert.Equal("proxyuser", WindowRunner.Field<TextBox>(form, "textBoxUser").Text);
                Assert.Equal("proxypwd", WindowRunner.Field<TextBox>(form, "textBoxPassword").Text);
                // Built while the first window holds the mutex, so only its constructor runs. It
                // shows ToolIsRunning and keeps exitResult at Cancel.
                using (var second = new NetAffxDownload(WindowRunner.CommandLine(args)))
                    secondExit = second.exitResult;
                WindowRunner.Field<Button>(form, "buttonCancel").PerformClick();
            });

            Assert.Equal((int)NetAffxResult.Cancel, secondExit);
            Assert.Equal((int)NetAffxResult.Cancel, exit);
            Assert.Equal(new[] { ToolIsRunning, CanceledDownload }, runner.Messages);
        }
    }
}
