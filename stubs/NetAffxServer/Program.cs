// Stand-in for the NetAffx web service, which cannot be reached here: an HttpListener on localhost.
// Usage: NetAffxServer.exe <port> <data folder> <email> <password>
//   /netaffx/          answers 200 (the connection check, netAffxURL)
//   /netaffx/listing   a POST with the form fields email and password: 403 unless they match the account,
//                      else <listing> with one <file array annotationType name url/> a file <data>/<array>/<type>/<name>
//   /files/<array>/<type>/<name>   that file zipped, or 404
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace NetAffxServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string dataFolder = Path.GetFullPath(args[1]), email = args[2], password = args[3];
            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("NetAffx server stand-in listening on " + listener.Prefixes.First());
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Answer(context, dataFolder, email, password);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        private static void Answer(HttpListenerContext context, string dataFolder, string email, string password)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath;
            if (path == "/netaffx/")
            {
                Write(response, "text/plain", Encoding.UTF8.GetBytes("NetAffx"));
            }
            else if (path == "/netaffx/listing")
            {
                string body;
                using (var reader = new StreamReader(request.InputStream, request.ContentEncoding))
                    body = reader.ReadToEnd();
                // The form fields (System.Web's parser is not used: under Mono it takes over the process's configuration)
                var account = body.Split('&').Select(field => field.Split(new[] { '=' }, 2))
                    .ToDictionary(field => field[0], field => Uri.UnescapeDataString(field.Last().Replace('+', ' ')));
                string given;
                if (!account.TryGetValue("email", out given) || given != email || !account.TryGetValue("password", out given) || given != password)
                {
                    response.StatusCode = 403;
                    return;
                }
                var listing = new XElement("listing",
                    from file in Directory.GetFiles(dataFolder, "*", SearchOption.AllDirectories)
                    let parts = file.Substring(dataFolder.Length + 1).Split(Path.DirectorySeparatorChar)
                    where parts.Length == 3
                    select new XElement("file",
                        new XAttribute("array", parts[0]),
                        new XAttribute("annotationType", parts[1]),
                        new XAttribute("name", parts[2]),
                        new XAttribute("url", "http://" + request.Url.Authority + "/files/" + string.Join("/", parts.Select(Uri.EscapeDataString)))));
                Write(response, "text/xml", Encoding.UTF8.GetBytes(listing.ToString()));
            }
            else if (path.StartsWith("/files/"))
            {
                var parts = path.Substring("/files/".Length).Split('/').Select(Uri.UnescapeDataString).ToArray();
                var file = Path.Combine(dataFolder, Path.Combine(parts));
                if (parts.Length != 3 || !File.Exists(file))
                {
                    response.StatusCode = 404;
                    return;
                }
                using (var zipped = new MemoryStream())
                {
                    using (var zip = new ZipArchive(zipped, ZipArchiveMode.Create, true))
                    using (var entry = zip.CreateEntry(parts[2]).Open())
                    using (var source = File.OpenRead(file))
                        source.CopyTo(entry);
                    Write(response, "application/zip", zipped.ToArray());
                }
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        private static void Write(HttpListenerResponse response, string contentType, byte[] content)
        {
            response.ContentType = contentType;
            response.ContentLength64 = content.Length;
            response.OutputStream.Write(content, 0, content.Length);
        }
    }
}
