/*
 * Code-behind of the list-item view for a PDF, registered for the editor with its configuration
 * and view model types; PdfHelper names this class as its item content type.
 */
using Matrix.Shared.Interfaces;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.DPdfReader.PdfPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [EditorIControl(typeof(Matrix.View.Controls.IControls.DPdfReader.PdfPreview.PdfPreviewConfiguration), typeof(Matrix.View.Controls.IControls.DPdfReader.PdfPreview.PdfPreviewViewModel), null
    , 1), Shared.Models.Description("it-IT", "Crea un area di scrittura per la pubblicazione di documenti")
        , Shared.Models.Description("us-US", "A documents editing area")]
    public partial class PdfPreview : IControlBase, IPlayerIControl
    {
        public PdfPreview()
        {
            InitializeComponent();
            InitAsync();
        }

        /// <summary>
        /// The bindings on the background and on the title label are removed after base disposal,
        /// and then the view model is disposed if it has the expected type.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            this.RemoveBinding(BackgroundColorProperty);
            CurrentPdfTitle.RemoveBinding(Label.TextProperty);
            CurrentPdfTitle.RemoveBinding(Label.TextColorProperty);
            CurrentPdfTitle.RemoveBinding(Label.FontSizeProperty);
            CurrentPdfTitle.RemoveBinding(Label.FontFamilyProperty);
            if (BindingContext is PdfPreviewViewModel)
            {
                (BindingContext as PdfPreviewViewModel).Dispose();
            }
        }

        /// <summary>
        /// Has no body; the constructor calls it without awaiting.
        /// </summary>
        public async Task InitAsync()
        {

        }

    }
}
