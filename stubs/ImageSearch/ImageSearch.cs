// Stand-in for the web image search service (the Pexels API): a GET of /v1/search?query=..&per_page=..&page=.. answers, in
// the service's JSON, the images of a folder on this machine whose file names hold a word of the query (one page of
// them, by name), each size of a photo being the image itself; the images are served from the folder by address.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading;

namespace ImageSearch
{
    public class ImageSearchServer : FileServer.FileServer
    {
        static readonly string[] Sizes = { "original", "large2x", "large", "medium", "small", "portrait", "landscape", "tiny" };

        public ImageSearchServer(string folder, int port = 0) : base(folder, port) { }

        /// <summary>The search address, for the app's setting.</summary>
        public string SearchAddress => Address + "/v1/search";

        /// <summary>Answers searches on the images of the folder given until the process ends: <c>ImageSearch folder [port]</c>.</summary>
        static void Main(string[] args)
        {
            using var server = new ImageSearchServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 0);
            Console.WriteLine(server.SearchAddress);
            Thread.Sleep(Timeout.Infinite);
        }

        protected override void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            if (request.Url.AbsolutePath != "/v1/search")
            {
                base.Answer(request, response);
                return;
            }
            var words = (request.QueryString["query"] ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int perPage = int.Parse(request.QueryString["per_page"] ?? "15"), page = int.Parse(request.QueryString["page"] ?? "1");
            var found = Directory.GetFiles(Folder).Select(Path.GetFileName)
                .Where(name => words.Any(word => Path.GetFileNameWithoutExtension(name).Contains(word, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(name => name, StringComparer.Ordinal).ToList();
            var photos = found.Skip((page - 1) * perPage).Take(perPage)
                .Select(name => new { src = Sizes.ToDictionary(size => size, size => Address + "/" + Uri.EscapeDataString(name)) });
            Send(response, "application/json", JsonSerializer.SerializeToUtf8Bytes(new { page, per_page = perPage, photos, total_results = found.Count }));
        }
    }
}
