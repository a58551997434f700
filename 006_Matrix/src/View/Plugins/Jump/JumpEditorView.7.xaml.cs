using System.Runtime.CompilerServices;
using Matrix.Helpers;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.Shared.ViewModels.Plugins.Jump;
using Matrix.View.Plugins.Base;
using Matrix.View.Popup;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Jump
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JumpEditorView : PopupPage, IView
    {
        /// <summary>
        /// The background image binds to SelectedGridPreviewImage's Source by x:Reference, so
        /// assigning that image a new source in code changes both stacked layers at once.
        /// </summary>
        public JumpEditorView()
        {
            Setup();
        }
    }
}
