/*
 * Runs one NetAffx library download for a Windows Forms caller. Download first checks that the
 * configured NetAffx URL can be reached, through the proxy if one is enabled. It then fetches each
 * array family's filter info files into a throwaway temp folder and reads from their XML the file
 * types this program may use. Families with matching types go back to the download library for the
 * real download. Its completion callback fills the success, failure and downloaded fields, which
 * Download reads to pick a NetAffxResult and message; all this state is reset on each call.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Net;
using AffxNetAffx;

namespace NetAffxDownloadTool
{
    internal class NetAffxHelper
    {
        /// <summary>
        /// Names of array families whose completion callback reported Success, and of those that
        /// reported any other status; both lists are replaced at the start of every Download.
        /// </summary>
        private List<string> _successfulArrays = new List<string>();
        private List<string> _failedArrays = new List<string>();
        /// <summary>
        /// Set once any callback list contains a file marked FileDownloaded; this is what separates
        /// newly downloaded files from a library that is already up to date.
        /// </summary>
        private bool _filesDownloaded;
        /// <summary>
        /// Set by the first completion callback; if the library never reports a family it stays
        /// false, and Download treats the run as nothing downloaded.
        /// </summary>
        private bool _arrayTypesSelected;
        /// <summary>
        /// _netAffxURL is only opened to test connectivity, while _netAffxFullURL becomes the
        /// downloader's annotation listing base.
        /// </summary>
        private readonly string _netAffxURL;
        private readonly string _netAffxFullURL;
        /// <summary>
        /// Progress bar owned by the caller, stored per call so the step helpers can reach it.
        /// </summary>
        ProgressBar progressBar;

        public NetAffxHelper(string netAffxURL, string netAffxFullURL)
        {
            _netAffxURL = netAffxURL;
            _netAffxFullURL = netAffxFullURL;
        }

        /// <summary>
        /// Returns CorrectUserInfo when connectivity fails or the user chooses to retry after a
        /// listing error, and Cancel when they decline that retry. Every exception, and every run
        /// that downloads nothing new, gives NoFilesDownloaded.
        /// </summary>
        public NetAffxResult Download(string libraryPath, string netAffxEmail, string netAffxPwd, List<string> annotationTypes, string programName, string programVersion, IProxySettings proxySettings, ProgressBar pBar)
        {
            // Reset per-run state so a second call on the same instance does not reuse the results
            // of the first.
            _filesDownloaded = false;
            _successfulArrays = new List<string>();
            _failedArrays = new List<string>();
            _arrayTypesSelected = false;

            progressBar = pBar;
            InitializeProgressBar();
            
            StepProgressBar();
            // Create a random folder for temp downloads
            string tempFolder;
            // Try fresh GUID names until one is unused under libraryPath, so the temp folder never
            // mixes with existing content.
            do
            {
                tempFolder = Path.Combine(libraryPath, "tmp-" + Guid.NewGuid());
            }
            while (Directory.Exists(tempFolder));
            Directory.CreateDirectory(tempFolder);
           
            string message; 
            // This check runs before the try block, so its failure path has to hide the bar and
            // delete the temp folder itself; the finally below does not cover it.
            if (!CheckInternetConfig(proxySettings.proxyEnabled, proxySettings.proxyAddr, proxySettings.proxyPort, proxySettings.proxyUser, proxySettings.proxyPassword, out message))
            {
                MsgBox.ShowMessage(message);
                progressBar.Visible = false;
                TryDeleteFolder(tempFolder);
                return NetAffxResult.CorrectUserInfo;
            }
            StepProgressBar();
            // Initialize downloader
            var netAffxDownload = new NetAffxDownLoadLibrary(libraryPath, proxySettings.proxyEnabled, proxySettings.proxyAddr, proxySettings.proxyPort, proxySettings.proxyUser, proxySettings.proxyPassword)
            {
                NetAffxAnnotationListingUrlBase = _netAffxFullURL
            };
            // This callback is what fills the result fields read after DownloadLibraryFiles; the
            // finally detaches it.
            netAffxDownload.OnDownloadCompleted += netAffxDownload_OnDownloadCompleted;

            try
            {
                // Get list of available library files
                Dictionary<string, LibraryFileDetailList> allLibFileList;
                string errorMessage;
                bool getInfoSuccess = netAffxDownload.GetAllLibraryFilesInfo(netAffxEmail, netAffxPwd, out allLibFileList, out errorMessage);
                if (!getInfoSuccess)
                {
                    // Answering Yes returns CorrectUserInfo and leaves any retry to the caller;
                    // answering No logs the error and returns Cancel.
                    StepProgressBar();
                    var msgResult = MessageBox.Show($"{errorMessage}\n\nDo you want to retry?", "NetAffx Download Service", MessageBoxButtons.YesNo);
                    if (msgResult != DialogResult.Yes)
                    {
                        NetAffxLog.Log(errorMessage);
                        return NetAffxResult.Cancel;
                    }
                    return NetAffxResult.CorrectUserInfo;
                }

                List<LibraryFileDetailList> downloadStipulatedLibFileList = new List<LibraryFileDetailList>();

                foreach (LibraryFileDetailList allFamilyArrayInfo in allLibFileList.Values)
                {
                    // Collects, case-insensitively and without duplicates, the file types allowed
                    // for this one family across all its filter info files.
                    HashSet<string> fileTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                    // Only entries whose AnnotationType is in annotationTypes are treated as
                    // filter info files; List.Contains compares case-sensitively here.
                    foreach (var filterInfoFileDetail in allFamilyArrayInfo.Where(l => annotationTypes.Contains(l.AnnotationType)))
                    {
                        StepProgressBar();
                        // Generate random file name for zip
                        string zipFileName = null;
                        // Each zip gets a unique GUID name inside the temp folder and is deleted
                        // right after unzipping; the extracted file is then looked up under its
                        // listed FileName.
                        do
                        {
                            zipFileName = Path.Combine(tempFolder, Guid.NewGuid() + ".zip");
                        }
                        while (File.Exists(zipFileName));

                        netAffxDownload.DownloadFileAndUnzip(filterInfoFileDetail.URL, zipFileName, tempFolder);
                        TryDeleteFile(zipFileName);

                        var filterInfoFilePath = Path.Combine(tempFolder, filterInfoFileDetail.FileName);
                        StepProgressBar();
                        // Read filter info file
                        if(!string.IsNullOrEmpty(programName))
                        {
                            ReadFilterInfoFile(filterInfoFilePath, fileTypes, programName, programVersion);
                        }
                        else
                        {
                            ReadFilterInfoFile(filterInfoFilePath, fileTypes);
                        }
                        
                        StepProgressBar();
                        // Deleting the extracted file means that if a later unzip produces no file
                        // of that name, ReadFilterInfoFile finds nothing instead of rereading this
                        // one.
                        TryDeleteFile(filterInfoFilePath);
                    }

                    // A family with no allowed types is skipped; otherwise only its files of those
                    // types are kept, and a family whose filtered list is empty is dropped as
                    // well.
                    if (fileTypes.Count > 0)
                    {
                        var downloadStipulatedInfo = netAffxDownload.FilterByFileTypes(allFamilyArrayInfo, fileTypes);
                        if (downloadStipulatedInfo.Count > 0)
                        {
                            downloadStipulatedLibFileList.Add(downloadStipulatedInfo);
                        }
                    }
                }

                // Temp files are cleared before the real download; the finally repeats the delete,
                // which does nothing because TryDeleteFolder checks that the folder exists first.
                TryDeleteFolder(tempFolder);

                List<string> messageList = new List<string>();
                
                // If no family is left to download, the run ends as NoFilesDownloaded without
                // showing a message.
                if (downloadStipulatedLibFileList.Count > 0)
                {
                    netAffxDownload.DownloadLibraryFiles(downloadStipulatedLibFileList);
                }
                else
                {
                    return NetAffxResult.NoFilesDownloaded;
                }

                // These fields are read as soon as DownloadLibraryFiles returns, so they hold
                // whatever the completion callbacks recorded by then.
                if (!_arrayTypesSelected)
                {
                    return NetAffxResult.NoFilesDownloaded;
                }
                
                // For example, successes A and B plus failure C show one message naming both lists
                // and return SuccessAndFailed; failures alone return Failed without a message
                // here.
                if(_filesDownloaded)
                {
                    if (_successfulArrays.Count > 0)
                    {
                        var result = NetAffxResult.Success;
                        var downloadSuccessMessage = string.Format(Properties.Resources.SuccessfulDownload, string.Join(", ", _successfulArrays));
                        messageList.Add(downloadSuccessMessage);

                        if (_failedArrays.Count > 0)
                        {
                            var downloadFailedMessage = string.Format(Properties.Resources.DownloadFailed, string.Join(", ", _failedArrays));
                            NetAffxLog.Log(downloadFailedMessage);
                            messageList.Add(downloadFailedMessage);
                            result = NetAffxResult.SuccessAndFailed;
                        }

                        MsgBox.ShowMessage(string.Join("\r\n", messageList));
                        return result;
                    }
                    else if (_failedArrays.Count > 0)
                    {
                        return NetAffxResult.Failed;
                    }
                    else
                    {
                        return NetAffxResult.NoFilesDownloaded;
                    }
                }
                else
                {
                    // Reaching this point means no family reported a newly downloaded file, even
                    // if its status was Success, so the library is reported as up to date.
                    var upToDateMessage = "Your library folder for the selected array type(s) is up-to-date. There are no additional NetAffx Library Files available for download.";
                    MsgBox.ShowMessage(upToDateMessage);
                    return NetAffxResult.NoFilesDownloaded;
                }
            }
            catch (Exception ex)
            {
                // Any exception lands here, including XML or version parse errors from the filter
                // info files, and is shown, logged and mapped to NoFilesDownloaded.
                MsgBox.ShowMessage("An error occured while downloading library files: " + ex.Message);
                NetAffxLog.Log(ex.Message);
                return NetAffxResult.NoFilesDownloaded;
            }
            finally
            {
                // Runs on every path inside the try, including the early returns above.
                progressBar.Visible = false;
                TryDeleteFolder(tempFolder);
                netAffxDownload.OnDownloadCompleted -= netAffxDownload_OnDownloadCompleted;
            }
        }

        /// <summary>
        /// Called by the downloader for each finished family. It records the family's name by
        /// status and, until a downloaded file has been seen, scans the list for one marked
        /// FileDownloaded.
        /// </summary>
        private void netAffxDownload_OnDownloadCompleted(LibraryFileDetailList arrayFileList)
        {
            _arrayTypesSelected = true;
            if (arrayFileList.Status == DownloadStatus.Success)
            {
                _successfulArrays.Add(arrayFileList.Name);
            }
            else
            {
                _failedArrays.Add(arrayFileList.Name);
            }

            // Once the flag is set, later callbacks skip the scan, since within a run it only goes
            // from false to true.
            if (!_filesDownloaded)
            {
                foreach (var libraryFileDetail in arrayFileList)
                {
                    if (libraryFileDetail.FileDownloaded)
                    {
                        _filesDownloaded = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the top-level files one by one, then removes the folder recursively; any failure
        /// is swallowed so a cleanup error does not replace the outcome.
        /// </summary>
        private static void TryDeleteFolder(string folderPath)
        {
            try
            {
                if (Directory.Exists(folderPath))
                {
                    foreach (var file in Directory.GetFiles(folderPath))
                    {
                        TryDeleteFile(file);
                    }
                    Directory.Delete(folderPath, true);
                }
            }
            catch { }
        }

        /// <summary>
        /// A missing file is ignored and any delete error is swallowed.
        /// </summary>
        private static void TryDeleteFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch { }
        }

        /// <summary>
        /// Takes the first appControl whose appName equals programName exactly and whose
        /// minAppVersion is at most programVersion. It adds the visualization and analysis file
        /// types when that section supports this process's bitness, plus any fileType listed
        /// directly under appControl. For example, programVersion 2.1 against minAppVersion 2.0.5
        /// qualifies, because the minor parts compare 1 &gt; 0.
        /// </summary>
        private void ReadFilterInfoFile(string filePath, HashSet<string> fileTypes, string programName, string programVersion)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                return;

            var xmlDocument = new XPathDocument(filePath);
            var nav = xmlDocument.CreateNavigator();
            var appControlNodes = nav.Select("ArrayInformation/appControl");

            if (appControlNodes == null)
                return;

            foreach (XPathNavigator appControlNode in appControlNodes)
            {
                var appName = appControlNode.GetAttribute("appName", string.Empty);
                if (appName.Equals(programName))
                {
                    var minAppVersion = appControlNode.GetAttribute("minAppVersion", string.Empty);
                    // Version.Parse throws on a missing or malformed version, which ends the whole
                    // run through Download's catch.
                    var minVersion = Version.Parse(minAppVersion);
                    var appVersion = Version.Parse(programVersion);
                    if (appVersion >= minVersion)
                    {
                        ProcessNode(appControlNode, "visualization", fileTypes);
                        ProcessNode(appControlNode, "analysis", fileTypes);
                        GetFileTypes(appControlNode, fileTypes);
                        // Only the first qualifying appControl counts; later entries for the same
                        // app are ignored.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Without a program name, gathers every non-blank fileType name under analysis/fileTypes
        /// in all appControl entries, ignoring app names, versions and platforms.
        /// </summary>
        private void ReadFilterInfoFile(string filePath, HashSet<string> fileTypes)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                return;

            var xmlDocument = new XPathDocument(filePath);
            var nav = xmlDocument.CreateNavigator();
            var appControlNodes = nav.Select("ArrayInformation/appControl");

            if (appControlNodes == null)
                return;

            foreach (XPathNavigator appControlNode in appControlNodes)
            {
                XPathNavigator analysisNode = appControlNode.SelectSingleNode("analysis");

                if (analysisNode != null)
                {
                    var fileTypeNodes = analysisNode.Select("fileTypes/fileType");
                    if (fileTypeNodes != null)
                    {
                        foreach (XPathNavigator fileTypeNode in fileTypeNodes)
                        {
                            var fileType = fileTypeNode.GetAttribute("name", string.Empty);

                            if (!string.IsNullOrWhiteSpace(fileType))
                                fileTypes.Add(fileType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds the file types of one named child of appControl, but only when that child exists
        /// and lists a platform that matches this process.
        /// </summary>
        public void ProcessNode(XPathNavigator appControlNode, string nodeToFind, HashSet<string> fileTypes)
        {
            XPathNavigator nodeNeeded = appControlNode.SelectSingleNode(nodeToFind);
            if (nodeNeeded != null)
            {
                if (PlatformSupported(nodeNeeded))
                {
                    GetFileTypes(nodeNeeded, fileTypes);
                }
            }
        }

        /// <summary>
        /// Adds each non-blank name attribute found under fileTypes/fileType; the set drops
        /// duplicates regardless of case.
        /// </summary>
        public void GetFileTypes(XPathNavigator node, HashSet<string> fileTypes)
        {
            var fileTypeNodes = node.Select("fileTypes/fileType");
            if (fileTypeNodes != null)
            {
                foreach (XPathNavigator fileTypeNode in fileTypeNodes)
                {
                    var fileType = fileTypeNode.GetAttribute("name", string.Empty);
                    if (!string.IsNullOrWhiteSpace(fileType))
                        fileTypes.Add(fileType);
                }
            }
        }

        /// <summary>
        /// True when any osPlatform under platformsSupported has a bitWidth matching this process;
        /// a node without platformsSupported counts as unsupported.
        /// </summary>
        public bool PlatformSupported(XPathNavigator node)
        {
            XPathNavigator platforms = node.SelectSingleNode("platformsSupported");
            if (platforms == null)
            {
                return false;
            }
            else
            {
                // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so a 64-bit run
                // matches only bitWidth 64, and a 32-bit run only bitWidth 32.
                string platform = Convert.ToString(IntPtr.Size);
                var osPlatformNodes = platforms.Select("osPlatform");
                if (osPlatformNodes != null)
                {
                    foreach (XPathNavigator osPlatformNode in osPlatformNodes)
                    {
                        var bitWidth = osPlatformNode.SelectSingleNode("bitWidth");
                        if ((bitWidth.Value == "64" && platform == "8") || (bitWidth.Value == "32" && platform == "4"))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds an optional proxy and opens _netAffxURL through it. Success means the stream
        /// opened, and the text of any exception becomes message.
        /// </summary>
        private bool CheckInternetConfig(bool proxyEnabled, string proxyAddress, string proxyPort, string proxyUser, string proxyPassword, out string message)
        {
            message = string.Empty;

            string proxyAddressUrl = null;
            
            if (proxyEnabled)
            {
                // An enabled proxy without an address or port shows its own message and returns
                // false, leaving message empty.
                if (string.IsNullOrEmpty(proxyAddress) || string.IsNullOrEmpty(proxyPort))
                {
                    MsgBox.ShowMessage(Properties.Resources.IncompleteInformation + "\n\r Proxy Address " + "\n\r Proxy Port");
                    return false;
                }

                // For example, address A and port 8080 give the proxy string A:8080.
                proxyAddressUrl = proxyAddress;
                if (!string.IsNullOrEmpty(proxyPort))
                {
                    proxyAddressUrl += ":" + proxyPort;
                }
            }
            else
            {
                proxyAddressUrl = string.Empty;
            }

            WebClient webClient = new WebClient();
            try
            {
                // When the proxy is disabled the string is empty, and WebClient keeps its default
                // proxy.
                if (!(string.IsNullOrEmpty(proxyAddressUrl)))
                {
                    webClient.Proxy = new WebProxy(proxyAddressUrl, false);

                    // Credentials are attached only when both user and password are present.
                    if (!(string.IsNullOrEmpty(proxyUser)) && !(string.IsNullOrEmpty(proxyPassword)))
                    {
                        webClient.Proxy.Credentials = new NetworkCredential(proxyUser, proxyPassword);
                    }
                    else
                    {
                        webClient.Proxy.Credentials = null;
                    }

                }

                // Opening and disposing the stream is the whole test; no content is read.
                using (var stream = webClient.OpenRead(_netAffxURL))
                {
                    message = null;
                    return true;
                }
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
            finally
            {
                webClient.Dispose();
            }
        }

        /// <summary>
        /// Resets the caller's bar to a 0 to 100 range, starting at 0, and shows it.
        /// </summary>
        private void InitializeProgressBar()
        {
            progressBar.Maximum = 100;
            progressBar.Minimum = 0;
            progressBar.Value = progressBar.Minimum;
            progressBar.Visible = true;
        }
        /// <summary>
        /// Advances by one and wraps from 100 back to 0, so the bar cycles rather than measuring
        /// real progress; errors from setting Value are ignored.
        /// </summary>
        private void StepProgressBar()
        {
            try
            {
                if (progressBar.Value < progressBar.Maximum)
                {
                    progressBar.Value = progressBar.Value + 1;
                }
                else
                {
                    progressBar.Value = 0;
                }
            }
            catch { }
        }
    }
}
