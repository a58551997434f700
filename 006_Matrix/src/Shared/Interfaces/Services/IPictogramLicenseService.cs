using Matrix.Shared.Utility.PictogramLicense;
using RestSharp;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services;

/// <summary>
/// Interface for activating pictogram license either from license server or local cache.
/// </summary>
internal interface IPictogramLicenseService
{
    /// <summary>
    /// Validate offline/online. If offline then validate online and save that token in local drive.
    /// </summary>
    /// <param name="matrixLicenseKey">Matrix license key.</param>
    /// <param name="securestorageToken">Pictogram license key.</param>
    Task<bool> VerifyWithAPILicenseAndStoredCallback(string matrixLicenseKey, string securestorageToken);

    /// <summary>
    /// Verify the local license callback response.
    /// </summary>
    /// <param name="securestorageToken">Pictogram license key.</param>
    Task<(bool isValid, LicenseTokenPayload payload, string failureReason)> VerifyStoredLicenseAsync(string matrixLicenseKey,  string securestorageToken);

    /// <summary>
    /// Store parsed license response in local drive.
    /// </summary>
    /// <param name="restResponse">Api response.</param>
    /// <param name="securestorageToken">Pictogram license key.</param>
    Task StoreLicenseInLocalDrive(RestResponse restResponse, string securestorageToken);

    /// <summary>
    /// Call the license api to validate.
    /// </summary>
    /// <param name="requestData"><see cref="LicenseActivationRequest"/></param>
    Task<RestResponse> ActivateAsync(LicenseActivationRequest requestData);

    /// <summary>
    /// Create request data for api.
    /// </summary>
    /// <param name="license">License string for payload</param>
    /// <param name="serial">Serial number for payload</param>
    LicenseActivationRequest CreateRequest(string license, string serial);
}
