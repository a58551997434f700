/*
 * Shows one callable contact through an image frame, a name label and a number label named in XAML
 * and bound to the binding context. The player interface sets that same context, and Dispose
 * detaches the listed bindings before disposing a CallContactHintViewModel context.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Matrix.View.Controls;

using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;

namespace Matrix.View.Controls.IControls.Phone.Calls.CallContactHint
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Description("it-IT", "Visualizza il un contatto da poter chiamare")]
    [Description("us-US", "Shows a contact you can call")]
    [EditorIControl(typeof(CallContactHintConfiguration), typeof(CallContactHintViewModel))]
    public partial class CallContactHint : IControlBase, IPlayerIControl
    {
        public CallContactHint()
        {
            // Must run first, because it creates the XAML-named elements that Dispose later reads.
            InitializeComponent();

            InitAsync();
        }
        public async Task InitAsync()
        {
        }

        /// <summary>
        /// Explicit implementation, so callers holding the player interface read and write the same
        /// binding context the XAML bindings use.
        /// </summary>
        object IPlayerIControl.BindingContext
        {
            get { return base.BindingContext; }
            set { base.BindingContext = value; }
        }

        #region Events

        public override void Dispose()
        {
            // Bindings are removed before the view model is disposed, so elements are detached
            // while it is torn down.
            base.RemoveBinding(BackgroundColorProperty);
            ContactImageFrame.RemoveBinding(VisualElement.IsVisibleProperty);
            ContactImageFrame.RemoveBinding(VisualElement.HeightRequestProperty);
            ContactImageFrame.RemoveBinding(VisualElement.WidthRequestProperty);
            ContactImageFrame.RemoveBinding(Frame.CornerRadiusProperty);

            ContactImage.RemoveBinding(Image.SourceProperty);

            ContactNameLabel.RemoveBinding(Label.TextProperty);
            ContactNameLabel.RemoveBinding(Label.TextColorProperty);
            ContactNameLabel.RemoveBinding(Label.FontFamilyProperty);
            ContactNameLabel.RemoveBinding(Label.FontSizeProperty);

            ContactNumberLabel.RemoveBinding(Label.TextProperty);
            ContactNumberLabel.RemoveBinding(Label.TextColorProperty);
            ContactNumberLabel.RemoveBinding(Label.FontFamilyProperty);
            ContactNumberLabel.RemoveBinding(Label.FontSizeProperty);

            // Only a CallContactHintViewModel context is disposed; a null or other context is left
            // as is.
            if (BindingContext is CallContactHintViewModel viewModel)
            {
                viewModel.Dispose();
                viewModel = null;
            }
        }
        #endregion
    }
}
