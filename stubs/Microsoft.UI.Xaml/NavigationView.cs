// Stand-in for WinUI 2 (Microsoft.UI.Xaml.Controls): the NavigationView enumerations the head's XAML type table names.
namespace Microsoft.UI.Xaml.Controls
{
    public enum NavigationViewDisplayMode { Minimal, Compact, Expanded }
    public enum NavigationViewShoulderNavigationEnabled { WhenSelectionFollowsFocus, Always, Never }
    public enum NavigationViewSelectionFollowsFocus { Disabled, Enabled }
    public enum NavigationViewPaneDisplayMode { Auto, Left, Top, LeftCompact, LeftMinimal }
    public enum NavigationViewOverflowLabelMode { MoreLabel, NoLabel }
    public enum NavigationViewBackButtonVisible { Collapsed, Visible, Auto }
}
