/*
 * A popup page that the preview control's EditorIControl attribute names as its editor. Its
 * constructor only builds the XAML tree. Its Context property stores nothing.
 */
using Matrix.ViewModels;
using Matrix.Shared.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Animations;
using Matrix.View.Controls.IControls.DDocs;
using Matrix.Helpers;
using System.Timers;
using static Rg.Plugins.Popup.Services.PopupNavigation;
using Rg.Plugins.Popup.Contracts;
using System.Runtime.CompilerServices;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;

namespace Matrix.View.Controls.IControls.DDocs.TextDocumentPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextDocumentPreviewEditorView : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
        /// <summary>
        /// The getter always returns null and the setter discards the value, so no context can be
        /// stored on this editor.
        /// </summary>
        public object Context { get => null; set { return; } }


        public TextDocumentPreviewEditorView()
        {
            InitializeComponent();
        }
    }
}
