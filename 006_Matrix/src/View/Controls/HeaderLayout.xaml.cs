/*
 * A reusable header view that forwards its bindable properties onto child elements named Img, Tit,
 * MainStack and AddC, which come from the XAML that InitializeComponent loads. Each property's
 * change callback casts the new value and writes it straight to one child property, so the control
 * keeps no state of its own beyond the stored bindable values. The children must exist before any
 * callback fires, so construction has to finish first. All properties default to two-way binding,
 * so a bound view model receives values written to them.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Matrix.View.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HeaderLayout : ContentView
	{
        /// <summary>
        /// The callback runs only when the stored value actually changes, so a default value is
        /// never pushed to Img. Img keeps whatever the XAML gave it until a different value is set,
        /// and a null ImageSource is passed through as is.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create("ImageSource", typeof(string), typeof(HeaderLayout), default(string), BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => ((HeaderLayout)bindable).Img.Source = (string)newValue);
        /// <summary>
        /// Toggles Img.IsVisible directly. Because the default is true, setting true on a fresh
        /// control fires no callback.
        /// </summary>
        public static readonly BindableProperty ImageVisibilityProperty = BindableProperty.Create("ImageVisibility", typeof(bool), typeof(HeaderLayout), true, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => ((HeaderLayout)bindable).Img.IsVisible = (bool)newValue);
        public static readonly BindableProperty ImageStyleProperty = BindableProperty.Create("ImageStyle", typeof(Style), typeof(HeaderLayout), default(Style), BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => ((HeaderLayout)bindable).Img.Style = (Style)newValue);
        /// <summary>
        /// The wrappers read and write the bindable store, and SetValue is what triggers the change
        /// callbacks above.
        /// </summary>
        public string ImageSource { get => (string)GetValue(ImageSourceProperty); set => SetValue(ImageSourceProperty, value); }
        public bool ImageVisibility { get => (bool)GetValue(ImageVisibilityProperty); set => SetValue(ImageVisibilityProperty, value); }
        public Style ImageStyle { get => (Style)GetValue(ImageStyleProperty); set => SetValue(ImageStyleProperty, value); }


        /// <summary>
        /// The Title group works like the image group but targets Tit, covering its text, color,
        /// size, wrapping and style.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create("Title", typeof(string), typeof(HeaderLayout), default(string), BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => ((HeaderLayout)bindable).Tit.Text = (string)newValue);
        public static readonly BindableProperty TitleTextColorProperty = BindableProperty.Create("TitleTextColor", typeof(Color), typeof(HeaderLayout), Color.Black, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => ((HeaderLayout)bindable).Tit.TextColor = (Color)newValue);
        /// <summary>
        /// For example, setting TitleFontSize to 19.0 on a new control matches the default, so no
        /// callback runs and Tit keeps the font size from its XAML. Setting 22.0 changes the stored
        /// value and copies 22.0 to Tit.FontSize.
        /// </summary>
        public static readonly BindableProperty TitleFontSizeProperty = BindableProperty.Create("TitleFontSize", typeof(double), typeof(HeaderLayout), 19.0, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => ((HeaderLayout)bindable).Tit.FontSize = (double)newValue);
        public static readonly BindableProperty TitleLineBreakModeProperty = BindableProperty.Create("TitleLineBreakMode", typeof(LineBreakMode), typeof(HeaderLayout), LineBreakMode.CharacterWrap, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => ((HeaderLayout)bindable).Tit.LineBreakMode = (LineBreakMode)newValue);
        public static readonly BindableProperty TitleStyleProperty = BindableProperty.Create("TitleStyle", typeof(Style), typeof(HeaderLayout), default(Style), BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => ((HeaderLayout)bindable).Tit.Style = (Style)newValue);
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public Color TitleTextColor { get => (Color)GetValue(TitleTextColorProperty); set => SetValue(TitleTextColorProperty, value); }
        public double TitleFontSize { get => (double)GetValue(TitleFontSizeProperty); set => SetValue(TitleFontSizeProperty, value); }
        public LineBreakMode TitleLineBreakMode { get => (LineBreakMode)GetValue(TitleLineBreakModeProperty); set => SetValue(TitleLineBreakModeProperty, value); }
        public Style TitleStyle { get => (Style)GetValue(TitleStyleProperty); set => SetValue(TitleStyleProperty, value); }


        /// <summary>
        /// Orientation and Spacing are applied to MainStack, which decides whether the image, title
        /// and extra content sit side by side or stacked. The defaults (Horizontal, 10.0) are only
        /// stored values until changed.
        /// </summary>
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create("Orientation", typeof(StackOrientation), typeof(HeaderLayout), StackOrientation.Horizontal, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => ((HeaderLayout)bindable).MainStack.Orientation = (StackOrientation)newValue);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create("Spacing", typeof(double), typeof(HeaderLayout), 10.0, BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => ((HeaderLayout)bindable).MainStack.Spacing = (double)newValue);
        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }


        /// <summary>
        /// Takes a ready-made View rather than a template and assigns it as AddC.Content. A new
        /// value replaces the previous one, and setting null clears it.
        /// </summary>
        public static readonly BindableProperty AdditionalContentTemplateProperty = BindableProperty.Create("AdditionalContentTemplate", typeof(Xamarin.Forms.View), typeof(HeaderLayout), default(Xamarin.Forms.View), BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) => ((HeaderLayout)bindable).AddC.Content = (Xamarin.Forms.View)newValue);
        public Xamarin.Forms.View AdditionalContentTemplate { get => (Xamarin.Forms.View)GetValue(AdditionalContentTemplateProperty); set => SetValue(AdditionalContentTemplateProperty, value); }


        public HeaderLayout ()
		{
			// Must run before any property is set, because every change callback dereferences the
			// named children that this call creates.
			InitializeComponent ();
		}
    }
}
