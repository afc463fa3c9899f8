using System;
using System.Windows.Forms;

namespace NetAffxDownloadTool
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// returns a result indicating whether the download
        /// was succesfull, partially successful, or failed.
        /// </summary>
        [STAThread]
        static int Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            NetAffxDownload form = new NetAffxDownload(Environment.GetCommandLineArgs());            

            Application.Run(form);

            // The form's exitResult, read after its window closes, becomes the process exit code
            // returned by Main.
            return form.exitResult;
        }
    }
}
