/*
 * Hosts the preview area for text documents, and its attributes tie it to the editor popup,
 * configuration and view model types. The constructor builds the XAML tree and then starts
 * InitAsync. Dispose removes the bindings on the background and on the title label's text, color,
 * size and font. It then disposes the TextDocumentPreviewViewModel held in BindingContext. The
 * IPlayerIControl binding context maps onto the base property.
 */
using Matrix.View.Controls.IControls.DDocs;
using Matrix.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Models;
using Matrix.Shared;
using Matrix.Helpers;
using Matrix.Shared.Interfaces;
using System.ComponentModel;

namespace Matrix.View.Controls.IControls.DDocs.TextDocumentPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Matrix.Shared.Models.Description("it-IT", "Crea un area di scrittura per la pubblicazione di documenti")]
    [Matrix.Shared.Models.Description("us-US", "A documents editing area")]
    [EditorIControl(typeof(TextDocumentPreviewEditorView), typeof(TextDocumentPreviewConfiguration), typeof(TextDocumentPreviewViewModel), 1)]
    public partial class TextDocumentPreview : IControlBase, IPlayerIControl
    {
        public TextDocumentPreview()
        {
            InitializeComponent();
            // The returned task is not awaited, so the constructor carries on without waiting for
            // it.
            InitAsync();
        }

        public override void Dispose()
        {
            base.Dispose();
            RemoveBinding(VisualElement.BackgroundColorProperty);
            CurrentTextDocumentTitle.RemoveBinding(Label.TextProperty);
            CurrentTextDocumentTitle.RemoveBinding(Label.TextColorProperty);
            CurrentTextDocumentTitle.RemoveBinding(Label.FontSizeProperty);
            CurrentTextDocumentTitle.RemoveBinding(Label.FontFamilyProperty);
            // Only a TextDocumentPreviewViewModel is disposed here; any other binding context is
            // left untouched.
            TextDocumentPreviewViewModel Model = BindingContext as TextDocumentPreviewViewModel;
            if (Model != null)
            {
                Model.Dispose();
                Model = null;
            }

        }

        public async Task InitAsync()
        {

        }

        /// <summary>
        /// Both the getter and the setter go to the inherited BindingContext, so a value set
        /// through the interface takes effect like a normal binding context.
        /// </summary>
        object IPlayerIControl.BindingContext { get => base.BindingContext; set => BindingContext = value; }
    }
}
