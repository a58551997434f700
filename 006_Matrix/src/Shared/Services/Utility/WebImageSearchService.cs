/*
 * Searches Pexels for image URLs and downloads image bytes, using one HttpClient with a 10-second
 * timeout. A search picks a locale from the current UI culture and sends one query. When a
 * non-English search succeeds with no hits, it repeats the query in en-US. Results come back as an
 * HttpRequestResult holding a mapped status and the list of URLs. The shared cts field links
 * successive searches: starting a new one cancels the search still in flight, which then reports
 * RequestAborted.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.Services.Utility;
using Matrix.Shared.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Matrix.Shared.Services.Utility
{
    public class WebImageSearchService : IWebImageSearchService
    {
        private const string ImageSearchApiKey = "YOUR_PEXELS_API_KEY";
        private const string ImageSearchEndpoint = "https://api.pexels.com/v1/search";

        private readonly HttpClient httpClient;
        private CancellationTokenSource cts;
        /// <summary>
        /// Compared case-insensitively, so "EN-us" still matches "en-US"; both lookup steps in
        /// GetBestPexelsLocale check against this set.
        /// </summary>
        private static readonly HashSet<string> _supportedPexelsLocales = new(StringComparer.OrdinalIgnoreCase)
        {
            "en-US", "en-GB", "de-DE", "es-ES", "fr-FR",
            "it-IT", "nl-NL", "pt-BR", "pt-PT", "hu-HU",
            "cs-CZ", "sv-SE", "id-ID", "pl-PL", "ja-JP",
            "zh-TW", "zh-CN", "ko-KR", "th-TH", "ru-RU",
            "tr-TR", "vi-VN",
        };
        public WebImageSearchService()
        {
            var handler = new HttpClientHandler();
            httpClient = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(10) };
        }

        /// <summary>
        /// An exact culture name in the set is used as is ("pt-BR" stays "pt-BR"). Otherwise the
        /// two-letter language picks a default region ("it-CH" gives "it-IT", "pt-AO" gives
        /// "pt-PT"). Anything else falls back to "en-US", including English cultures other than
        /// en-US and en-GB, such as "en-AU".
        /// </summary>
        private static string GetBestPexelsLocale()
        {
            // Prefer current UI culture
            var ci = CultureInfo.CurrentUICulture;
            var full = ci?.Name ?? "en-US";

            // 1) Exact public API match?
            if (_supportedPexelsLocales.Contains(full))
                return full;

            try
            {
                // 2) Map from two-letter language code
                var lang = ci?.TwoLetterISOLanguageName ?? "en";
                string mapped = lang switch
                {
                    "it" => "it-IT",
                    "es" => "es-ES",
                    "fr" => "fr-FR",
                    "de" => "de-DE",
                    "pt" => "pt-PT",
                    "zh" => "zh-CN",
                    "sv" => "sv-SE",
                    "ja" => "ja-JP",
                    "ko" => "ko-KR",
                    "ru" => "ru-RU",
                    "tr" => "tr-TR",
                    "vi" => "vi-VN",
                    "pl" => "pl-PL",
                    "nl" => "nl-NL",
                    "hu" => "hu-HU",
                    "cs" => "cs-CZ",
                    "id" => "id-ID",
                    "th" => "th-TH",
                    _ => "en-US"
                };

                // Sanity-check that the map produced something valid:
                return _supportedPexelsLocales.Contains(mapped)
                     ? mapped
                     : "en-US";
            }
            catch
            {
                return "en-US";
            }
        }

        /// <summary>
        /// Each call replaces cts, so only the latest search keeps a live token. A non-success HTTP
        /// status is reported through StatusCode without a retry. A connection failure maps to
        /// InternetConnectionFailed. Any other exception, including an unmapped status from
        /// MapStatusCode, is absorbed, and the result comes back without either field set here.
        /// </summary>
        public async Task<HttpRequestResult> SearchImagesAsync(
            string query,
            int perPage = 35,
            int page = 1,
            MediaResolution quality = MediaResolution.Original)
        {
            var result = new HttpRequestResult();

            try
            {
                // Cancel any in‐flight search
                cts?.Cancel();
                cts?.Dispose();
                cts = new CancellationTokenSource();

                // pick the best whitelisted locale for this device
                var primaryLocale = GetBestPexelsLocale();

                // first hit try
                var first = await SearchOnceAsync(query, perPage, page, quality, primaryLocale, cts.Token);
                // Example: a de-DE search that returns 200 with no photos is repeated in en-US;
                // the English status is reported, with its URLs if there are any, otherwise the
                // empty German list.
                if (first.success && first.data.Count == 0 && !primaryLocale.Equals("en-US", StringComparison.OrdinalIgnoreCase))
                {
                    // retry once in English
                    var english = await SearchOnceAsync(query, perPage, page, quality, "en-US", cts.Token);
                    result.StatusCode = english.status;
                    result.ResultData = english.data.Count > 0
                                       ? english.data
                                       : first.data;
                }
                else
                {
                    result.StatusCode = first.status;
                    result.ResultData = first.data;
                }
            }
            catch (OperationCanceledException oce) when (oce.CancellationToken.IsCancellationRequested)
            {
                result.StatusCode = HttpResponseStatusCode.RequestAborted;
            }
            catch (HttpRequestException)
            {
                result.StatusCode = HttpResponseStatusCode.InternetConnectionFailed;
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Returns success=false and an empty list for any non-2xx response. On a 2xx response it
        /// returns success=true even if the body is not valid JSON or has no photos array; the list
        /// then holds whatever URLs were read before parsing stopped.
        /// </summary>
        private async Task<(HttpResponseStatusCode status, bool success, List<string> data)>
        SearchOnceAsync(
            string query,
            int perPage,
            int page,
            MediaResolution quality,
            string locale,
            CancellationToken token)
        {
            var data = new List<string>();

            // The query and locale are URL-escaped; the paging numbers are sent exactly as given. The search address is
            // the MATRIX_IMAGE_SEARCH setting (environment variable) when set.
            var url = $"{Environment.GetEnvironmentVariable("MATRIX_IMAGE_SEARCH") ?? ImageSearchEndpoint}?query={Uri.EscapeDataString(query)}" +
                      $"&per_page={perPage}&page={page}" +
                      $"&locale={Uri.EscapeDataString(locale)}";

            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Add("Authorization", ImageSearchApiKey);
            request.Headers.TryAddWithoutValidation("User-Agent", "Matrix-AAC");

            // The token cancels the send when a newer search starts; the body read on the next
            // line is not given the token.
            using var response = await httpClient.SendAsync(request, token);
            var content = await response.Content.ReadAsStringAsync();
            // Mapping happens before the success check, so an unmapped status such as 500 throws
            // here instead of returning success=false.
            var status = MapStatusCode(response.StatusCode);

            if (!response.IsSuccessStatusCode)
                return (status, false, data);

            try
            {
                using var doc = JsonDocument.Parse(content);
                if (doc.RootElement.TryGetProperty("photos", out var photos))
                {
                    // The lowercased enum name selects the key inside each photo's src object, so
                    // MediaResolution.Original becomes "original"; photos without that key or with
                    // a blank URL are skipped.
                    string resKey = quality.ToString().ToLowerInvariant();
                    foreach (var photo in photos.EnumerateArray())
                    {
                        if (photo.TryGetProperty("src", out var src)
                            && src.TryGetProperty(resKey, out var urlEl))
                        {
                            var u = urlEl.GetString();
                            if (!string.IsNullOrWhiteSpace(u))
                                data.Add(u);
                        }
                    }
                }
            }
            catch { /* swallow parse errors */ }

            return (status, true, data);
        }

        private static HttpResponseStatusCode MapStatusCode(HttpStatusCode httpCode)
        {
            // Only these seven codes are mapped; any other, including 2xx codes such as 201,
            // throws InvalidOperationException.
            return httpCode switch
            {
                HttpStatusCode.OK => HttpResponseStatusCode.Ok,
                HttpStatusCode.BadRequest => HttpResponseStatusCode.BadRequest,
                HttpStatusCode.Unauthorized => HttpResponseStatusCode.Unauthorized,
                HttpStatusCode.Forbidden => HttpResponseStatusCode.Forbidden,
                HttpStatusCode.NotFound => HttpResponseStatusCode.NotFound,
                HttpStatusCode.RequestTimeout => HttpResponseStatusCode.Timeout,
                (HttpStatusCode)429 => HttpResponseStatusCode.TooManyRequests,
                _ => throw new InvalidOperationException(),
            };
        }

        /// <summary>
        /// Returns the response body whatever the HTTP status, so the bytes of an error response
        /// come back like an image's; exceptions reach the caller.
        /// </summary>
        public async Task<byte[]> DownloadImageAsync(string url)
        {
            byte[] imgBytes = null;

            var response = await httpClient.GetAsync(url);
            imgBytes = await response.Content.ReadAsByteArrayAsync();

            return imgBytes;
        }

        /// <summary>
        /// Downloads one URL at a time in the given order. The first exception ends the loop, and
        /// the images fetched so far are returned. A null list returns null rather than an empty
        /// list.
        /// </summary>
        public async Task<IEnumerable<byte[]>> DownloadImagesAsync(IEnumerable<string> imagePaths)
        {
            if (imagePaths == null)
                return null;

            List<byte[]> result = new List<byte[]>();

            try
            {
                foreach (var item in imagePaths)
                {
                    var response = await httpClient.GetAsync(item);
                    var imgBytes = await response.Content.ReadAsByteArrayAsync();
                    if (imgBytes != null)
                        result.Add(imgBytes);
                }
            }
            catch (Exception)
            {
            }

            return result;
        }
    }
}
