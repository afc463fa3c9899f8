// Stand-in for the maker's NetAffx download library (AffxNetAffx), which no package registry serves.
// It holds only the members that NetAffxHelper calls, and does their work for real against the
// NetAffx server stand-in (stubs/NetAffxServer): the listing is a POST of the account to the
// listing address, answered with <listing><file array=".." annotationType=".." name=".." url=".."/></listing>.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace AffxNetAffx
{
    public enum DownloadStatus
    {
        Success,
        Failed
    }

    public class LibraryFileDetail
    {
        public string AnnotationType { get; set; }
        public string FileName { get; set; }
        public string URL { get; set; }
        public bool FileDownloaded { get; set; }
    }

    public class LibraryFileDetailList : List<LibraryFileDetail>
    {
        public string Name { get; set; }
        public DownloadStatus Status { get; set; }
    }

    public class NetAffxDownLoadLibrary
    {
        private readonly string _libraryPath;
        private readonly IWebProxy _proxy;

        public NetAffxDownLoadLibrary(string libraryPath, bool proxyEnabled, string proxyAddr, string proxyPort, string proxyUser, string proxyPassword)
        {
            _libraryPath = libraryPath;
            if (proxyEnabled)
            {
                _proxy = new WebProxy(proxyAddr + ":" + proxyPort, false);
                if (!string.IsNullOrEmpty(proxyUser) && !string.IsNullOrEmpty(proxyPassword))
                    _proxy.Credentials = new NetworkCredential(proxyUser, proxyPassword);
            }
        }

        public string NetAffxAnnotationListingUrlBase { get; set; }

        public event Action<LibraryFileDetailList> OnDownloadCompleted;

        private WebClient NewWebClient()
        {
            var client = new WebClient();
            if (_proxy != null)
                client.Proxy = _proxy;
            return client;
        }

        public bool GetAllLibraryFilesInfo(string email, string password, out Dictionary<string, LibraryFileDetailList> allLibFileList, out string errorMessage)
        {
            allLibFileList = new Dictionary<string, LibraryFileDetailList>();
            errorMessage = null;
            XElement listing;
            try
            {
                using (var client = NewWebClient())
                {
                    var account = new NameValueCollection { { "email", email }, { "password", password } };
                    listing = XElement.Parse(client.Encoding.GetString(client.UploadValues(NetAffxAnnotationListingUrlBase, account)));
                }
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
                return false;
            }

            foreach (var file in listing.Elements("file"))
            {
                var array = (string)file.Attribute("array");
                LibraryFileDetailList list;
                if (!allLibFileList.TryGetValue(array, out list))
                    allLibFileList.Add(array, list = new LibraryFileDetailList { Name = array });
                list.Add(new LibraryFileDetail
                {
                    AnnotationType = (string)file.Attribute("annotationType"),
                    FileName = (string)file.Attribute("name"),
                    URL = (string)file.Attribute("url")
                });
            }
            return true;
        }

        public void DownloadFileAndUnzip(string url, string zipFileName, string folder)
        {
            using (var client = NewWebClient())
                client.DownloadFile(url, zipFileName);
            using (var zip = ZipFile.OpenRead(zipFileName))
            {
                foreach (var entry in zip.Entries)
                    entry.ExtractToFile(Path.Combine(folder, entry.FullName), true);
            }
        }

        public LibraryFileDetailList FilterByFileTypes(LibraryFileDetailList list, ICollection<string> fileTypes)
        {
            var filtered = new LibraryFileDetailList { Name = list.Name, Status = list.Status };
            filtered.AddRange(list.Where(f => fileTypes.Contains(Path.GetExtension(f.FileName).TrimStart('.'))));
            return filtered;
        }

        public void DownloadLibraryFiles(List<LibraryFileDetailList> libFileLists)
        {
            foreach (var list in libFileLists)
            {
                list.Status = DownloadStatus.Success;
                foreach (var file in list.Where(f => !File.Exists(Path.Combine(_libraryPath, f.FileName))))
                {
                    var zipFileName = Path.Combine(_libraryPath, file.FileName + ".zip");
                    try
                    {
                        DownloadFileAndUnzip(file.URL, zipFileName, _libraryPath);
                        file.FileDownloaded = true;
                    }
                    catch (Exception)
                    {
                        list.Status = DownloadStatus.Failed;
                    }
                    finally
                    {
                        File.Delete(zipFileName);
                    }
                }
                OnDownloadCompleted?.Invoke(list);
            }
        }
    }
}
