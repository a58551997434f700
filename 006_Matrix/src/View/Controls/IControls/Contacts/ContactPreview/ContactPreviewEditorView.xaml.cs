/*
 * Defines a popup page whose layout comes from compiled XAML and which holds an untyped Context
 * object.
 */
namespace Matrix.View.Controls.IControls.Contacts.ContactPreview
{
    using Matrix.View.Controls;
    using Matrix.Shared.ViewModels;
    using Rg.Plugins.Popup.Pages;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Rg.Plugins.Popup.Enums;
    using Rg.Plugins.Popup.Animations;
    using Matrix.Shared.Interfaces;
    using System.Runtime.CompilerServices;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPreviewEditorView : PopupPage, Matrix.Shared.Interfaces.IView
    {
        /// <summary>
        /// A plain auto-property, so setting it raises no change notification.
        /// </summary>
        public object Context { get; set; }

        public ContactPreviewEditorView()
        {
            // Builds the page from its markup, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
