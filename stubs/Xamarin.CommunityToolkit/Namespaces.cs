// Stand-in for Xamarin.CommunityToolkit: namespaces that Matrix's files import without using a type from them.
namespace Xamarin.CommunityToolkit.UI.Views.Options { internal static class Namespace { } }
namespace Xamarin.CommunityToolkit.ObjectModel { internal static class Namespace { } }
namespace Xamarin.CommunityToolkit.Core { internal static class Namespace { } }
namespace Xamarin.CommunityToolkit.Markup { internal static class Namespace { } }
namespace Xamarin.CommunityToolkit.Effects { internal static class Namespace { } }
namespace Xamarin.CommunityToolkit.Converters { internal static class Namespace { } }
namespace Xamarin.CommunityToolkit.Behaviors { internal static class Namespace { } }
