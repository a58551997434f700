/*
 * Lays out its single content view centred in a box scaled by ProportionWidth and
 * ProportionHeight. With EntityPreview set, the box is shrunk further to the main page's aspect
 * ratio. Setting ContentTemplate replaces Content, and changing the preview flag or a proportion
 * invalidates the layout so that LayoutChildren recomputes the box.
 */
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    /// <summary>
    /// Hosts one view (ContentTemplate) and sizes it to a share of its own size (ProportionWidth,
    /// ProportionHeight). With EntityPreview the content keeps the proportions of the app window,
    /// so a grid or structure preview looks like the page it stands for.
    /// </summary>
    public class AutoresizeLayout : ContentView
    {
        /// <summary>
        /// Content is set straight from the new value, so a null template clears the content and
        /// LayoutChildren then does nothing.
        /// </summary>
        public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(nameof(ContentTemplate), typeof(Xamarin.Forms.View), typeof(AutoresizeLayout), null,
            propertyChanged: (bindable, oldValue, newValue) => ((AutoresizeLayout)bindable).Content = (Xamarin.Forms.View)newValue);
        public static readonly BindableProperty EntityPreviewProperty = BindableProperty.Create(nameof(EntityPreview), typeof(bool), typeof(AutoresizeLayout), false,
            propertyChanged: (bindable, oldValue, newValue) => ((AutoresizeLayout)bindable).InvalidateLayout());
        public static readonly BindableProperty ProportionWidthProperty = BindableProperty.Create(nameof(ProportionWidth), typeof(double), typeof(AutoresizeLayout), 1d,
            propertyChanged: (bindable, oldValue, newValue) => ((AutoresizeLayout)bindable).InvalidateLayout());
        public static readonly BindableProperty ProportionHeightProperty = BindableProperty.Create(nameof(ProportionHeight), typeof(double), typeof(AutoresizeLayout), 1d,
            propertyChanged: (bindable, oldValue, newValue) => ((AutoresizeLayout)bindable).InvalidateLayout());
        /// <summary>
        /// Has no change callback and is not read by the layout here.
        /// </summary>
        public static readonly BindableProperty ShadowBorderRadiusProperty = BindableProperty.Create(nameof(ShadowBorderRadius), typeof(float), typeof(AutoresizeLayout), 0f);

        public Xamarin.Forms.View ContentTemplate
        {
            get => (Xamarin.Forms.View)GetValue(ContentTemplateProperty);
            set => SetValue(ContentTemplateProperty, value);
        }

        public bool EntityPreview
        {
            get => (bool)GetValue(EntityPreviewProperty);
            set => SetValue(EntityPreviewProperty, value);
        }

        public double ProportionWidth
        {
            get => (double)GetValue(ProportionWidthProperty);
            set => SetValue(ProportionWidthProperty, value);
        }

        public double ProportionHeight
        {
            get => (double)GetValue(ProportionHeightProperty);
            set => SetValue(ProportionHeightProperty, value);
        }

        public float ShadowBorderRadius
        {
            get => (float)GetValue(ShadowBorderRadiusProperty);
            set => SetValue(ShadowBorderRadiusProperty, value);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            if (Content == null)
                return;

            // The proportions are applied first; with their defaults of 1 the content gets the
            // whole space.
            double contentWidth = width * ProportionWidth;
            double contentHeight = height * ProportionHeight;
            var page = Application.Current?.MainPage;
            // Width and height must be above zero because the page has no size before its first
            // layout, and the ratio would then divide by zero.
            if (EntityPreview && page != null && page.Width > 0 && page.Height > 0)
            {
                // Fit the window's aspect ratio inside the space given.
                double ratio = page.Width / page.Height;
                // Example: a 1000x500 window gives ratio 2; in a 300x300 box, 300/2 = 150 fits, so
                // the content is 300x150; in a 300x100 box, 150 > 100, so the width becomes 100*2
                // = 200.
                if (contentWidth / ratio <= contentHeight)
                    contentHeight = contentWidth / ratio;
                else
                    contentWidth = contentHeight * ratio;
            }

            // Leftover space is split evenly on both sides, so the content is centred in the
            // region given.
            LayoutChildIntoBoundingRegion(Content, new Rectangle(x + (width - contentWidth) / 2, y + (height - contentHeight) / 2, contentWidth, contentHeight));
        }
    }
}
