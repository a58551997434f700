// Stand-in for the UWP host API: the two namespaces 009's ExternalTrackerHandler names in its usings (nothing of them is called).
namespace Windows.Security.Credentials.UI
{
    public enum UserConsentVerificationResult { Verified }
}

namespace Windows.Media.Protection.PlayReady
{
    public enum PlayReadyEncryptionAlgorithm { Unprotected }
}
