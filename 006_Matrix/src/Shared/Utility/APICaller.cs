using System;
using System.Net;
using System.Threading.Tasks;
using Matrix.Shared.Models;
using Newtonsoft.Json;
using RestSharp;

namespace Matrix.Shared.Utility
{
    /// <summary>
    /// Client of the licence server. Its address is the LicenseServerAddress setting (the
    /// MATRIX_LICENSE_SERVER environment variable when set).
    /// </summary>
    public class APICaller
    {
        public static string LicenseServerAddress { get; set; } =
            Environment.GetEnvironmentVariable("MATRIX_LICENSE_SERVER") ?? MatrixLicenseSecrets.ENDPOINT;

        private readonly RestClient client = new RestClient(LicenseServerAddress);

        /// <summary>
        /// The licence stored under the key, and whether its trial has ended. No licence when the
        /// server does not know the key or cannot be reached.
        /// </summary>
        public async Task<(License, bool)> LicenseExists(string licenseKey) =>
            Read(await Send(new RestRequest($"api/License/{Uri.EscapeDataString(licenseKey)}")));

        public async Task<(License, bool)> ActivateTrial(License license) =>
            Read(await Send(new RestRequest("api/License/trial", Method.Post).AddJsonBody(license)));

        public async void SetRegisterInfo(License license) =>
            await Send(new RestRequest("api/License/register", Method.Put).AddJsonBody(license));

        private async Task<RestResponse> Send(RestRequest request)
        {
            try
            {
                return await client.ExecuteAsync(request);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static (License, bool) Read(RestResponse response)
        {
            // 410 Gone: the licence's trial has ended.
            if (response?.StatusCode == HttpStatusCode.Gone)
                return (default, true);
            if (response == null || !response.IsSuccessful || string.IsNullOrWhiteSpace(response.Content))
                return (default, false);
            return (JsonConvert.DeserializeObject<License>(response.Content), false);
        }
    }
}
