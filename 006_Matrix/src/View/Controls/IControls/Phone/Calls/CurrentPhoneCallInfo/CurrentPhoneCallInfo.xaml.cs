/*
 * A Xamarin.Forms control that shows the current phone call's message, duration, contact image,
 * name and number, plus a connection-state message. Its elements and bindings come from the
 * companion XAML. The attributes register localized descriptions and pair the control with a
 * configuration type and a view model type. Dispose detaches that XAML wiring and then disposes
 * the view model held as binding context.
 */
using Matrix.Helpers;
using Matrix.Services;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.View.Controls.IControls.Phone.Calls;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Description = Matrix.Shared.Models.Description;

namespace Matrix.View.Controls.IControls.Phone.Calls.CurrentPhoneCallInfo
{
    [@Description("it-IT", "Visualizza le informazioni della chiamata telefonica corrente.")]
    [@Description("us-US", "Shows info of the current phone call.")]
    [EditorIControl(typeof(CurrentPhoneCallInfoConfiguration), typeof(CurrentPhoneCallInfoViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CurrentPhoneCallInfo : IControlBase, IPlayerIControl
    {
        public CurrentPhoneCallInfo()
        {
            // Builds the named XAML elements; Dispose reaches them through the generated fields,
            // so this must run first.
            InitializeComponent();

            InitAsync();
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the inherited BindingContext, so a
        /// context set through IPlayerIControl is the one the XAML bindings read.
        /// </summary>
        object IPlayerIControl.BindingContext
        {
            get { return base.BindingContext; }
            set { base.BindingContext = value; }
        }

        /// <summary>
        /// Detaches each element's bindings property by property and clears their triggers, so the
        /// elements stop tracking the view model before it is disposed.
        /// </summary>
        public override void Dispose()
        {
            // The control's own background colour is bound too, not just its child elements.
            RemoveBinding(BackgroundColorProperty);

            CallViewStack.RemoveBinding(IsVisibleProperty);

            // These container views have only triggers cleared and no bindings removed here.
            PhoneCallMessageInfoView.Triggers.Clear();

            CallMessageLabel.RemoveBinding(Label.TextProperty);
            CallMessageLabel.RemoveBinding(Label.TextColorProperty);
            CallMessageLabel.RemoveBinding(Label.FontFamilyProperty);
            CallMessageLabel.RemoveBinding(Label.FontSizeProperty);
            CallMessageLabel.Triggers.Clear();

            CallDurationLabel.RemoveBinding(IsVisibleProperty);
            CallDurationLabel.RemoveBinding(Label.TextProperty);
            CallDurationLabel.RemoveBinding(Label.TextColorProperty);
            CallDurationLabel.RemoveBinding(Label.FontFamilyProperty);
            CallDurationLabel.RemoveBinding(Label.FontSizeProperty);

            ContactImageFrame.RemoveBinding(IsVisibleProperty);
            ContactImageFrame.RemoveBinding(HeightRequestProperty);
            ContactImageFrame.RemoveBinding(WidthRequestProperty);
            ContactImageFrame.RemoveBinding(Frame.CornerRadiusProperty);

            ContactImage.RemoveBinding(Image.SourceProperty);

            ContactNameLabel.RemoveBinding(IsVisibleProperty);
            ContactNameLabel.RemoveBinding(Label.TextProperty);
            ContactNameLabel.RemoveBinding(Label.TextColorProperty);
            ContactNameLabel.RemoveBinding(Label.FontFamilyProperty);
            ContactNameLabel.RemoveBinding(Label.FontSizeProperty);

            ContactNumberLabel.RemoveBinding(Label.TextProperty);
            ContactNumberLabel.RemoveBinding(Label.TextColorProperty);
            ContactNumberLabel.RemoveBinding(Label.FontFamilyProperty);
            ContactNumberLabel.RemoveBinding(Label.FontSizeProperty);

            NoAvailableInfoView.Triggers.Clear();

            ConnectionStateInfoView.Triggers.Clear();

            ConnectionStateMessageLabel.RemoveBinding(Label.TextProperty);
            ConnectionStateMessageLabel.RemoveBinding(Label.TextColorProperty);
            ConnectionStateMessageLabel.RemoveBinding(Label.FontFamilyProperty);
            ConnectionStateMessageLabel.RemoveBinding(Label.FontSizeProperty);
            ConnectionStateMessageLabel.Triggers.Clear();

            // The view model is disposed only when the binding context is a
            // CurrentPhoneCallInfoViewModel; any other context is left as it is.
            if (BindingContext is CurrentPhoneCallInfoViewModel context)
            {
                context.Dispose();
                context = null;
            }
        }

        public async Task InitAsync()
        {
        }
    }
}
