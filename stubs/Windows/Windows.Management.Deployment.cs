// Stand-in for the UWP host API (Windows.Management.Deployment): this machine has no package store, so the only package is the running head.
using System.Collections.Generic;
using Windows.ApplicationModel;

namespace Windows.Management.Deployment
{
    public partial class PackageManager
    {
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId) => new[] { Package.Current };
    }
}
