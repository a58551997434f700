using Newtonsoft.Json;

using Xamarin.Forms;

using Matrix.Model.Project.Units;
using Matrix.Shared.Interfaces;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;

using Matrix.Model.Project;
using Matrix.Model.Project.Helper;
using Matrix.Model.Project.Templates.Blocks;
using Matrix.Model.Project.Variables;
using Matrix.Model.Project.Variables.DataSource;
using Matrix.Model.Project.Variables.DataTypes;
using Matrix.View.Popup;
using Matrix.View.Popup.Main;
using Matrix.Shared.Interfaces.Repository.V1;
using Matrix.Model.Common.Enums;
using Matrix.Shared.Enums;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Interfaces.Variables;
using Matrix.Shared.Evaluation;
using Syncfusion.SfPopupLayout.XForms;
using Syncfusion.Data;
using System.Security.Policy;
using Syncfusion.ListView.XForms;
using Matrix.ViewModel.Popup.Main;
using Syncfusion.DataSource.Extensions;
using Matrix.Shared.Db;
using AngleSharp.Dom;
using Matrix.Shared.Helper;
using Xamarin.Forms.PlatformConfiguration.WindowsSpecific;

using System.Buffers;
using Matrix.Shared.Common;


namespace Matrix.View.Plugins.Jump
{
    public partial class JumpEditorView : PopupPage, IView
    {
    }
}
