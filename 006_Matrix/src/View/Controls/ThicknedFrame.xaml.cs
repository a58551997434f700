/*
 * Draws a frame with a border of adjustable width and color around arbitrary content, using two
 * named elements from the companion XAML. The border element's padding shows its background color
 * as the border band, and the content element sits inside it. Each bindable property forwards its
 * new value to one of those elements through its change callback. The constructor must call
 * InitializeComponent before anything touches border or content. It then copies the starting
 * values across, since the callbacks do not run for default values.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ThicknedFrame : Frame
    {
        /// <summary>
        /// The border element's padding is the visible band width. For example, Thickness(1, 0, 1,
        /// 0) gives a one-unit border on the left and right only, drawn in BorderColor.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(
            "BorderWidth", typeof(Thickness), typeof(ThicknedFrame),
            new Thickness(2, 2, 2, 2), BindingMode.OneWay, null,
            (bindable, value, newValue) =>
            {
                ((ThicknedFrame)bindable).border.Padding = (Thickness)newValue;
            });


        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
            "BorderColor", typeof(Color), typeof(ThicknedFrame),
            Color.Gray, BindingMode.OneWay, null,
            (bindable, value, newValue) =>
            {
                ((ThicknedFrame)bindable).border.BackgroundColor = (Color)newValue;
            });

        /// <summary>
        /// Declared under the same name as the inherited property, so setting BackgroundColor
        /// through this class colors the inner content, not the frame or its border.
        /// </summary>
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(
            "BackgroundColor", typeof(Color), typeof(ThicknedFrame),
            Color.White, BindingMode.OneWay, null,
            (bindable, value, newValue) =>
            {
                ((ThicknedFrame)bindable).content.BackgroundColor = (Color)newValue;
            });

        /// <summary>
        /// Likewise hides the inherited Padding: the value goes to the content element's own
        /// padding, not the gap between border and frame.
        /// </summary>
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(
            "Padding", typeof(Thickness), typeof(ThicknedFrame),
            new Thickness(0), BindingMode.OneWay, null,
            (bindable, value, newValue) =>
            {
                ((ThicknedFrame)bindable).content.Padding = (Thickness)newValue;
            });

        /// <summary>
        /// Despite the name, this holds a ready view, not a template; the view itself becomes the
        /// inner element's content.
        /// </summary>
        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(
            "ContentTemplate", typeof(Xamarin.Forms.View), typeof(ThicknedFrame),
            null, BindingMode.OneWay, null,
            (bindable, value, newValue) =>
            {
                ((ThicknedFrame)bindable).content.Content = (Xamarin.Forms.View)newValue;
            });

        public static readonly BindableProperty CustomControlTemplateProperty = BindableProperty.Create(
            "CustomControlTemplate", 
            typeof(ControlTemplate), typeof(ThicknedFrame),
            null, BindingMode.OneWay, null,
            (bindable, value, newValue) =>
            {
                ((ThicknedFrame)bindable).content.ControlTemplate = (ControlTemplate)newValue;
            });

        public Thickness BorderWidth
        {
            get
            {
                return (Thickness)GetValue(BorderWidthProperty);
            }
            set
            {
                SetValue(BorderWidthProperty, value);
            }
        }

        public Color BorderColor
        {
            get
            {
                return (Color)GetValue(BorderColorProperty);
            }
            set
            {
                SetValue(BorderColorProperty, value);
            }
        }

        public Color BackgroundColor
        {
            get
            {
                return (Color)GetValue(BackgroundColorProperty);
            }
            set
            {
                SetValue(BackgroundColorProperty, value);
            }
        }

        public Thickness Padding
        {
            get
            {
                return (Thickness)GetValue(PaddingProperty);
            }
            set
            {
                SetValue(PaddingProperty, value);
            }
        }

        public Xamarin.Forms.View ContentTemplate
        {
            get
            {
                return (Xamarin.Forms.View)GetValue(ContentTemplateProperty);
            }
            set
            {
                SetValue(ContentTemplateProperty, value);
            }
        }

        public ControlTemplate CustomControlTemplate
        {
            get
            {
                return (ControlTemplate)GetValue(CustomControlTemplateProperty);
            }
            set
            {
                SetValue(CustomControlTemplateProperty, value);
            }
        }

        public ThicknedFrame()
        {   
            InitializeComponent();
            this.PropertyChanged += ThicknedFrame_PropertyChanged;
            
            // Callbacks fire only on changes, so the defaults (a two-unit gray border and white
            // content) are pushed here by hand. Padding and CustomControlTemplate reach the
            // content only once they are set.
            border.Padding = BorderWidth;
            border.BackgroundColor = BorderColor;

            content.BackgroundColor = BackgroundColor;
            content.Content = ContentTemplate;
        }

        private void ThicknedFrame_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
