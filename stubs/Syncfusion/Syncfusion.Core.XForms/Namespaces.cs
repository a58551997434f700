// Stand-in for the Syncfusion namespaces the code imports without using a type from them: each holds one internal marker so the imports resolve.
namespace Syncfusion.Data { class Marker { } }
namespace Syncfusion.DataSource.Helpers { class Marker { } }
namespace Syncfusion.DataSource.Interfaces { class Marker { } }
namespace Syncfusion.GridCommon.ScrollAxis { class Marker { } }
namespace Syncfusion.ListView.XForms.Control { class Marker { } }
namespace Syncfusion.SfComboBox.XForms { class Marker { } }
namespace Syncfusion.SfDataGrid.XForms { class Marker { } }
namespace Syncfusion.SfListView.XForms { class Marker { } }
namespace Syncfusion.SfListView.XForms.Helpers { class Marker { } }
namespace Syncfusion.SfPopupLayout.XForms { class Marker { } }
namespace Syncfusion.XForms.CollectionView { class Marker { } }
namespace Syncfusion.XForms.DataForm { class Marker { } }
namespace Syncfusion.XForms.Graphics { class Marker { } }
namespace Syncfusion.XForms.NumericUpDown { class Marker { } }
namespace Syncfusion.XForms.Popup { class Marker { } }
namespace Syncfusion.XForms.PopupLayout { class Marker { } }
namespace Syncfusion.XForms.TextInputLayout { class Marker { } }
