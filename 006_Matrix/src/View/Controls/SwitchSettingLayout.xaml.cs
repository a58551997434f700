/*
 * Builds a bordered settings row with a title, a switch and a description. Each part is exposed as
 * a bindable property so XAML can style and bind it. Every property's change callback copies the
 * new value onto one named child from the XAML half of the class: the border, a label, the switch
 * or one of the two template holders. The constructor copies the default values into those
 * children after InitializeComponent, because defaults never reach the callbacks. BorderClicked
 * and the switch handler both funnel into IsSwitchToggled, and the switch handler then raises
 * SwitchToggled for outside listeners.
 */
using System;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SwitchSettingLayout : ContentView
    {
        /// <summary>
        /// Matches the shape of the switch's Toggled handler, so the forwarded event can reuse
        /// ToggledEventArgs unchanged.
        /// </summary>
        public delegate void SwitchToggledDelegate(object sender, ToggledEventArgs e);
        /// <summary>
        /// Raised from SwitchSettingLayoutSwitch_Toggled only after IsSwitchToggled has been
        /// updated, with this control as sender rather than the inner switch.
        /// </summary>
        public event SwitchToggledDelegate SwitchToggled;
        public Color BorderColor {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }
        /// <summary>
        /// Like every property here, the callback casts bindable straight to SwitchSettingLayout
        /// and writes to a single child, so the property has no effect before InitializeComponent
        /// has created that child.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            "BorderColor",
            typeof(Color),
            typeof(SwitchSettingLayout),
            Color.Gray,
            BindingMode.OneWay,
            null,
            (bindable, value, newValue) => {
                var v = (SwitchSettingLayout)bindable;
                v.border.BorderColor = (Color)newValue;
            }
        );
        public float BorderRadius
        {
            get { return (float)GetValue(BorderRadiusProperty); }
            set { SetValue(BorderRadiusProperty, value); }
        }
        /// <summary>
        /// The default of 20 also drives the content margins set in the constructor, but a later
        /// change reaches only the border's CornerRadius and leaves those margins as they were.
        /// </summary>
        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create(
            "BorderRadius",
            typeof(float),
            typeof(SwitchSettingLayout),
            20f,
            BindingMode.OneWay,
            null,
            (bindable, value, newValue) => {
                var v = (SwitchSettingLayout)bindable;
                v.border.CornerRadius = (float)newValue;
            }
        );
        public double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(
            "BorderWidth",
            typeof(double),
            typeof(SwitchSettingLayout),
            2d,
            BindingMode.OneWay,
            null,
            (bindable, value, newValue) => {
                var v = (SwitchSettingLayout)bindable;
                v.border.BorderWidth = (double)newValue;
            }
        );
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            "Title",
            typeof(string),
            typeof(SwitchSettingLayout),
            string.Empty,
            BindingMode.OneWay,
            null,
            (bindable, value, newValue) => {
                var v = (SwitchSettingLayout)bindable;
                v.titleLabel.Text = (string)newValue;
            }
        );
        public Color TitleColor
        {
            get { return (Color)GetValue(TitleColorProperty); }
            set { SetValue(TitleColorProperty, value); }
        }
        public static readonly BindableProperty TitleColorProperty = BindableProperty.Create(
            "TitleColor",
            typeof(Color),
            typeof(SwitchSettingLayout),
            Color.Black,
            BindingMode.OneWay,
            null,
            (bindable, value, newValue) => {
                var v = (SwitchSettingLayout)bindable;
                v.titleLabel.TextColor = (Color)newValue;
            }
        );
        public Style TitleStyle
        {
            get { return (Style)GetValue(TitleStyleProperty); }
            set { SetValue(TitleStyleProperty, value); }
        }
        public static readonly BindableProperty TitleStyleProperty = BindableProperty.Create(
            "TitleStyle",
            typeof(Style),
            typeof(SwitchSettingLayout),
            default(Style),
            BindingMode.OneWay,
            null,
            (bindable, value, newValue) => {
                var v = (SwitchSettingLayout)bindable;
                v.titleLabel.Style = (Style)newValue;
            }
        );
        /// <summary>
        /// Any view assigned here is placed in the title template holder next to the title label,
        /// and nothing in this class hides the label for it.
        /// </summary>
        public Xamarin.Forms.View TitleTemplate
        {
            get { return (Xamarin.Forms.View)GetValue(TitleTemplateProperty); }
            set { SetValue(TitleTemplateProperty, value); }
        }
        public static readonly BindableProperty TitleTemplateProperty = BindableProperty.Create(
            "TitleTemplate",
            typeof(Xamarin.Forms.View),
            typeof(SwitchSettingLayout),
            default(Xamarin.Forms.View),
            BindingMode.OneWay,
            null,
            (bindable, value, newValue) => {
                var v = (SwitchSettingLayout)bindable;
                v.switchSettingLayoutTitleTemplate.Content = (Xamarin.Forms.View)newValue;
            }
        );
        public bool IsSwitchToggled {
            get { return (bool)GetValue(IsSwitchToggledProperty); }
            set { SetValue(IsSwitchToggledProperty, value); }
        }
        /// <summary>
        /// OneWay is only the default mode, so a bound source hears about user toggles only if its
        /// binding is declared TwoWay.
        /// </summary>
        public static readonly BindableProperty IsSwitchToggledProperty = BindableProperty.Create(
            "IsSwitchToggled",
            typeof(bool),
            typeof(SwitchSettingLayout),
            default(bool),
            BindingMode.OneWay,
            null,
            (bindable, value, newValue) => {
                var v = (SwitchSettingLayout)bindable;
                // Xamarin.Forms skips propertyChanged when the new value equals the old one, and
                // that is what keeps the write-back in the switch handler from starting another
                // round through this line.
                v.switchSettingLayoutSwitch.IsToggled = (bool)newValue;
            }
        );
        public Color OnColor {
            get { return (Color)GetValue(OnColorProperty); }
            set { SetValue(OnColorProperty, value); }
        }
        /// <summary>
        /// The constructor does not copy this default into the switch, so the thumb colour changes
        /// only once OnColor is assigned a value different from the default.
        /// </summary>
        public static readonly BindableProperty OnColorProperty = BindableProperty.Create(
            "OnColor",
            typeof(Color),
            typeof(SwitchSettingLayout),
            Color.FromHex("#1e90ff"),
            BindingMode.OneWay,
            null,
            (bindable, value, newValue) => {
                var v = (SwitchSettingLayout)bindable;
                v.switchSettingLayoutSwitch.ToggledThumbBackgroundColor = (Color)newValue;
            }
        );
        public Style SwitchStyle
        {
            get { return (Style)GetValue(SwitchStyleProperty); }
            set { SetValue(SwitchStyleProperty, value); }
        }
        public static readonly BindableProperty SwitchStyleProperty = BindableProperty.Create(
            "SwitchStyle",
            typeof(Style),
            typeof(SwitchSettingLayout),
            default(Style),
            BindingMode.OneWay,
            null,
            (bindable, value, newValue) => {
                var v = (SwitchSettingLayout)bindable;
                v.switchSettingLayoutSwitch.Style = (Style)newValue;
            }
        );
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }
        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(
            "Description",
            typeof(string),
            typeof(SwitchSettingLayout),
            string.Empty,
            BindingMode.OneWay,
            null,
            (bindable, value, newValue) => {
                var v = (SwitchSettingLayout)bindable;
                v.descriptionLabel.Text = (string)newValue;
            }
        );
        public Color DescriptionColor
        {
            get { return (Color)GetValue(DescriptionColorProperty); }
            set { SetValue(DescriptionColorProperty, value); }
        }
        public static readonly BindableProperty DescriptionColorProperty = BindableProperty.Create(
            "DescriptionColor",
            typeof(Color),
            typeof(SwitchSettingLayout),
            Color.Gray,
            BindingMode.OneWay,
            null,
            (bindable, value, newValue) => {
                var v = (SwitchSettingLayout)bindable;
                v.descriptionLabel.TextColor = (Color)newValue;
            }
        );
        public Style DescriptionStyle
        {
            get { return (Style)GetValue(DescriptionStyleProperty); }
            set { SetValue(DescriptionStyleProperty, value); }
        }
        public static readonly BindableProperty DescriptionStyleProperty = BindableProperty.Create(
            "DescriptionStyle",
            typeof(Style),
            typeof(SwitchSettingLayout),
            default(Style),
            BindingMode.OneWay,
            null,
            (bindable, value, newValue) => {
                var v = (SwitchSettingLayout)bindable;
                v.descriptionLabel.Style = (Style)newValue;
            }
        );
        public Xamarin.Forms.View DescriptionTemplate
        {
            get { return (Xamarin.Forms.View)GetValue(DescriptionTemplateProperty); }
            set { SetValue(DescriptionTemplateProperty, value); }
        }
        public static readonly BindableProperty DescriptionTemplateProperty = BindableProperty.Create(
            "DescriptionTemplate",
            typeof(Xamarin.Forms.View),
            typeof(SwitchSettingLayout),
            default(Xamarin.Forms.View),
            BindingMode.OneWay,
            null,
            (bindable, value, newValue) => {
                var v = (SwitchSettingLayout)bindable;
                v.switchSettingLayoutDescriptionTemplate.Content = (Xamarin.Forms.View)newValue;
                // Hides the label only when a template is present and Description is empty. For
                // example, a template with Description "" hides it, while a template with
                // Description "Wifi" keeps both. Nothing here makes the label visible again, not
                // even setting the template back to null. Setting Description after the template
                // does not rerun this check.
                if (v.DescriptionTemplate != null && string.IsNullOrEmpty(v.Description))
                    v.descriptionLabel.IsVisible = false;
            }
        );
        /// <summary>
        /// Default values never fire propertyChanged, so each child is seeded here from the
        /// getters. Values written as XAML attributes arrive afterwards through the callbacks.
        /// </summary>
        public SwitchSettingLayout()
        {
            InitializeComponent();
            titleLabel.Text = Title;
            titleLabel.TextColor = TitleColor;
            titleLabel.Style = TitleStyle;
            switchSettingLayoutTitleTemplate.Content = TitleTemplate;

            border.BorderWidth = BorderWidth;
            border.CornerRadius = BorderRadius;
            border.BorderColor = BorderColor;
            // Insets the content by the corner radius so it stays clear of the rounded corners.
            // With the default radius of 20, the margin is 20 left and right and about 6.67 top
            // and bottom (20 / 3). This is computed only here.
            borderContent.Margin = new Thickness(border.CornerRadius, border.CornerRadius / 3f, border.CornerRadius, border.CornerRadius / 3f);
            switchSettingLayoutSwitch.IsToggled = IsSwitchToggled;

            descriptionLabel.Text = Title;
            descriptionLabel.TextColor = DescriptionColor;
            descriptionLabel.Style = TitleStyle;
            switchSettingLayoutDescriptionTemplate.Content = DescriptionTemplate;
            // The description region gets only the horizontal inset, which is 20 on each side with
            // the default radius and no vertical margin.
            descriptionRegion.Margin = new Thickness(border.CornerRadius, 0, border.CornerRadius, 0);
        }
        /// <summary>
        /// Flips the property rather than the switch itself; the IsSwitchToggled callback then
        /// moves the switch, so both stay in step.
        /// </summary>
        void BorderClicked(object sender, EventArgs e) {
            IsSwitchToggled = !IsSwitchToggled;
        }

        void SwitchSettingLayoutSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // Writing e.Value keeps the property in step when the user toggles the switch
            // directly. When the change came from the property callback, the value is already
            // equal, so no callback runs again.
            IsSwitchToggled = e.Value;
            // The arguments are rebuilt from the stored property, so listeners see exactly the
            // state that IsSwitchToggled now holds.
            SwitchToggled?.Invoke(this, new ToggledEventArgs(IsSwitchToggled));
        }
    }
}
