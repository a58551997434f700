/*
 * A Xamarin.Forms grid control that shows a text label and an image. Two bindable string
 * properties each have a change callback that copies the new value into the named XAML element,
 * MainLabel or MainImage. Context gives a second name for BindingContext that raises its own
 * change notification. The class attribute links the control to editor, configuration and
 * view-model types.
 */
using Matrix.Helpers;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls.TextImage;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Diagnostics;
using static Matrix.View.Controls.TextImageLight;

namespace Matrix.View.Controls
{
    /// <summary>
    /// Interaction logic for TextImageLight.xaml
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [EditorIControl(
        typeof(TextImageEditor),
        typeof(TextImageConf),
        typeof(TextImageViewModel),
        1)]
    public partial class TextImageLight : Grid
    {
        #region Declare Control Variables
        /// <summary>
        /// One-way bindable property, default empty string. Its callback copies each new value into
        /// MainLabel.Text.
        /// </summary>
        public static readonly BindableProperty MainLabelTextProperty
        = BindableProperty.Create(
                    propertyName: "MainLabelText",
                    returnType: typeof(string),
                    declaringType: typeof(TextImageLight),
                    defaultValue: string.Empty,
                    defaultBindingMode: BindingMode.OneWay,
                    propertyChanged: (bindable, oldValue, newValue) =>
                    {
                        // A null value is ignored, so setting null keeps the previous label text
                        // instead of clearing it. The pattern match checks the type and also binds
                        // MyControl for the next line.
                        if (
                            ((newValue == null) ||
                            !(bindable is TextImageLight MyControl)))
                            return;

                        MyControl.MainLabel.Text = newValue.ToString();
                    });
        // Property
        public string MainLabelText
        {
            // Reads the stored bindable value, not MainLabel.Text, so direct edits to the label do
            // not show up here.
            get { return (string)GetValue(MainLabelTextProperty); }
            set { SetValue(MainLabelTextProperty, value); }
        }

        public static readonly BindableProperty MainImageSourceProperty
            = BindableProperty.Create(
                   propertyName: "MainImageSource",
                   returnType: typeof(string),
                   declaringType: typeof(TextImageLight),
                   defaultValue: string.Empty,
                   defaultBindingMode: BindingMode.OneWay,
                   propertyChanged: (bindable, oldValue, newValue) =>
                   {
                       if (
                           ((newValue == null) ||
                           !(bindable is TextImageLight MyControl)))
                           return;

                       // The string becomes an ImageSource through Xamarin's implicit conversion,
                       // which treats an absolute URI as a web image and anything else as a file.
                       MyControl.MainImage.Source = newValue.ToString();
                   });

        // Property
        public string MainImageSource
        {
            get { return (string)GetValue(MainImageSourceProperty); }
            set { SetValue(MainImageSourceProperty, value); }
        }
        #endregion

        #region Binder - Public variables and properties
        /// <summary>
        /// Plain CLR properties, not bindable, so setting them raises no change notification.
        /// </summary>
        public string Binder { get; set; }
        public string Binder1 { get; set; }
        public string Binder2 { get; set; }
        public string Binder3 { get; set; }
        public string Binder4 { get; set; }
        public object ControlImage { get; set; }
        /// <summary>
        /// Sets BindingContext, then raises PropertyChanged for "Context" so bindings on Context
        /// refresh. Setting BindingContext directly does not raise this name.
        /// </summary>
        public object Context
        {
            get => BindingContext;
            set
            {
                BindingContext = value;
                OnPropertyChanged("Context");
            }
        }

        public object Value { get; set; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
        #endregion

        public TextImageLight()
        {
            // Builds the XAML tree and assigns MainLabel and MainImage, which the property
            // callbacks write into.
            InitializeComponent();
        }

        private void MainImage_PropertyChanged(
            object sender,
            PropertyChangedEventArgs e)
        {

        }
    }
}
