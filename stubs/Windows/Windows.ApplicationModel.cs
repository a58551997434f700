// Stand-in for the UWP host API (Windows.ApplicationModel): the running head's package identity: its version from the head's own
// assembly (the one holding its Windows.UI.Xaml.Application), else from the program's; its family name, one for both processes of
// the package (the app and its console), from UWP_PACKAGE_FAMILY, else the package's name.
using System;
using System.Linq;
using System.Reflection;

namespace Windows.ApplicationModel
{
    public partial class Package
    {
        static Package current;

        public static Package Current => current ?? (current = new Package((Head() ?? Assembly.GetEntryAssembly())?.GetName()));

        static Assembly Head() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == typeof(Windows.UI.Xaml.Application).Assembly.GetName().Name))
            .FirstOrDefault(a => { try { return a.GetTypes().Any(t => t.IsSubclassOf(typeof(Windows.UI.Xaml.Application))); } catch (ReflectionTypeLoadException) { return false; } });

        internal Package(AssemblyName head) { Id = new PackageId(head); }

        public PackageId Id { get; }
    }

    public partial class PackageId
    {
        internal PackageId(AssemblyName head)
        {
            var version = head?.Version ?? new Version(0, 0, 0, 0);
            Version = new PackageVersion { Major = (ushort)version.Major, Minor = (ushort)version.Minor, Build = (ushort)Math.Max(version.Build, 0), Revision = (ushort)Math.Max(version.Revision, 0) };
            FamilyName = Environment.GetEnvironmentVariable("UWP_PACKAGE_FAMILY") ?? "Dialog.MatrixApplication_0f9hmvtfv2hnw";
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
