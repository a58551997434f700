/*
 * Code-behind for a control that shows one call log entry: contact image, name and number, date,
 * time, and call type with duration. The constructor builds the XAML-defined elements, then starts
 * InitAsync. Dispose detaches the bindings on those named elements, then disposes the view model
 * if the BindingContext is a LoggedCallDetailsViewModel. The IPlayerIControl BindingContext reads
 * and writes the control's own BindingContext.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility.Phone;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallDetails
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Description("it-IT", "Visualizza l'anteprima di un una chiamata del registro chiamate.")]
    [Description("us-US", "Shows an logged call preview of the call logs.")]
    [EditorIControl(typeof(LoggedCallDetailsConfiguration), typeof(LoggedCallDetailsViewModel))]
    public partial class LoggedCallDetails : IControlBase, IPlayerIControl
    {
        public LoggedCallDetails()
        {
            // InitializeComponent must run first, because it creates the named elements whose
            // bindings Dispose later removes.
            InitializeComponent();
            
            // The returned task is not awaited, so the constructor does not wait for it; with the
            // empty body it completes at once.
            InitAsync();
        }

        public override void Dispose()
        {
            // Bindings are removed before the view model is disposed, so changes it raises while
            // tearing down no longer reach these elements.
            this.RemoveBinding(BackgroundColorProperty);

            DateLabel.RemoveBinding(Label.TextProperty);
            DateLabel.RemoveBinding(Label.TextColorProperty);
            DateLabel.RemoveBinding(Label.FontFamilyProperty);
            DateLabel.RemoveBinding(Label.FontSizeProperty);

            ContactImageFrame.RemoveBinding(VisualElement.IsVisibleProperty);
            ContactImageFrame.RemoveBinding(VisualElement.HeightRequestProperty);
            ContactImageFrame.RemoveBinding(VisualElement.WidthRequestProperty);
            ContactImageFrame.RemoveBinding(Frame.CornerRadiusProperty);

            ContactImage.RemoveBinding(Image.SourceProperty);

            ContactNameLabel.RemoveBinding(VisualElement.IsVisibleProperty);
            ContactNameLabel.RemoveBinding(Label.TextProperty);
            ContactNameLabel.RemoveBinding(Label.TextColorProperty);
            ContactNameLabel.RemoveBinding(Label.FontFamilyProperty);
            ContactNameLabel.RemoveBinding(Label.FontSizeProperty);

            ContactNumberLabel.RemoveBinding(Label.TextProperty);
            ContactNumberLabel.RemoveBinding(Label.TextColorProperty);
            ContactNumberLabel.RemoveBinding(Label.FontFamilyProperty);
            ContactNumberLabel.RemoveBinding(Label.FontSizeProperty);

            TimeLabel.RemoveBinding(Label.TextProperty);
            TimeLabel.RemoveBinding(Label.TextColorProperty);
            TimeLabel.RemoveBinding(Label.FontFamilyProperty);
            TimeLabel.RemoveBinding(Label.FontSizeProperty);

            CallTypeImageFrame.RemoveBinding(VisualElement.HeightRequestProperty);
            CallTypeImageFrame.RemoveBinding(VisualElement.WidthRequestProperty);

            CallTypeEmbeddedImage.RemoveBinding(EmbeddedImage.EmbeddedImageSourceProperty);

            CallTypeAndDurationLabel.RemoveBinding(Label.TextColorProperty);
            CallTypeAndDurationLabel.RemoveBinding(Label.FontFamilyProperty);
            CallTypeAndDurationLabel.RemoveBinding(Label.FontSizeProperty);

            // The spans inside the formatted text of CallTypeAndDurationLabel hold their own text
            // bindings, so removing the label's bindings does not clear them.
            CallTypeSpan.RemoveBinding(Span.TextProperty);
            CallDurationSpan.RemoveBinding(Span.TextProperty);

            (BindingContext as LoggedCallDetailsViewModel)?.Dispose();
        }

        public async Task InitAsync()
        {
            
        }

        /// <summary>
        /// Callers holding the control as IPlayerIControl get or set the same BindingContext that
        /// the XAML bindings read.
        /// </summary>
        object IPlayerIControl.BindingContext { get => base.BindingContext; set { base.BindingContext = value; } }
    }
}
