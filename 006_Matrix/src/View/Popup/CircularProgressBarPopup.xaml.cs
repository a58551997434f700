/*
 * A popup page shows a title, a description and a circular progress bar, each driven by a bindable
 * property whose change callback writes straight into the matching XAML element. Progress is given
 * as a fraction from 0 to 1, and its change callback clamps it and converts it to the percentage
 * the bar expects.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CircularProgressBarPopup : PopupPage
    {
        public float ProgressValue
        {
            get => (float)GetValue(ProgressValueProperty);
            set => SetValue(ProgressValueProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Description
        {
            get => (string)GetValue(DescriptionProperty);
            set => SetValue(DescriptionProperty, value);
        }

        /// <summary>
        /// Two-way binding lets a bound source receive the clamped value that SetProgressPercentage
        /// writes back.
        /// </summary>
        public static readonly BindableProperty ProgressValueProperty = BindableProperty.Create(
            propertyName: "ProgressValue",
            returnType: typeof(float),
            declaringType: typeof(CircularProgressBarPopup),
            defaultValue: 0.0f,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var popup = (CircularProgressBarPopup)bindable;
                popup.SetProgressPercentage((float)newValue);
            });

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(
            propertyName: "Title",
            returnType: typeof(string),
            declaringType: typeof(CircularProgressBarPopup),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var popup = (CircularProgressBarPopup)bindable;
                popup.TitleLabel.Text = (string)newValue;
            });

        public static readonly BindableProperty DescriptionProperty = BindableProperty.Create(
            propertyName: "Description",
            returnType: typeof(string),
            declaringType: typeof(CircularProgressBarPopup),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var popup = (CircularProgressBarPopup)bindable;
                popup.DescriptionLabel.Text = (string)newValue;
            });

        public CircularProgressBarPopup()
        {
            InitializeComponent();
        }

        public CircularProgressBarPopup(
            string title = "",
            string description = "",
            float progressValue = 0
            )
        {
            // InitializeComponent must run before the setters, because their change callbacks
            // write to TitleLabel, DescriptionLabel and CircularProgressBar, which the XAML
            // creates.
            this.InitializeComponent();
            this.Title = title;
            this.Description = description;
            this.ProgressValue = progressValue;
        }

        /// <summary>
        /// An out-of-range value is never shown directly. It is replaced by the nearest bound,
        /// which re-enters this method through the change callback, so only the inner branch
        /// updates the bar. For example, 1.5 becomes 1.0 and shows 100 percent, and -0.2 becomes
        /// 0.0 and shows 0.
        /// </summary>
        private void SetProgressPercentage(float progressValue)
        {
            if (progressValue < 0.0f)
            {
                this.ProgressValue = 0.0f;
            }
            else if (progressValue > 1.0f)
            {
                this.ProgressValue = 1.0f;
            }
            else
            {
                // The bar works on a 0 to 100 scale, so 0.37 becomes 37.
                var percentage = progressValue * 100;
                this.CircularProgressBar.ProgressPercentage = percentage;
            }
        }
    }
}
