/*
 * Empty configuration type for the logged call preview list item, adding nothing to its
 * ListItemIControlConfiguration base.
 */
using System.Data.Common;
using System.Data.SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Matrix.Shared.Utility;

namespace Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallPreview
{
    public class LoggedCallPreviewConfiguration : ListItemIControlConfiguration
    {
        public LoggedCallPreviewConfiguration() {; }
    }
}
