// Stand-in for the UWP host API (Windows.ApplicationModel): the running head's package identity, taken from its own assembly.
using System;
using System.Reflection;

namespace Windows.ApplicationModel
{
    public class Package
    {
        public static Package Current { get; } = new Package(Assembly.GetEntryAssembly()?.GetName());

        internal Package(AssemblyName head) { Id = new PackageId(head); }

        public PackageId Id { get; }
    }

    public class PackageId
    {
        internal PackageId(AssemblyName head)
        {
            var version = head?.Version ?? new Version(0, 0, 0, 0);
            Version = new PackageVersion { Major = (ushort)version.Major, Minor = (ushort)version.Minor, Build = (ushort)Math.Max(version.Build, 0), Revision = (ushort)Math.Max(version.Revision, 0) };
            FamilyName = head?.Name;
        }

        public PackageVersion Version { get; }
        public string FamilyName { get; }
    }

    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }
}
