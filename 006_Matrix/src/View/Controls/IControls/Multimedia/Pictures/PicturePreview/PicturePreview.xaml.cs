/*
 * Shows a picture with its file name in a footer row below it, inside a two-row grid. Each time
 * the binding context changes, the grid's rows are rebuilt so that the footer height follows the
 * label's font size. Dispose removes the bindings set on the image, the label and the control's
 * background, then disposes the context if it is a PicturePreviewViewModel.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Windows.Storage;

using Windows.Storage.Streams;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Utility;
using Matrix.Shared.Plugins;
using Windows.Storage.FileProperties;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;
using Matrix.Shared.Resources;
using Windows.Storage.AccessCache;

namespace Matrix.View.Controls.IControls.Multimedia.Pictures.PicturePreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [EditorIControl(typeof(PicturePreviewConfiguration), typeof(PicturePreviewViewModel))]
    [Description("it-IT", "Visualizza l'anteprima di un elemento immagine.")]
    [Description("us-US", "Shows an image element preview.")]
    public partial class PicturePreview : IControlBase, IPlayerIControl
    {
        /// <summary>
        /// Passes straight through to the element's own BindingContext, so a set made through the
        /// interface also runs OnBindingContextChanged.
        /// </summary>
        object IPlayerIControl.BindingContext
        {
            get
            {
                return base.BindingContext;
            }
            set
            {
                base.BindingContext = value;
            }
        }

        public PicturePreview()
        {
            InitializeComponent();
            InitAsync();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The footer is the font size plus 10 percent of it: a font size of 20 gives 20 + 200
            // / 100 = 22 units.
            double footerSize = DisplayedFileName.FontSize + (10 * DisplayedFileName.FontSize) / 100;

            RowDefinition footerRow = new RowDefinition { Height = new GridLength(footerSize, GridUnitType.Absolute) };

            // Rows are rebuilt every time the binding context changes, so the grid always holds
            // one image row and one footer row.
            mygrid.RowDefinitions.Clear();
            // The star row takes all height the fixed footer row leaves, so the image fills the
            // rest of the grid.
            mygrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            mygrid.RowDefinitions.Add(footerRow);
        }

        public override void Dispose()
        {
            this.RemoveBinding(VisualElement.BackgroundColorProperty);
            DisplayedPictureImage.RemoveBinding(Image.SourceProperty);
            DisplayedFileName.RemoveBinding(Label.TextProperty);
            DisplayedFileName.RemoveBinding(Label.TextColorProperty);
            DisplayedFileName.RemoveBinding(Label.FontSizeProperty);
            DisplayedFileName.RemoveBinding(Label.FontFamilyProperty);


            // Only a PicturePreviewViewModel context is disposed here; a context of any other type
            // is left as it is.
            var viewModel = this.BindingContext as PicturePreviewViewModel;
            if (viewModel != null)
            {

                viewModel.Dispose();
                viewModel = null;
            }

            base.Dispose();
        }

        public async Task InitAsync()
        {

        }
    }
}
