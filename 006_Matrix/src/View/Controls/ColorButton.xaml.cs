/*
 * Wraps an inner button, DOButton, in a Syncfusion border and exposes its style, image, mouse-over
 * image and command as bindable properties. Each property's change callback copies the new value
 * straight onto DOButton, and the constructor copies the current values once. Clicks on DOButton
 * are re-raised as ButtonClicked with this control as sender.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.Border;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorButton : SfBorder
    {
        public ColorButton()
        {
            // Must run first because it creates DOButton from the XAML; the assignments below
            // would otherwise hit a null field.
            InitializeComponent();
            // Copies whatever the properties hold now, normally their defaults; values set later
            // from XAML or bindings reach DOButton through the change callbacks instead.
            DOButton.Style = ButtonStyle;
            DOButton.MouseOverImage = ButtonMouseOverImage;
            DOButton.ImageSource = ButtonImage;
            DOButton.Clicked += DOButton_Clicked;
        }

        public static readonly BindableProperty ButtonStyleProperty = BindableProperty.Create("ButtonStyle", typeof(Style), typeof(ColorButton), null, propertyChanged: ButtonStylePropertyChanged);

        public Style ButtonStyle
        {
            get { return (Style)GetValue(ButtonStyleProperty); }
            set { SetValue(ButtonStyleProperty, value); }
        }
        /// <summary>
        /// Bindable properties call this only when the stored value actually changes, so setting
        /// the same style again does not reassign DOButton.
        /// </summary>
        protected static void ButtonStylePropertyChanged(BindableObject bindable, object value, object newValue)
        {
            (bindable as ColorButton).DOButton.Style = (Style)newValue;
        }

        public static readonly BindableProperty ButtonImageProperty = BindableProperty.Create("ButtonImage", typeof(string), typeof(ColorButton), string.Empty, propertyChanged: ButtonImagePropertyChanged);

        public string ButtonImage
        {
            get { return (string)GetValue(ButtonImageProperty); }
            set { SetValue(ButtonImageProperty, value); }
        }

        protected static void ButtonImagePropertyChanged(BindableObject bindable, object value, object newValue)
        {
            (bindable as ColorButton).DOButton.ImageSource = (string)newValue;
        }

        public static readonly BindableProperty ButtonMouseOverImageProperty = BindableProperty.Create("ButtonMouseOverImage", typeof(string), typeof(ColorButton), string.Empty, propertyChanged: ButtonMouseOverImagePropertyChanged);

        public string ButtonMouseOverImage
        {
            get { return (string)GetValue(ButtonMouseOverImageProperty); }
            set { SetValue(ButtonMouseOverImageProperty, value); }
        }

        protected static void ButtonMouseOverImagePropertyChanged(BindableObject bindable, object value, object newValue)
        {
            (bindable as ColorButton).DOButton.MouseOverImage = (string)newValue;
        }
        /// <summary>
        /// Handlers receive this ColorButton as sender and null event args, not the inner button's
        /// own arguments.
        /// </summary>
        public event ButtonClickedDelegate ButtonClicked;

        public delegate void ButtonClickedDelegate(object sender, EventArgs e);

        /// <summary>
        /// The callback hands the command to DOButton, so a click runs it as well as raising
        /// ButtonClicked.
        /// </summary>
        public static readonly BindableProperty ButtonCommandProperty = BindableProperty.Create("ButtonCommand", typeof(Command), typeof(ColorButton), null, propertyChanged: ButtonCommandPropertyChanged);
        public Command ButtonCommand
        {
            get { return (Command)GetValue(ButtonCommandProperty); }
            set { SetValue(ButtonCommandProperty, value); }
        }
        private void DOButton_Clicked(object sender, EventArgs e)
        {
            // The null-conditional call makes a click with no subscribers do nothing.
            ButtonClicked?.Invoke(this, null);
        }
        protected static void ButtonCommandPropertyChanged(BindableObject bindable, object value, object newValue)
        {
            (bindable as ColorButton).DOButton.Command = (Command)newValue;
        }
    }
}
