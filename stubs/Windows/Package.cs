// Stand-in for the UWP host API (Windows.ApplicationModel.Package): the identity of the installed package, which the app and its full-trust console share. Partial, so other members can join it in other files.
namespace Windows.ApplicationModel
{
    public sealed partial class Package
    {
        public static Package Current { get; } = new Package();
        public PackageId Id { get; } = new PackageId();
    }

    public sealed partial class PackageId
    {
        public string FamilyName => "Matrix.UWP_standin";
    }
}
