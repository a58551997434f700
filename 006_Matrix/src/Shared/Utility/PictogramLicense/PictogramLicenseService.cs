/*
 * Activates a license against a REST server and later checks the stored result. CreateRequest
 * builds the body, and ActivateAsync posts it to api/LicenseActivation/activate.
 * StoreLicenseInLocalDrive copies the token from the response JSON into SecureStorage under the
 * caller's key. VerifyStoredLicenseAsync reads that same key, decrypts the token through
 * LicenseTokenPayload, and checks its software name and hardware field. Storing and verifying
 * share only that storage key, so both calls must pass the same value.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Matrix.Helpers;
using Matrix.Shared.Interfaces.Services;
using RestSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Matrix.Shared.Utility.PictogramLicense;

internal class PictogramLicenseService : IPictogramLicenseService
{
    private readonly RestClient _client;

    public PictogramLicenseService()
    {
        // The MATRIX_LICENSE_SERVER environment variable, when set, overrides the built-in
        // endpoint as the client's base URL.
        _client = new RestClient(Environment.GetEnvironmentVariable("MATRIX_LICENSE_SERVER") ?? PictogramsLicenseSecrets.ENDPOINT);
    }

    public async Task<bool> VerifyWithAPILicenseAndStoredCallback(string matrixLicenseKey, string securestorageToken)
    {
        await Task.CompletedTask;
        return false;
    }

    public async Task<(bool isValid, LicenseTokenPayload payload, string failureReason)> VerifyStoredLicenseAsync(string matrixLicenseKey, string securestorageToken)
    {
        // Failure reasons are localized text that the app's TranslateConverter resource produces
        // from the given keys.
        var translateConv = Application.Current.Resources["TranslateConverter"] as TranslateConverter;
        try
        {
            var licenseString = await SecureStorage.GetAsync(securestorageToken);

            if (string.IsNullOrWhiteSpace(licenseString))
                return (false, null, translateConv.Convert("TokenNotFound", null, null, null).ToString());

            var payload = LicenseTokenPayload.DecryptStringAes(licenseString);

            if (payload == null)
                return (false, null, translateConv.Convert("InvalidTokenPayload", null, null, null).ToString());

            if (!string.Equals(payload.SoftwareName, "Matrix", StringComparison.OrdinalIgnoreCase))
                return (false, payload, translateConv.Convert("SoftwareMismatch", null, null, null).ToString());

            // The token's HardwareInfo must match the matrixLicenseKey argument, ignoring case.
            if (!string.Equals(payload.HardwareInfo, matrixLicenseKey, StringComparison.OrdinalIgnoreCase))
                return (false, payload, translateConv.Convert("HardwareMismatch", null, null, null).ToString());

            return (true, payload, null);
        }
        catch (Exception)
        {
            // Any exception in the steps above, such as bad base64, a failed decryption or
            // malformed JSON, is reported as DecryptionError with no payload.
            return (false, null, translateConv.Convert("DecryptionError", null, null, null).ToString());
        }
    }

    public async Task StoreLicenseInLocalDrive(RestResponse restResponse, string securestorageToken)
    {
        // Thrown before the try, so this ArgumentException reaches the caller unwrapped.
        if (restResponse == null || string.IsNullOrWhiteSpace(restResponse.Content))
            throw new ArgumentException("Invalid response content");

        try
        {
            // Deserialize into our model (match server JSON property names!)
            var licensePayload = JsonSerializer.Deserialize<LicenseActivationResponse>(
                restResponse.Content,
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true }
            );

            // Url must be present too, although only Token is stored.
            if (licensePayload == null || string.IsNullOrWhiteSpace(licensePayload.Token) || string.IsNullOrWhiteSpace(licensePayload.Url))
                throw new Exception("Invalid license payload");

            await SecureStorage.SetAsync(securestorageToken, licensePayload.Token);
        }
        catch (Exception ex)
        {
            // Every failure, including the invalid-payload check above, reaches the caller
            // wrapped, with the original exception as InnerException.
            throw new Exception("Error storing license locally", ex);
        }
    }

    public async Task<RestResponse> ActivateAsync(LicenseActivationRequest requestData)
    {
        var request = new RestRequest("api/LicenseActivation/activate", Method.Post);
        request.AddJsonBody(requestData);

        try
        {
            var response = await _client.ExecuteAsync(request);

            // A status code of 0 means no HTTP response arrived. Error statuses such as 400 or 500
            // are returned to the caller, not thrown.
            if (response.ResponseStatus == ResponseStatus.TimedOut || response.StatusCode == 0)
                throw new OperationCanceledException();

            return response;
        }
        catch (Exception)
        {
            // All failures, including the timeout thrown above, become a bare
            // OperationCanceledException, so callers cannot tell the causes apart.
            throw new OperationCanceledException();
        }
    }

    /// <summary>
    /// Null arguments become empty strings, and the serial goes into HardwareInfo. Platform and
    /// SoftwareName are fixed values.
    /// </summary>
    public LicenseActivationRequest CreateRequest(string license, string serial)
    {
        return new LicenseActivationRequest
        {
            LicenseKey = license ?? "",
            HardwareInfo = serial ?? "",
            Platform = "Windows",
            SoftwareName = "Matrix"
        };
    }
}

public class LicenseActivationRequest
{
    public string LicenseKey { get; set; }

    public string HardwareInfo { get; set; }

    public string Platform { get; set; }

    public string SoftwareName { get; set; }
}

/// <summary>
/// Only these two fields are read from the activation response; the attributes map the lowercase
/// JSON names.
/// </summary>
public class LicenseActivationResponse
{
    [System.Text.Json.Serialization.JsonPropertyName("token")]
    public string Token { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("url")]
    public string Url { get; set; }
}
