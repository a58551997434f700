using Matrix.Shared.Enums;
using Matrix.View.Controls.IControls.TextImage;

using Xamarin.Forms;

namespace Matrix.View.Controls
{
    /// <summary>
    /// A grid meant to hold a label and an image; the bindable properties below are stored, but
    /// their change handlers only cast the owner and nothing here lays out the children.
    /// </summary>
    public class TextImageContentsManager : Grid
    {
        private Label _label;
        /// <summary> The Label. </summary>
        public Label Label
        {
            get => _label;
            set
            {
                // Raises a change notification only when a different instance is set.
                if (value == _label) return;
                _label = value;
                OnPropertyChanged();
            }
        }
        private Image _image;
        /// <summary> The Image. </summary>
        public Image Image
        {
            get => _image;
            set
            {
                if (value == _image) return;
                _image = value;
                OnPropertyChanged();
            }
        }
        /// <summary> The Text to be displayed. </summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
        /// <summary> The position where the Text should be displayed. </summary>
        public TextPositionEnum TextPosition
        {
            get => (TextPositionEnum)GetValue(TextPositionProperty);
            set => SetValue(TextPositionProperty, value);
        }
        /// <summary> The file path to the Image. </summary>
        public string ImageSource
        {
            get => (string)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }
        /// <summary> The Aspect. </summary>
        public Aspect ImageAspect
        {
            get => (Aspect)GetValue(ImageAspectProperty);
            set => SetValue(ImageAspectProperty, value);
        }
        /// <summary> Whether the Text is displayed over the Image. </summary>
        public bool IsTextOverImage
        {
            get => (bool)GetValue(IsTextOverImageProperty);
            set => SetValue(IsTextOverImageProperty, value);
        }



        public TextImageContentsManager()
        {

        }



        /// <summary>
        /// Has no body, so it changes nothing when called.
        /// </summary>
        public void RefreshView()
        {

        }



        /// <summary> The <see cref="BindableProperty"/> this <see cref="TextImageContentsManager"/> is bound to. </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(TextImageContentsManager), default(string), BindingMode.TwoWay, null, (bindable, value, newValue) =>
        {
            var ctrl = (TextImageContentsManager)bindable;
        });
        /// <summary> The <see cref="BindableProperty"/> this <see cref="TextImageContentsManager"/> is bound to. </summary>
        public static readonly BindableProperty TextPositionProperty = BindableProperty.Create("TextPosition", typeof(TextPositionEnum), typeof(TextImageContentsManager), null, BindingMode.TwoWay, null, (bindable, value, newValue) =>
        {
            var ctrl = (TextImageContentsManager)bindable;
        });
        /// <summary> The <see cref="BindableProperty"/> this <see cref="TextImageContentsManager"/> is bound to. </summary>
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create("ImageSource", typeof(string), typeof(TextImageContentsManager), default(string), BindingMode.TwoWay, null, (bindable, value, newValue) =>
        { var ctrl = (TextImageContentsManager)bindable; });
        /// <summary> The <see cref="BindableProperty"/> this <see cref="TextImageContentsManager"/> is bound to. </summary>
        public static readonly BindableProperty ImageAspectProperty = BindableProperty.Create("ImageAspect", typeof(Aspect), typeof(TextImageContentsManager), null, BindingMode.TwoWay, null, (bindable, value, newValue) =>
        {
            var ctrl = (TextImageContentsManager)bindable;
        });
        /// <summary> The <see cref="BindableProperty"/> this <see cref="TextImageContentsManager"/> is bound to. </summary>
        public static readonly BindableProperty IsTextOverImageProperty = BindableProperty.Create("IsTextOverImage", typeof(bool), typeof(TextImageContentsManager), null, BindingMode.TwoWay, null, (bindable, value, newValue) =>
        {
            var ctrl = (TextImageContentsManager)bindable;
        });
    }
}
