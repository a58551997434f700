using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;

using Matrix.Common;
using Matrix.Control;
using Matrix.View.Excel;
using Matrix.View.DataListView;
using Matrix.View.Font;
using Matrix.Shared.Services;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.DatabaseControl;
using Matrix.View.Controls;
using Matrix.Shared.Enums;
using Matrix.Shared.Models;
using Matrix.Shared.Models.Jump;
using Matrix.Model;

namespace Matrix.View.Plugins.Jump
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JumpEditorView : PopupPage, Matrix.Shared.Interfaces.IView
    {
        /// <summary>
        /// Popup page whose layout lives in the paired XAML; it adds no members of its own, so
        /// anything the bound Name needs must come from the BindingContext.
        /// </summary>
        public JumpEditorView()
        {
			// Builds the XAML tree; the preview image binding by x:Reference resolves here.
			InitializeComponent ();
		}
	}
}
