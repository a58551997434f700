/*
 * A reusable view that shows and hides a popup over a tappable shadow field, with its settings
 * exposed as bindable properties. Each public property is a thin wrapper that keeps its value in
 * the bindable property store through GetValue and SetValue, so XAML bindings and styles can
 * supply it. The constructor builds the XAML-defined content, copies the current shadow colour and
 * opacity onto the ShadowField element, and makes sure a command list exists. It then creates
 * OpenCommand and CloseCommand, which route to OpenPopup and ClosePopup. Properties with private
 * setters are written only by the class itself.
 */
using Syncfusion.XForms.PopupLayout;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DPopupView : ContentView
    {
        /// <summary>
        /// All five events share the OpenClosedDelegate type; each stays null until something
        /// subscribes, so raising one needs a null check or a null-conditional invoke.
        /// </summary>
        public event OpenClosedDelegate Opening;
        public event OpenClosedDelegate Opened;
        public event OpenClosedDelegate Closing;
        public event OpenClosedDelegate Closed;
        public event OpenClosedDelegate ShadowFieldTapped;

        /// <summary>
        /// Get-only, so each command is created once in the constructor and stays the same instance
        /// for the life of the view; bindings to it never see it change.
        /// </summary>
        public Command OpenCommand { get; }
        public Command CloseCommand { get; }

        #region ShadowField

        /// <summary>
        /// A binding or style that targets this property calls SetValue on the bindable property
        /// directly and never runs this setter, so logic placed here would not run for bound
        /// values.
        /// </summary>
        public Command ShadowFieldTappedCommand
        {
            get => (Command)GetValue(ShadowFieldTappedCommandProperty);
            set => SetValue(ShadowFieldTappedCommandProperty, value);
        }

        public object ShadowFieldTappedCommandParameter
        {
            get => GetValue(ShadowFieldTappedCommandParameterProperty);
            set => SetValue(ShadowFieldTappedCommandParameterProperty, value);
        }

        public ObservableCollection<NewCommand> ShadowFieldTappedCommandsList
        {
            get => (ObservableCollection<NewCommand>)GetValue(ShadowFieldTappedCommandsListProperty);
            set => SetValue(ShadowFieldTappedCommandsListProperty, value);
        }

        public Color ShadowFieldColor
        {
            get => (Color)GetValue(ShadowFieldColorProperty);
            set => SetValue(ShadowFieldColorProperty, value);
        }

        public double ShadowFieldOpacity
        {
            get => (double)GetValue(ShadowFieldOpacityProperty);
            set => SetValue(ShadowFieldOpacityProperty, value);
        }

        public bool EnableShadowFieldTapToClose
        {
            get => (bool)GetValue(EnableShadowFieldTapToCloseProperty);
            set => SetValue(EnableShadowFieldTapToCloseProperty, value);
        }

        #endregion ShadowField

        #region Popup

        public object PopupTemplate
        {
            get => GetValue(PopupTemplateProperty);
            set => SetValue(PopupTemplateProperty, value);
        }

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }
        #endregion Popup

        #region RelativePosition

        public RelativePositionEnum RelativePosition
        {
            get => (RelativePositionEnum)GetValue(RelativePositionProperty);
            set => SetValue(RelativePositionProperty, value);
        }

        public bool EnableRelativePosition
        {
            get => (bool)GetValue(EnableRelativePositionProperty);
            set => SetValue(EnableRelativePositionProperty, value);
        }

        /// <summary>
        /// PopupW and PopupY, and SenderName, SenderAutomationId, SenderClassId, SenderX and
        /// SenderY below, have private setters: outside code can read them or bind to them, but
        /// only this class can assign them.
        /// </summary>
        public double PopupW
        {
            get => (double)GetValue(PopupWProperty);
            private set => SetValue(PopupWProperty, value);
        }

        public double PopupX
        {
            get => (double)GetValue(PopupXProperty);
            set => SetValue(PopupXProperty, value);
        }

        public double PopupY
        {
            get => (double)GetValue(PopupYProperty);
            private set => SetValue(PopupYProperty, value);
        }

        public double PopupTransX
        {
            get => (double)GetValue(PopupTransXProperty);
            set => SetValue(PopupTransXProperty, value);
        }

        public double PopupTransY
        {
            get => (double)GetValue(PopupTransYProperty);
            set => SetValue(PopupTransYProperty, value);
        }

        public bool AccurateAlignment
        {
            get => (bool)GetValue(AccurateAlignmentProperty);
            set => SetValue(AccurateAlignmentProperty, value);
        }

        public AnimationModeEnum AnimationMode
        {
            get => (AnimationModeEnum)GetValue(AnimationModeProperty);
            set => SetValue(AnimationModeProperty, value);
        }

        public double AnimationStartingValue
        {
            get => (double)GetValue(AnimationStartingValueProperty);
            set => SetValue(AnimationStartingValueProperty, value);
        }

        /// <summary>
        /// The casts in these getters unbox the stored value, so the bindable property must hold
        /// exactly the declared type, a uint here rather than an int. Any other boxed type throws
        /// InvalidCastException.
        /// </summary>
        public uint AnimationSpeed
        {
            get => (uint)GetValue(AnimationSpeedProperty);
            set => SetValue(AnimationSpeedProperty, value);
        }

        public Easing AnimationEasing
        {
            get => (Easing)GetValue(AnimationEasingProperty);
            set => SetValue(AnimationEasingProperty, value);
        }

        /// <summary>
        /// Typed dynamic, so member access on the stored sender is bound at runtime; a missing
        /// member fails only when that access runs.
        /// </summary>
        public dynamic Sender
        {
            get => GetValue(SenderProperty);
            set => SetValue(SenderProperty, value);
        }

        public string SenderName
        {
            get => (string)GetValue(SenderNameProperty);
            private set => SetValue(SenderNameProperty, value);
        }

        public string SenderAutomationId
        {
            get => (string)GetValue(SenderAutomationIdProperty);
            private set => SetValue(SenderAutomationIdProperty, value);
        }

        public string SenderClassId
        {
            get => (string)GetValue(SenderClassIdProperty);
            private set => SetValue(SenderClassIdProperty, value);
        }

        public double SenderX
        {
            get => (double)GetValue(SenderXProperty);
            private set => SetValue(SenderXProperty, value);
        }

        public double SenderY
        {
            get => (double)GetValue(SenderYProperty);
            private set => SetValue(SenderYProperty, value);
        }

        #endregion RelativePosition

        #region Private properties

        private ContentView currentPopup { get; set; }
        private dynamic MasterParent { get; set; }
        private Task<bool> popupAnimation { get; set; }
        private bool started { get; set; }
        private double popupW { get; set; }
        private object oldSender { get; set; }

        private bool checkOpen;

        #endregion Private properties

        public DPopupView()
        {
            // ShadowField is assigned by InitializeComponent, so this call must come before the
            // lines below that use it.
            InitializeComponent();

            // Only the values present when the constructor runs are copied here. A later change to
            // ShadowFieldColor or ShadowFieldOpacity is not picked up by these two lines.
            ShadowField.BackgroundColor = ShadowFieldColor;
            ShadowField.Opacity = ShadowFieldOpacity;

            // Keeps a list that is already set and otherwise stores a new empty one, so callers
            // can add commands without checking for null.
            ShadowFieldTappedCommandsList = ShadowFieldTappedCommandsList ?? new ObservableCollection<NewCommand>();

            // The open command passes its command parameter on as the sender, which is the element
            // the popup can be placed relative to; opening records it, shows the popup and raises
            // the open events (DPopupView.OpenClose), and closing hides the popup again.
            OpenCommand = new Command((sender) => { OpenPopup(sender); });
            // The close command ignores its parameter.
            CloseCommand = new Command(ClosePopup);
        }
    }
}
