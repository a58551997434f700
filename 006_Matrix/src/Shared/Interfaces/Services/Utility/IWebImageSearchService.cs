/*
 * Internal image search contract. A paged query returns an HttpRequestResult and defaults to 35
 * results on page 1 at original resolution; there are also single and batch byte downloads.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Utility;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services.Utility
{
    internal interface IWebImageSearchService
    {
        Task<HttpRequestResult> SearchImagesAsync(string query, int perPage = 35, int page = 1, MediaResolution quality = MediaResolution.Original);

        Task<byte[]> DownloadImageAsync(string url);

        Task<IEnumerable<byte[]>> DownloadImagesAsync(IEnumerable<string> imagePaths);
    }
}
