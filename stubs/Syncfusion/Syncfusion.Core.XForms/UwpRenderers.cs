// Stand-in for the Syncfusion UWP renderers the UWP head names when it lists renderer assemblies for Forms.Init: empty types, nothing to render here.
namespace Syncfusion.ListView.XForms.UWP { public class SfListViewRenderer { } }
namespace Syncfusion.SfNavigationDrawer.XForms.UWP { public class SfNavigationDrawerRenderer { } }
namespace Syncfusion.SfNumericUpDown.XForms.UWP { public class SfNumericUpDownRenderer { } }
namespace Syncfusion.SfPdfViewer.XForms.UWP { public class SfPdfDocumentViewRenderer { } }
namespace Syncfusion.SfPicker.XForms.UWP { public class SfPickerRenderer { } }
namespace Syncfusion.SfRadialMenu.XForms.UWP { public class SfRadialMenuRenderer { } }
namespace Syncfusion.SfRangeSlider.XForms.UWP { public class SfRangeSliderRenderer { } }
namespace Syncfusion.XForms.UWP.BadgeView { public class SfBadgeViewRenderer { } }
namespace Syncfusion.XForms.UWP.Border { public class SfBorderRenderer { } }
namespace Syncfusion.XForms.UWP.Buttons { public class SfRadioButtonRenderer { } }
namespace Syncfusion.XForms.UWP.ComboBox { public class SfComboBoxRenderer { } }
namespace Syncfusion.XForms.UWP.PopupLayout { public class SfPopupLayoutRenderer { } }
namespace Syncfusion.XForms.UWP.TabView { public class SfTabViewRenderer { } }
