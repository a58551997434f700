// Stand-in for the UWP host API: namespaces that 006 names in using directives and takes no type from; each needs one type to exist.
namespace Windows.ApplicationModel.Core { static class Namespace { } }
namespace Windows.Devices.Enumeration { static class Namespace { } }
namespace Windows.Media.Capture { static class Namespace { } }
namespace Windows.Media.Core { static class Namespace { } }
namespace Windows.Media.Playback { static class Namespace { } }
namespace Windows.Security.Authentication.Web.Core { static class Namespace { } }
namespace Windows.Storage.AccessCache { static class Namespace { } }
namespace Windows.Storage.Search { static class Namespace { } }
namespace Windows.Storage.Streams { static class Namespace { } }
namespace Windows.System { static class Namespace { } }
namespace Windows.UI.Popups { static class Namespace { } }
namespace Windows.UI.Xaml.Media.Animation { static class Namespace { } }
namespace System.Runtime.InteropServices.WindowsRuntime { static class Namespace { } }
