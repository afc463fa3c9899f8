/*
 * Drives whole downloads through the window against a local NetAffx server. The static constructor
 * starts that server on a background thread at the address the application's own config yields.
 * Each download uses a fresh library folder, turns the proxy off and clicks Download. The tests
 * then check the exit code, the files left in the folder and the messages the runner collected.
 * The account check, the program filter and the skipping of files already present are each
 * covered.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static NetAffxDownloadTool.Properties.Resources;

namespace NetAffxDownloadTool.Tests
{
    public class DownloadTests
    {
        private const string Email = "me@example.com";
        private const string Password = "netaffx-pw";
        private static readonly string NetAffxURL;
        private static readonly string NetAffxFullURL;

        static DownloadTests()
        {
            // Reads both addresses the way the tool does, so the server listens where the tool
            // will connect.
            Assert.True(new NetAffxURLs().GetNetAffxURLs(ref NetAffxURL, ref NetAffxFullURL));
            // The server stand-in on the port that App.config names; its arguments are read here, as its thread must not wait for this type
            var serverArgs = new[] { new Uri(NetAffxURL).Port.ToString(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "netaffx-data"), Email, Password };
            // A background thread, so the endless request loop in Main does not keep the test
            // process alive.
            var server = new Thread(() => NetAffxServer.Program.Main(serverArgs)) { IsBackground = true };
            server.Start();
            // Polls until the server answers. After 50 failed tries, about five seconds, the
            // filter no longer matches and the WebException fails the type's initialization.
            for (int tries = 0; ; tries++)
            {
                try
                {
                    new WebClient().DownloadString(NetAffxURL);
                    break;
                }
                catch (WebException) when (tries < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        private static int Download(WindowRunner runner, string library, string key, params string[] program)
        {
            // Turns the proxy off and clears its fields so the request goes straight to the local
            // server; the click also saves these empty settings.
            return runner.Run(new[] { "-key", key, "-library", library }.Concat(program).ToArray(), form =>
            {
                WindowRunner.Field<CheckBox>(form, "checkBoxProxyEnabled").Checked = false;
                foreach (var field in new[] { "textBoxAddress", "textBoxPort", "textBoxUser", "textBoxPassword" })
                    WindowRunner.Field<TextBox>(form, field).Text = "";
                WindowRunner.Field<Button>(form, "buttonDownload").PerformClick();
            });
        }

        private static string NewLibrary()
        {
            // A new path that does not exist yet, one per call; the tool creates it from -library.
            return Path.Combine(Path.GetTempPath(), "netaffx-library-" + Guid.NewGuid());
        }

        private static string[] FilesIn(string library)
        {
            // Names only, sorted so the assertions do not depend on enumeration order; subfolders
            // would be listed too.
            return Directory.GetFileSystemEntries(library).Select(Path.GetFileName).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void AddressesComeFromTheShippedAppConfig()
        {
            Assert.Equal("http://localhost:8642/netaffx/", NetAffxURL);
            Assert.Equal("http://localhost:8642/netaffx/listing?format=xml&files=all", NetAffxFullURL);
        }

        [Fact]
        public void Download_FetchesTheFilesTheFiltersAllowForTheProgram_ThenIsUpToDate()
        {
            string library = NewLibrary();
            var first = new WindowRunner();
            Assert.Equal((int)NetAffxResult.Success, Download(first, library, Email + ":" + Password, "-program", "IGV", "-version", "2.4"));
            Assert.Equal(new[] { "ArrayA.cdf", "ArrayA.pgf" }, FilesIn(library));
            Assert.Equal(new[] { string.Format(SuccessfulDownload, "ArrayA") }, first.Messages);

            // A second run with the same library and program finds every file already present, so
            // it ends with NoFilesDownloaded.
            var second = new WindowRunner();
            Assert.Equal((int)NetAffxResult.NoFilesDownloaded, Download(second, library, Email + ":" + Password, "-program", "IGV", "-version", "2.4"));
            Assert.Equal(new[] { "ArrayA.cdf", "ArrayA.pgf" }, FilesIn(library));
            Assert.Contains("up-to-date", second.Messages.Single());
        }

        [Fact]
        public void Download_WithoutProgram_FetchesEveryFilterFilesAnalysisTypes()
        {
            string library = NewLibrary();
            // Without -program the set differs from the IGV run: ArrayA.cdf is left out and
            // ArrayB.cdf comes in.
            Assert.Equal((int)NetAffxResult.Success, Download(new WindowRunner(), library, Email + ":" + Password));
            Assert.Equal(new[] { "ArrayA.pgf", "ArrayB.cdf" }, FilesIn(library));
        }

        [Fact]
        public void Download_WithAWrongPassword_AnsweredNo_EndsWithCancel_AndLogsTheError()
        {
            string library = NewLibrary();
            string logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Zensaro\Common\NetAffxDownloadTool.log");
            // The log keeps earlier entries: only what this download adds counts
            string logBefore = File.Exists(logPath) ? File.ReadAllText(logPath) : "";
            var runner = new WindowRunner();
            // The server refuses the wrong password with 403. The run ends with Cancel after two
            // messages: the retry question and the cancel notice.
            Assert.Equal((int)NetAffxResult.Cancel, Download(runner, library, Email + ":wrong"));
            Assert.Equal(2, runner.Messages.Count);
            Assert.EndsWith("Do you want to retry?", runner.Messages[0]);
            Assert.Equal(CanceledDownload, runner.Messages[1]);
            Assert.Empty(FilesIn(library));
            // Searches only the text this run added, looking for the error's first line and the
            // 403 status.
            string log = File.ReadAllText(logPath).Substring(logBefore.Length);
            Assert.Contains(runner.Messages[0].Split('\n')[0], log);
            Assert.Contains("403", log);
        }
    }
}
