using Microsoft.EntityFrameworkCore.Design;

using Matrix.Shared.Interfaces;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Model;

using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.ComboBox;
using Xamarin.CommunityToolkit.Extensions;

namespace Matrix.View.Plugins.Jump
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JumpEditorView : PopupPage, IView
    {
        /// <summary>
        /// Layout comes from compiled XAML; the constructor only loads it, so controls are usable
        /// after InitializeComponent returns.
        /// </summary>
        public JumpEditorView()
        {
            // Must run first: named XAML elements stay null until this call builds the view.
            InitializeComponent();
        }
    }
}
