/*
 * Displays one phrase preview and removes its own bindings on teardown. The constructor builds the
 * XAML tree and then calls InitAsync without awaiting it. Dispose removes the background color
 * binding and the label's text, color, font size and font family bindings. It then disposes the
 * view model, if the binding context is a PhrasePreviewViewModel, before base disposal.
 */
using System.Threading.Tasks;
using System.CodeDom.Compiler;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Matrix.Shared.Utility;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;

namespace Matrix.View.Controls.IControls.DPrediction.PhrasePreview
{
    [Description("it-IT", "Visualizza l'anteprima di una frase dalla lista delle frasi dell'utente corrente.")]
    [Description("us-US", "Shows the preview of a phrase by the current user phrase list.")]
    [XamlCompilation(XamlCompilationOptions.Compile)]

    [Shared.Interfaces.EditorIControl(
    typeof(PhrasePreviewConfiguration),
    typeof(PhrasePreviewViewModel),
    null,
    1
    )]
    public partial class PhrasePreview : IControlBase, IPlayerIControl
    {
        /// <summary>
        /// Explicit interface member, so player code holding an IPlayerIControl reads and writes
        /// this element's own BindingContext.
        /// </summary>
        object IPlayerIControl.BindingContext { get => BindingContext; set => BindingContext = value; }
        public PhrasePreview()
        {
            InitializeComponent();
            InitAsync();
        }
        public override void Dispose()
        {
            RemoveBinding(BackgroundColorProperty);
            DisplayedPhraseLabel.RemoveBinding(Label.TextProperty);
            DisplayedPhraseLabel.RemoveBinding(Label.TextColorProperty);
            DisplayedPhraseLabel.RemoveBinding(Label.FontSizeProperty);
            DisplayedPhraseLabel.RemoveBinding(Label.FontFamilyProperty);
            // The as-cast yields null for any other context type, so the null-conditional Dispose
            // skips it.
            PhrasePreviewViewModel viewModel = BindingContext as PhrasePreviewViewModel;
            viewModel?.Dispose();
            viewModel = null;
            base.Dispose();
        }
        public async Task InitAsync()
        {

        }
    }
}
