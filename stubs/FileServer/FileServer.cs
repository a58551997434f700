// Stand-in for the app's file servers (blob storage accounts, their containers of packs): serves a folder over HTTP on this
// machine. Each container is a subfolder: a GET of <container>/<name> answers that file, a GET of
// <container>?restype=container&comp=list the storage service's XML listing of the files whose names start with the
// prefix asked, a GET of a folder an empty page; anything else is not found.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace FileServer
{
    public class FileServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        /// <summary>Serves the folder on the port given, else on a free one.</summary>
        public FileServer(string folder, int port = 0)
        {
            Folder = Path.GetFullPath(folder);
            if (port == 0)
            {
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
            }
            Address = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(Address + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public string Folder { get; }

        /// <summary>The server's address, for the app's setting.</summary>
        public string Address { get; }

        /// <summary>Serves the folder given until the process ends: <c>FileServer folder [port]</c>.</summary>
        static void Main(string[] args)
        {
            using var server = new FileServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 0);
            Console.WriteLine(server.Address);
            Thread.Sleep(Timeout.Infinite);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(context.Request, context.Response); }
                catch (Exception) { context.Response.StatusCode = 500; }
                context.Response.Close();
            }
        }

        protected virtual void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = Path.Combine(Folder, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/'));
            if (request.QueryString["comp"] == "list" && Directory.Exists(path))
                Send(response, "application/xml", Encoding.UTF8.GetBytes(Listing(path, request.QueryString["prefix"] ?? "").ToString()));
            else if (File.Exists(path))
                Send(response, "application/octet-stream", File.ReadAllBytes(path));
            else if (!Directory.Exists(path))
                response.StatusCode = 404;
        }

        protected static void Send(HttpListenerResponse response, string contentType, byte[] body)
        {
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        /// <summary>The container's files whose names (paths in the container, '/'-separated) start with the prefix.</summary>
        XDocument Listing(string container, string prefix) => new XDocument(
            new XElement("EnumerationResults",
                new XAttribute("ServiceEndpoint", Address + "/"),
                new XAttribute("ContainerName", Path.GetFileName(container)),
                new XElement("Prefix", prefix),
                new XElement("Blobs", Directory.GetFiles(container, "*", SearchOption.AllDirectories)
                    .Select(file => (file, name: Path.GetRelativePath(container, file).Replace(Path.DirectorySeparatorChar, '/')))
                    .Where(blob => blob.name.StartsWith(prefix, StringComparison.Ordinal))
                    .OrderBy(blob => blob.name, StringComparer.Ordinal)
                    .Select(blob => new XElement("Blob",
                        new XElement("Name", blob.name),
                        new XElement("Properties",
                            new XElement("Last-Modified", File.GetLastWriteTimeUtc(blob.file).ToString("R")),
                            new XElement("Content-Length", new FileInfo(blob.file).Length),
                            new XElement("BlobType", "BlockBlob"))))),
                new XElement("NextMarker")));

        public void Dispose() => listener.Close();
    }
}
