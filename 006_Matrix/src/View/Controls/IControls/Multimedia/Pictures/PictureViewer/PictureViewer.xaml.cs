/*
 * A Xamarin.Forms control whose XAML-built elements are bound to a PictureViewerViewModel. The
 * constructor builds the element tree, and Dispose detaches each named element's bindings,
 * disposes the view model, then runs the base cleanup. The IPlayerIControl binding context is
 * routed to the control's own BindingContext.
 */
using System;
using System.Threading.Tasks;

using Matrix.Shared.Models;
using Matrix.Shared.Interfaces;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.Multimedia.Pictures.PictureViewer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [EditorIControl(typeof(PictureViewerConfiguration), typeof(PictureViewerViewModel))]
    [Description("it-IT", "Visualizza le immagini nella cartella dell'utente corrente.")]
    [Description("us-US", "Shows the images of the current user's image folder.")]
    public partial class PictureViewer : IControlBase, IPlayerIControl
    {
        #region Object Methods
        public PictureViewer() : base()
        {
            // InitializeComponent must run first so that the named elements used in Dispose exist.
            this.InitializeComponent();

            // The returned task is not awaited; because the body is empty, it completes at once.
            this.InitAsync();
        }
        #endregion
        

        #region Overrided Methods
        public override void Dispose()
        {
            this.RemoveBinding(BackgroundColorProperty);

            this.MediaFileImage.RemoveBinding(Image.SourceProperty);

            this.InfoScrollView.RemoveBinding(IsVisibleProperty);

            this.InfoContentView.RemoveBinding(BackgroundColorProperty);
            // Triggers is checked for null before it is cleared.
            if (this.InfoContentView.Triggers != null)
                this.InfoContentView.Triggers.Clear();

            this.CreationDateLabel.RemoveBinding(Label.TextProperty);

            this.NameLabel.RemoveBinding(Label.TextProperty);

            this.PathLabel.RemoveBinding(Label.TextProperty);

            this.SizeLabelWidthSpan.RemoveBinding(Span.TextProperty);

            this.SizeLabelHeightSpan.RemoveBinding(Span.TextProperty);

            this.WidthLabel.RemoveBinding(Label.TextProperty);

            this.HeightLabel.RemoveBinding(Label.TextProperty);

            // The view model is disposed only when the BindingContext is a PictureViewerViewModel;
            // any other context is left as it is.
            PictureViewerViewModel PictureViewerViewModel = this.BindingContext as PictureViewerViewModel;
            if (PictureViewerViewModel != null)
            {
                PictureViewerViewModel.Dispose();
                PictureViewerViewModel = null;
            }

            // Base cleanup runs last, after this control's bindings and view model are released.
            base.Dispose();
        }
        #endregion


        #region Public Methods
        public async Task InitAsync()
        {
        }
        #endregion


        #region Explicit Interfaces
        object IPlayerIControl.BindingContext
        {
            // Reads and writes go straight to the control's BindingContext, which the XAML
            // bindings use.
            get { return this.BindingContext; }
            set { this.BindingContext = value; }
        }
        #endregion
    }
}
