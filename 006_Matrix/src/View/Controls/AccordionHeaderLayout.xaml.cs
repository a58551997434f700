/*
 * Builds an accordion header row as a Grid whose image, title, description and custom areas are
 * named child elements declared in the paired XAML markup. Each bindable property has a
 * propertyChanged callback that copies the new value straight onto its matching child, so the
 * children follow the properties only through these callbacks and never read them back. The
 * constructor must call InitializeComponent first, because the named children exist only after it,
 * and then pushes every current value onto them once.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AccordionHeaderLayout : Grid
	{
		/// <summary>
		/// Default is an empty string; the callback casts the new value to string and assigns it to
		/// HeaderImage.Source, relying on Xamarin.Forms converting a string to an image source.
		/// </summary>
		public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create("ImageSource", typeof(string), typeof(AccordionHeaderLayout), string.Empty, propertyChanged: (bindable, value, newValue) => ((AccordionHeaderLayout)bindable).HeaderImage.Source = (string)newValue);

        public string ImageSource
        {
            get { return (string)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// Default true keeps the image shown until a caller sets this to false.
        /// </summary>
        public static readonly BindableProperty ImageVisibilityProperty =
            BindableProperty.Create("ImageVisibility", typeof(bool), typeof(AccordionHeaderLayout), true, propertyChanged: (bindable, value, newValue) => ((AccordionHeaderLayout)bindable).HeaderImage.IsVisible = (bool)newValue);

        public bool ImageVisibility
        {
            get { return (bool)GetValue(ImageVisibilityProperty); }
            set { SetValue(ImageVisibilityProperty, value); }
        }

        public static readonly BindableProperty ImageStyleProperty =
            BindableProperty.Create("ImageStyle", typeof(Style), typeof(AccordionHeaderLayout), null, propertyChanged: (bindable, value, newValue) => ((AccordionHeaderLayout)bindable).HeaderImage.Style = (Style)newValue);

        public Style ImageStyle
        {
            get { return (Style)GetValue(ImageStyleProperty); }
            set { SetValue(ImageStyleProperty, value); }
        }

        /// <summary>
        /// Default is 50 as a double; the callback assigns the value to ImageColumn.Width, which
        /// converts it to an absolute GridLength, so setting 80 makes the image column 80 units
        /// wide whatever the image's own size.
        /// </summary>
        public static readonly BindableProperty ImageAreaWidthProperty =
            BindableProperty.Create("ImageAreaWidth", typeof(double), typeof(AccordionHeaderLayout), Convert.ToDouble(50), propertyChanged: (bindable, value, newValue) => ((AccordionHeaderLayout)bindable).ImageColumn.Width = Convert.ToDouble(newValue));

        public double ImageAreaWidth
        {
            get { return (double)GetValue(ImageAreaWidthProperty); }
            set { SetValue(ImageAreaWidthProperty, value); }
        }

        /// <summary>
        /// A view set here goes into HeaderTitleTemplate next to the plain Title text; nothing in
        /// this class hides HeaderTitle when a template is supplied.
        /// </summary>
        public static readonly BindableProperty TitleTemplateProperty =
            BindableProperty.Create("TitleTemplate", typeof(Xamarin.Forms.View), typeof(AccordionHeaderLayout), null, propertyChanged: (bindable, value, newValue) => ((AccordionHeaderLayout)bindable).HeaderTitleTemplate.Content = (Xamarin.Forms.View)newValue);

        public Xamarin.Forms.View TitleTemplate
        {
            get { return (Xamarin.Forms.View)GetValue(TitleTemplateProperty); }
            set { SetValue(TitleTemplateProperty, value); }
        }

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create("Title", typeof(string), typeof(AccordionHeaderLayout), string.Empty, propertyChanged: (bindable, value, newValue) => ((AccordionHeaderLayout)bindable).HeaderTitle.Text = (string)newValue);

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly BindableProperty TitleStyleProperty =
            BindableProperty.Create("TitleStyle", typeof(Style), typeof(AccordionHeaderLayout), null, propertyChanged: (bindable, value, newValue) => ((AccordionHeaderLayout)bindable).HeaderTitle.Style = (Style)newValue);

        public Style TitleStyle
        {
            get { return (Style)GetValue(TitleStyleProperty); }
            set { SetValue(TitleStyleProperty, value); }
        }

        public static readonly BindableProperty DescriptionTemplateProperty =
            BindableProperty.Create("DescriptionTemplate", typeof(Xamarin.Forms.View), typeof(AccordionHeaderLayout), null, propertyChanged: (bindable, value, newValue) => ((AccordionHeaderLayout)bindable).HeaderDescriptionTemplate.Content = (Xamarin.Forms.View)newValue);

        public Xamarin.Forms.View DescriptionTemplate
        {
            get { return (Xamarin.Forms.View)GetValue(DescriptionTemplateProperty); }
            set { SetValue(DescriptionTemplateProperty, value); }
        }

        public static readonly BindableProperty DescriptionProperty =
            BindableProperty.Create("Description", typeof(string), typeof(AccordionHeaderLayout), string.Empty, propertyChanged: (bindable, value, newValue) => ((AccordionHeaderLayout)bindable).HeaderDescription.Text = (string)newValue);

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public static readonly BindableProperty DescriptionStyleProperty =
            BindableProperty.Create("DescriptionStyle", typeof(Style), typeof(AccordionHeaderLayout), null, propertyChanged: (bindable, value, newValue) => ((AccordionHeaderLayout)bindable).HeaderDescription.Style = (Style)newValue);

        public Style DescriptionStyle
        {
            get { return (Style)GetValue(DescriptionStyleProperty); }
            set { SetValue(DescriptionStyleProperty, value); }
        }

        /// <summary>
        /// Switches two children in opposite directions: true shows TitDesc and hides
        /// HeaderTitleNoDescription, and false does the reverse.
        /// </summary>
        public static readonly BindableProperty DescriptionVisibilityProperty =
            BindableProperty.Create("DescriptionVisibility", typeof(bool), typeof(AccordionHeaderLayout), true, propertyChanged: (bindable, value, newValue) =>
            {
                AccordionHeaderLayout accHeaderLayout = (AccordionHeaderLayout)bindable;
                accHeaderLayout.TitDesc.IsVisible = (bool)newValue;
                // Reads back the TitDesc value just assigned, so after each change exactly one of
                // the two title layouts is visible.
                accHeaderLayout.HeaderTitleNoDescription.IsVisible = !accHeaderLayout.TitDesc.IsVisible;
            });

        public bool DescriptionVisibility
        {
            get { return (bool)GetValue(DescriptionVisibilityProperty); }
            set { SetValue(DescriptionVisibilityProperty, value); }
        }

        /// <summary>
        /// Fills HeaderCustomTemplate separately from the image, title and description areas; a
        /// null value clears its content.
        /// </summary>
        public static readonly BindableProperty CustomTemplateProperty =
            BindableProperty.Create("CustomTemplate", typeof(Xamarin.Forms.View), typeof(AccordionHeaderLayout), null, propertyChanged: (bindable, value, newValue) => ((AccordionHeaderLayout)bindable).HeaderCustomTemplate.Content = (Xamarin.Forms.View)newValue);

        public Xamarin.Forms.View CustomTemplate
        {
            get { return (Xamarin.Forms.View)GetValue(CustomTemplateProperty); }
            set { SetValue(CustomTemplateProperty, value); }
        }

        public AccordionHeaderLayout()
		{
			InitializeComponent();

            // These reads return the defaults from the property declarations, such as 50 for
            // ImageAreaWidth and true for both visibility flags, because no caller can set a
            // property before the constructor finishes. Xamarin.Forms does not raise
            // propertyChanged for a default, so without these lines the children would keep only
            // their XAML values.
            this.HeaderImage.Source = ImageSource;
            this.HeaderImage.IsVisible = this.ImageVisibility;
            this.HeaderImage.Style = ImageStyle;
            this.ImageColumn.Width = this.ImageAreaWidth;

            this.HeaderTitleTemplate.Content = TitleTemplate;
            this.HeaderTitle.Text = this.Title;
            this.HeaderTitle.Style = TitleStyle;

            this.HeaderDescriptionTemplate.Content = DescriptionTemplate;
            this.HeaderDescription.Text = Description;
            this.HeaderDescription.Style = DescriptionStyle;

            // Only TitDesc is set here; HeaderTitleNoDescription keeps its XAML state until
            // DescriptionVisibility changes and its callback runs.
            this.TitDesc.IsVisible = this.DescriptionVisibility;

            this.HeaderCustomTemplate.Content = CustomTemplate;

            // The check uses the values present while the constructor runs. Later changes to
            // Description or DescriptionTemplate do not repeat it, so once this branch is taken
            // Desc stays hidden and Tit keeps its zero margin.
            if (Description == null && DescriptionTemplate == null)
            {
                this.Desc.IsVisible = false;
                // Thickness(0) sets all four sides to zero, so Tit is not offset once the
                // description is hidden.
                this.Tit.Margin = new Thickness(0);
            }
        }


    }
}
