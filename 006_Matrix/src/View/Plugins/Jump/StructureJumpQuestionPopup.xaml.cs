/*
 * Shows a popup page built from compiled XAML and exposes its data-binding context through the
 * Context property.
 */
using System.Runtime.CompilerServices;
using Matrix.Shared.ViewModels;

using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Plugins.Jump;
using Matrix.Shared.Interfaces;

namespace Matrix.View.Plugins.Jump
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StructureJumpQuestionPopup : PopupPage, IView
    {
        public StructureJumpQuestionPopup()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Context is a direct alias of BindingContext, so setting it rebinds every XAML binding on
        /// the page.
        /// </summary>
        public object Context { get => BindingContext; set => BindingContext = value;}
    }
}
