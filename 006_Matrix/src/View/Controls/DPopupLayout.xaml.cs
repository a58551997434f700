/*
 * A reusable popup frame whose bindable properties push their values straight into named elements
 * from the XAML half of the class: a header slot, the header row's height, a content slot, and the
 * body's corner radius and border width. Each property-changed callback writes the new value into
 * its element. Xamarin.Forms does not raise these callbacks for a property's default value, so the
 * constructor first builds the XAML tree and then copies every current value across once. After
 * that, setting a property from XAML or a binding updates the matching element.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DPopupLayout
    {
        /// <summary>
        /// Takes a ready-made View rather than a DataTemplate, so the same instance is placed
        /// directly into the header slot. The default of null leaves the header empty.
        /// </summary>
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(
                nameof(HeaderTemplate)
            ,   typeof(Xamarin.Forms.View)
            ,   typeof(DPopupLayout)
            ,   null
            ,   BindingMode.OneWay
            ,   null
            ,   (bindable, value, newValue) => ((DPopupLayout)bindable).DPopupLayoutHeaderContent.Content = (Xamarin.Forms.View)newValue
        );

        public Xamarin.Forms.View HeaderTemplate
        {
            get => (Xamarin.Forms.View)GetValue(HeaderTemplateProperty);
            set => SetValue(HeaderTemplateProperty, value);
        }

        /// <summary>
        /// Defaults to 45.0, which is written to the header row height both at construction and
        /// whenever the value changes.
        /// </summary>
        public static readonly BindableProperty HeaderHeightProperty = BindableProperty.Create(
                nameof(HeaderHeight)
            ,   typeof(double)
            ,   typeof(DPopupLayout)
            ,   45.0
            ,   BindingMode.OneWay
            ,   null
            ,   (bindable, value, newValue) => ((DPopupLayout)bindable).HeaderRow.Height = (double)newValue
        );

        public double HeaderHeight
        {
            get => (double)GetValue(HeaderHeightProperty);
            set => SetValue(HeaderHeightProperty, value);
        }

        /// <summary>
        /// Works like HeaderTemplate, but fills the main content slot below the header.
        /// </summary>
        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(
                nameof(ContentTemplate)
            ,   typeof(Xamarin.Forms.View)
            ,   typeof(DPopupLayout)
            ,   null
            ,   BindingMode.OneWay
            ,   null
            ,   (bindable, value, newValue) => ((DPopupLayout)bindable).DPopupLayoutContent.Content = (Xamarin.Forms.View)newValue
        );

        public Xamarin.Forms.View ContentTemplate
        {
            get => (Xamarin.Forms.View)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        /// <summary>
        /// The default Thickness(9) gives a uniform 9 on every side, and it is handed to the body's
        /// CornerRadius as is.
        /// </summary>
        public static readonly BindableProperty ContentCornerRadiusProperty = BindableProperty.Create(
                nameof(ContentCornerRadius)
            ,   typeof(Thickness)
            ,   typeof(DPopupLayout)
            ,   new Thickness(9)
            ,   BindingMode.OneWay
            ,   null
            ,   (bindable, value, newValue) => ((DPopupLayout)bindable).DPopupLayoutBody.CornerRadius = (Thickness)newValue
        );

        public Thickness ContentCornerRadius
        {
            get => (Thickness)GetValue(ContentCornerRadiusProperty);
            set => SetValue(ContentCornerRadiusProperty, value);
        }


        public static readonly BindableProperty ContentScrollOrientationProperty = BindableProperty.Create(
                nameof(ContentScrollOrientation)
            ,   typeof(ScrollOrientation)
            ,   typeof(DPopupLayout)
            ,   ScrollOrientation.Both
            ,   BindingMode.OneWay
            ,   null
            ,   (bindable, value, newValue) => { var popup = (DPopupLayout)bindable; }
        );

        public ScrollOrientation ContentScrollOrientation
        {
            get => (ScrollOrientation)GetValue(ContentScrollOrientationProperty);
            set => SetValue(ContentScrollOrientationProperty, value);
        }

        /// <summary>
        /// Despite its name, this value sets the body's BorderWidth, with a default of 2.0.
        /// </summary>
        public static readonly BindableProperty CornerWidthProperty = BindableProperty.Create(
                nameof(CornerWidth)
            ,   typeof(double)
            ,   typeof(DPopupLayout)
            ,   2.0
            ,   BindingMode.OneWay
            ,   null
            ,   (bindable, value, newValue) => ((DPopupLayout)bindable).DPopupLayoutBody.BorderWidth = (double)newValue
        );

        public double CornerWidth
        {
            get => (double)GetValue(CornerWidthProperty);
            set => SetValue(CornerWidthProperty, value);
        }

        public DPopupLayout()
        {
            // InitializeComponent must run first, because it creates the named elements that the
            // lines below and every callback write into. Without it those fields would be null and
            // every assignment would throw.
            InitializeComponent ();

            // set the init values for the template
            DPopupLayoutHeaderContent.Content       = HeaderTemplate;
            // At this point the getters return the defaults, 45.0 for height and null for
            // templates, which no callback has applied yet.
            HeaderRow.Height                        = HeaderHeight;

            DPopupLayoutContent.Content             = ContentTemplate;

            DPopupLayoutBody.CornerRadius           = ContentCornerRadius;
            // Like the corner radius, the default border width of 2.0 only reaches the body
            // through this explicit copy.
            DPopupLayoutBody.BorderWidth            = CornerWidth;
        }
    }
}
