/*
 * Groups string constants for two licensing services. Each service has an endpoint and a
 * passphrase, and the second also has a fixed storage key name.
 */
namespace Matrix.Shared.Utility
{
    internal static class MatrixLicenseSecrets
    {
        public const string ENDPOINT = "https://prod.licensing.example:5100/api";
        public const string PASSPHRASE = "<LICENSE_PASSPHRASE>";
    }

    internal static class PictogramsLicenseSecrets
    {
        public const string ENDPOINT = "https://prod.licensing.example:5000";
        public const string PASSPHRASE = "<PICTOGRAMS_PASSPHRASE>";
        public const string METACOM_SECURESTORAGE_TOKEN = "metacom_license_token";
    }
}
