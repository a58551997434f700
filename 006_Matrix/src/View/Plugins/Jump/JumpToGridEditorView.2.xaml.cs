using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Matrix.Shared.Interfaces;
using Matrix.Controller.Plugins.Jump.JumpToGridEditor;
using Matrix.Enums;
using Matrix.Model;
using Matrix.Model.BusinessRules;
using Matrix.Model.Enums;
using Matrix.Shared.Extensions;
using MarketField = Matrix.Model.BusinessRules.MarketField;
using Matrix.View.Plugins.EditorWorkspace.ContentGrid;
using M = Matrix.Model;
using Matrix.View.BaseView;

namespace Matrix.View.Plugins.Jump
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JumpToGridEditorView : PopupPage, IView
    {
    }
}
