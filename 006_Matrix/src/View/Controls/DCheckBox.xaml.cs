/*
 * A custom check box built on a StackLayout, with a framed inner box that holds embedded text, an
 * image and optional custom content, and an outer label beside it. Each bindable property pushes
 * its new value into the matching named XAML child when it changes. IsChecked is the central
 * state: every change to it runs SetCheckBoxStyle, which switches between the unchecked and
 * checked colors, styles and image and raises the before and after events. Taps and the three
 * commands only flip or set IsChecked, so the visuals always follow through that property's change
 * callback.
 */
using System;
using Xamarin.CommunityToolkit.Core;
using Xamarin.CommunityToolkit.UI.Views.Options;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DCheckBox : StackLayout {

        /// <summary>
        /// Backed by IsCheckedProperty, whose change callback restyles the box. Because
        /// Xamarin.Forms fires property-changed only when the value actually differs, assigning the
        /// current value again neither restyles nor raises events.
        /// </summary>
        public bool IsChecked {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }
        public Style CheckBoxStyle {
            get { return (Style)GetValue(CheckBoxStyleProperty); }
            set { SetValue(CheckBoxStyleProperty, value); }
        }
        public double CheckBoxHeight {
            get { return (double)GetValue(CheckBoxHeightProperty); }
            set { SetValue(CheckBoxHeightProperty, value); }
        }
        public double CheckBoxWidth {
            get { return (double)GetValue(CheckBoxWidthProperty); }
            set { SetValue(CheckBoxWidthProperty, value); }
        }
        public float CheckBoxCornerRadius {
            get { return (float)GetValue(CheckBoxCornerRadiusProperty); }
            set { SetValue(CheckBoxCornerRadiusProperty, value); }
        }
        public Thickness CheckBoxBorderWidth {
            get { return (Thickness)GetValue(CheckBoxBorderWidthProperty); }
            set { SetValue(CheckBoxBorderWidthProperty, value); }
        }
        public Color CheckBoxBorderColor {
            get { return (Color)GetValue(CheckBoxBorderColorProperty); }
            set { SetValue(CheckBoxBorderColorProperty, value); }
        }
        public Color CheckBoxBackgroundColor {
            get { return (Color)GetValue(CheckBoxBackgroundColorProperty); }
            set { SetValue(CheckBoxBackgroundColorProperty, value); }
        }
        /// <summary>
        /// Optional. When it is null, the checked state keeps CheckBoxStyle instead of clearing the
        /// style.
        /// </summary>
        public Style CheckedCheckBoxStyle {
            get { return (Style)GetValue(CheckedCheckBoxStyleProperty); }
            set { SetValue(CheckedCheckBoxStyleProperty, value); }
        }
        public Color CheckedBackgroundColor {
            get { return (Color)GetValue(CheckedBackgroundColorProperty); }
            set { SetValue(CheckedBackgroundColorProperty, value); }
        }
        public Color CheckedBorderColor {
            get { return (Color)GetValue(CheckedBorderColorProperty); }
            set { SetValue(CheckedBorderColorProperty, value); }
        }
        /// <summary>
        /// A value that is not blank hides the embedded image (see EmbeddedTextProperty), so text
        /// and image are not shown together.
        /// </summary>
        public string EmbeddedText {
            get { return (string)GetValue(EmbeddedTextProperty); }
            set { SetValue(EmbeddedTextProperty, value); }
        }
        public FontAttributes EmbeddedTextFontAttributes {
            get { return (FontAttributes)GetValue(EmbeddedTextFontAttributesProperty); }
            set { SetValue(EmbeddedTextFontAttributesProperty, value); }
        }
        public TextDecorations EmbeddedTextDecorations {
            get { return (TextDecorations)GetValue(EmbeddedTextDecorationsProperty); }
            set { SetValue(EmbeddedTextDecorationsProperty, value); }
        }
        public Color EmbeddedTextColor {
            get { return (Color)GetValue(EmbeddedTextColorProperty); }
            set { SetValue(EmbeddedTextColorProperty, value); }
        }
        public Color CheckedEmbeddedTextColor {
            get { return (Color)GetValue(CheckedEmbeddedTextColorProperty); }
            set { SetValue(CheckedEmbeddedTextColorProperty, value); }
        }
        public Style EmbeddedTextStyle {
            get { return (Style)GetValue(EmbeddedTextStyleProperty); }
            set { SetValue(EmbeddedTextStyleProperty, value); }
        }
        public Style CheckedEmbeddedTextStyle {
            get { return (Style)GetValue(CheckedEmbeddedTextStyleProperty); }
            set { SetValue(CheckedEmbeddedTextStyleProperty, value); }
        }
        /// <summary>
        /// Has no change callback, so a new image appears only the next time SetCheckBoxStyle runs
        /// with IsChecked false.
        /// </summary>
        public ImageSource EmbeddedImage {
            get { return (ImageSource)GetValue(EmbeddedImageProperty); }
            set { SetValue(EmbeddedImageProperty, value); }
        }
        public ImageSource CheckedEmbeddedImage {
            get { return (ImageSource)GetValue(CheckedEmbeddedImageProperty); }
            set { SetValue(CheckedEmbeddedImageProperty, value); }
        }
        public string Text {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public Style TextStyle {
            get { return (Style)GetValue(TextStyleProperty); }
            set { SetValue(TextStyleProperty, value); }
        }
        /// <summary>
        /// Any view set here is hosted inside the inner box through CheckBoxCustomContent.
        /// </summary>
        public Xamarin.Forms.View CustomContent {
            get { return (Xamarin.Forms.View)GetValue(CustomContentProperty); }
            set { SetValue(CustomContentProperty, value); }
        }

        /// <summary>
        /// Both delegates follow the usual sender/args shape, but every raise in this control
        /// passes null as the args, so handlers must not read e.
        /// </summary>
        public delegate void CheckDelegate(object sender, EventArgs e);
        public delegate void CheckChangeDelegate(object sender, CheckedChangedEventArgs e);
        /// <summary>
        /// Checking and Unchecking fire before SetCheckBoxStyle changes the visuals, and Checked
        /// and Unchecked fire after. All four are raised from inside the IsChecked setter.
        /// </summary>
        public event CheckDelegate Checking;
        public event CheckDelegate Checked;
        public event CheckDelegate Unchecking;
        public event CheckDelegate Unchecked;
        /// <summary>
        /// Raised only by the two tap handlers, after InvertState has already run and fired Checked
        /// or Unchecked. Commands and direct assignments to IsChecked do not raise it.
        /// </summary>
        public event CheckChangeDelegate CheckChanged;

        /// <summary>
        /// Public fields that are assigned in the constructor. Each one goes through IsChecked, so
        /// styling and the Checking, Checked, Unchecking and Unchecked events follow, but
        /// CheckChanged does not.
        /// </summary>
        public Command CheckCommand;
        public Command UncheckCommand;
        public Command InvertCheckCommand;

        #region INIT
        /// <summary>
        /// InitializeComponent must run first because it creates CheckBox and the other named
        /// children that the following lines write to.
        /// </summary>
        public DCheckBox() {
            InitializeComponent();
            // Change callbacks fire only when a value changes, so properties still at their
            // defaults never reach the inner box on their own. These lines copy them across once.
            // For example, CheckBoxHeight starts at 35, so HeightRequest becomes 35.
            CheckBox.HeightRequest = CheckBoxHeight;
            CheckBox.WidthRequest = CheckBoxWidth;
            CheckBox.CornerRadius = CheckBoxCornerRadius;
            CheckBox.BorderWidth = CheckBoxBorderWidth;
            CheckBox.BorderColor = CheckBoxBorderColor;
            CheckBoxCustomContent.Content = CustomContent;
            #region COMMANDS-DECLARATIONS
            CheckCommand = new Command(() => { SetState(true); });
            UncheckCommand = new Command(() => { SetState(false); });
            InvertCheckCommand = new Command(() => { InvertState(); });
            #endregion
        }
        #endregion

        #region METHODS
        /// <summary>
        /// Used by CheckCommand and UncheckCommand. Setting the value IsChecked already has changes
        /// nothing.
        /// </summary>
        private void SetState(bool state) {
            IsChecked = state;
        }
        /// <summary>
        /// Shared by both tap handlers and InvertCheckCommand. Flipping always changes the value,
        /// so SetCheckBoxStyle always runs.
        /// </summary>
        private void InvertState() {
            IsChecked = !IsChecked;
        }
        /// <summary>
        /// Tap handler. The sequence is: InvertState, then inside the setter Checking or
        /// Unchecking, the restyle and Checked or Unchecked, and only after that CheckChanged.
        /// </summary>
        private void MainTapped(object sender, System.EventArgs e) {
            InvertState();
            CheckChanged?.Invoke(this, null);
        }
        /// <summary>
        /// Does the same as MainTapped, so either tap target gives the same event order.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e) {
            InvertState();
            CheckChanged?.Invoke(this, null);
        }
        /// <summary>
        /// Reads IsChecked after it has been updated and applies the full visual set for that
        /// state. The unchecked branch restores every base value, so nothing from the checked look
        /// is left over.
        /// </summary>
        private void SetCheckBoxStyle() {
            if (!IsChecked) {
                Unchecking?.Invoke(this, null);

                CheckBox.BackgroundColor = CheckBoxBackgroundColor;
                CheckBox.BorderColor = CheckBoxBorderColor;
                CheckBox.Style = CheckBoxStyle;

                CheckBoxEmbeddedText.TextColor = EmbeddedTextColor;
                CheckBoxEmbeddedText.Style = EmbeddedTextStyle;
                CheckBoxEmbeddedImage.Source = EmbeddedImage;

                Unchecked?.Invoke(this, null);
            } else {
                // Checked colors are applied as they are, with no fallback. CheckedBorderColor
                // defaults to the same gray as the base border, so by default only the background
                // changes.
                Checking?.Invoke(this, null);

                CheckBox.BackgroundColor = CheckedBackgroundColor;
                CheckBox.BorderColor = CheckedBorderColor;

                // Falls back to the base style, so leaving CheckedCheckBoxStyle unset keeps one
                // style in both states.
                if (CheckedCheckBoxStyle == null) { CheckBox.Style = CheckBoxStyle; }
                else { CheckBox.Style = CheckedCheckBoxStyle; }

                CheckBoxEmbeddedText.TextColor = CheckedEmbeddedTextColor;
                // Same fallback for the embedded text: a null checked style keeps
                // EmbeddedTextStyle.
                if (CheckedEmbeddedTextStyle == null) { CheckBoxEmbeddedText.Style = EmbeddedTextStyle; }
                else { CheckBoxEmbeddedText.Style = CheckedEmbeddedTextStyle; }

                // Assigned even when it is null, so with no CheckedEmbeddedImage the image is
                // cleared while the box is checked.
                CheckBoxEmbeddedImage.Source = CheckedEmbeddedImage;

                Checked?.Invoke(this, null);
            }
        }
        /// <summary>
        /// Adds an external tap gesture to the inner box alongside its existing recognizers, so a
        /// caller can react to taps on the box. Each call adds one more recognizer.
        /// </summary>
        public void SetGroupSelectionGesture(TapGestureRecognizer gesture) {
            CheckBox.GestureRecognizers.Add(gesture);
        }
        #endregion

        #region BINDABLE-PROPERTIES
        /// <summary>
        /// Defaults to false and binds two-way. Its callback is the only path that runs
        /// SetCheckBoxStyle.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create("IsChecked", typeof(bool), typeof(DCheckBox), false, BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => {
            ((DCheckBox)bindable).SetCheckBoxStyle();
        });
        /// <summary>
        /// The callbacks from here down to CheckBoxBackgroundColorProperty write the new value
        /// straight to the inner box, whatever the current checked state.
        /// </summary>
        public static readonly BindableProperty CheckBoxStyleProperty = BindableProperty.Create("CheckBoxStyle", typeof(Style), typeof(DCheckBox), default(Style), BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => {
            ((DCheckBox)bindable).CheckBox.Style = ((Style)newValue);
        });
        public static readonly BindableProperty CheckBoxHeightProperty = BindableProperty.Create("CheckBoxHeight", typeof(double), typeof(DCheckBox), (double)35, BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => {
            ((DCheckBox)bindable).CheckBox.HeightRequest = (double)newValue;
        });
        public static readonly BindableProperty CheckBoxWidthProperty = BindableProperty.Create("CheckBoxWidth", typeof(double), typeof(DCheckBox), (double)35, BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => {
            ((DCheckBox)bindable).CheckBox.WidthRequest = (double)newValue;
        });
        public static readonly BindableProperty CheckBoxCornerRadiusProperty = BindableProperty.Create("CheckBoxCornerRadius", typeof(float), typeof(DCheckBox), (float)3, BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => {
            ((DCheckBox)bindable).CheckBox.CornerRadius = (float)newValue;
        });
        public static readonly BindableProperty CheckBoxBorderWidthProperty = BindableProperty.Create("CheckBoxBorderWidth", typeof(Thickness), typeof(DCheckBox), new Thickness(2, 2, 2, 2), BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => {
            ((DCheckBox)bindable).CheckBox.BorderWidth = (Thickness)newValue;
        });
        public static readonly BindableProperty CheckBoxBorderColorProperty = BindableProperty.Create("CheckBoxBorderColor", typeof(Color), typeof(DCheckBox), Color.Gray, BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => {
            ((DCheckBox)bindable).CheckBox.BorderColor = (Color)newValue;
        });
        /// <summary>
        /// Paints the box immediately, even while it is checked. The next change to IsChecked
        /// applies the color that belongs to that state again.
        /// </summary>
        public static readonly BindableProperty CheckBoxBackgroundColorProperty = BindableProperty.Create("CheckBoxBackgroundColor", typeof(Color), typeof(DCheckBox), Color.White, BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => {
            ((DCheckBox)bindable).CheckBox.BackgroundColor = (Color)newValue;
        });
        /// <summary>
        /// This and the other properties with empty callbacks take effect only when
        /// SetCheckBoxStyle reads them on the next IsChecked change. Changing them while already
        /// checked leaves the screen as it is until then.
        /// </summary>
        public static readonly BindableProperty CheckedCheckBoxStyleProperty = BindableProperty.Create("CheckedCheckBoxStyle", typeof(Style), typeof(DCheckBox), default(Style), BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => { });
        public static readonly BindableProperty CheckedBackgroundColorProperty = BindableProperty.Create("CheckedBackgroundColor", typeof(Color), typeof(DCheckBox), Color.FromHex("#1e90ff"), BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => { });
        /// <summary>
        /// Its default is taken from CheckBoxBorderColorProperty's default, so both borders start
        /// out the same color.
        /// </summary>
        public static readonly BindableProperty CheckedBorderColorProperty = BindableProperty.Create("CheckedBorderColorProperty", typeof(Color), typeof(DCheckBox), CheckBoxBorderColorProperty.DefaultValue, BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => { });
        /// <summary>
        /// The callback copies the text into the embedded label and then decides whether the image
        /// should stay visible.
        /// </summary>
        public static readonly BindableProperty EmbeddedTextProperty = BindableProperty.Create("EmbeddedText", typeof(string), typeof(DCheckBox), string.Empty, BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => {
            var DCheckBox = ((DCheckBox)bindable);
            DCheckBox.CheckBoxEmbeddedText.Text = (string)newValue;
            // IsNullOrWhiteSpace also covers null and empty. For example, "  " leaves the image
            // visible, while "A" hides it.
            if (!string.IsNullOrEmpty((string)newValue) && !string.IsNullOrWhiteSpace((string)newValue)) {
                DCheckBox.CheckBoxEmbeddedImage.IsVisible = false;
            }
        });
        /// <summary>
        /// Font attributes and decorations have no checked variant, so they apply in both states.
        /// </summary>
        public static readonly BindableProperty EmbeddedTextFontAttributesProperty = BindableProperty.Create("EmbeddedTextFontAttributes", typeof(FontAttributes), typeof(DCheckBox), FontAttributes.None, BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => {
            ((DCheckBox)bindable).CheckBoxEmbeddedText.FontAttributes = (FontAttributes)newValue;
        });
        public static readonly BindableProperty EmbeddedTextDecorationsProperty = BindableProperty.Create("EmbeddedTextDecorations", typeof(TextDecorations), typeof(DCheckBox), TextDecorations.None, BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => {
            ((DCheckBox)bindable).CheckBoxEmbeddedText.TextDecorations = (TextDecorations)newValue;
        });
        /// <summary>
        /// Shows the new color at once even while checked, until the next IsChecked change applies
        /// CheckedEmbeddedTextColor.
        /// </summary>
        public static readonly BindableProperty EmbeddedTextColorProperty = BindableProperty.Create("EmbeddedTextColor", typeof(Color), typeof(DCheckBox), Color.Black, BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => {
            ((DCheckBox)bindable).CheckBoxEmbeddedText.TextColor = (Color)newValue;
        });
        /// <summary>
        /// The default is white, so checked text contrasts with the default checked background. It
        /// is applied only through SetCheckBoxStyle.
        /// </summary>
        public static readonly BindableProperty CheckedEmbeddedTextColorProperty = BindableProperty.Create("CheckedEmbeddedTextColor", typeof(Color), typeof(DCheckBox), Color.White, BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => { });
        public static readonly BindableProperty EmbeddedTextStyleProperty = BindableProperty.Create("EmbeddedTextStyle", typeof(Style), typeof(DCheckBox), default(Style), BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => {
            ((DCheckBox)bindable).CheckBoxEmbeddedText.Style = ((Style)newValue);
        });
        public static readonly BindableProperty CheckedEmbeddedTextStyleProperty = BindableProperty.Create("CheckedEmbeddedTextStyle", typeof(Style), typeof(DCheckBox), default(Style), BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => { });
        /// <summary>
        /// Neither image property has a callback, so both images are applied only when
        /// SetCheckBoxStyle runs.
        /// </summary>
        public static readonly BindableProperty EmbeddedImageProperty = BindableProperty.Create("EmbeddedImage", typeof(ImageSource), typeof(DCheckBox), default(ImageSource), BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => { });
        public static readonly BindableProperty CheckedEmbeddedImageProperty = BindableProperty.Create("CheckedEmbeddedImage", typeof(ImageSource), typeof(DCheckBox), default(ImageSource), BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => { });
        /// <summary>
        /// Outer label text shown beside the box, separate from the embedded text inside it.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(DCheckBox), string.Empty, BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => { 
            ((DCheckBox)bindable).OuterText.Text = ((string)newValue); 
        });
        /// <summary>
        /// Applied to the outer label in both states. There is no checked variant.
        /// </summary>
        public static readonly BindableProperty TextStyleProperty = BindableProperty.Create("TextStyle", typeof(Style), typeof(DCheckBox), default(Style), BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => {
            ((DCheckBox)bindable).OuterText.Style = ((Style)newValue);
        });
        /// <summary>
        /// Replaces the hosted view each time, so only the most recent view is shown inside the
        /// box.
        /// </summary>
        public static readonly BindableProperty CustomContentProperty = BindableProperty.Create("CustomContent", typeof(Xamarin.Forms.View), typeof(DCheckBox), default(Xamarin.Forms.View), BindingMode.TwoWay, null, propertyChanged: (bindable, value, newValue) => {
            ((DCheckBox)bindable).CheckBoxCustomContent.Content = ((Xamarin.Forms.View)newValue);
        });

        #endregion
    }
}
