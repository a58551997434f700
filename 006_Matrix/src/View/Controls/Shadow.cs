/*
 * Draws a blurred black rounded rectangle as a shadow on a Skia canvas that fills the view. The
 * constructor makes an SKCanvasView the content and hooks its paint event. Each repaint reads
 * BorderRadius and ShadowBlur, resets ShadowPadding to twice the blur, insets the rectangle by
 * that padding and paints only its drop shadow.
 */
using SkiaSharp.Views.Forms;
using SkiaSharp;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    internal class Shadow : ContentView
    {
        public static readonly BindableProperty BorderRadiusProperty =
        BindableProperty.Create
        (
            nameof(BorderRadius),
            typeof(float),
            typeof(Shadow),
            5f,
            propertyChanged: (bindable, oldValue, newValue) =>
            {

            }
        );
        public static readonly BindableProperty ShadowBlurProperty =
        BindableProperty.Create
        (
            nameof(ShadowBlur),
            typeof(float),
            typeof(Shadow),
            5f,
            propertyChanged: (bindable, oldValue, newValue) =>
            {

            }
        );
        /// <summary>
        /// Registered with zero, but the constructor and every paint overwrite it with twice
        /// ShadowBlur; the private setter leaves it read-only from outside.
        /// </summary>
        public static readonly BindableProperty ShadowPaddingProperty =
        BindableProperty.Create
        (
            nameof(ShadowPadding),
            typeof(float),
            typeof(Shadow),
            default(float),
            propertyChanged: (bindable, oldValue, newValue) =>
            {

            }
        );

        public float BorderRadius
        {
            get { return (float)GetValue(BorderRadiusProperty); }
            set { SetValue(BorderRadiusProperty, value); }
        }
        public float ShadowBlur
        {
            get { return (float)GetValue(ShadowBlurProperty); }
            set { SetValue(ShadowBlurProperty, value); }
        }
        public float ShadowPadding
        {
            get { return (float)GetValue(ShadowPaddingProperty); }
            private set { SetValue(ShadowPaddingProperty, value); }
        }

        public Shadow()
        {
            var canvasView = new SKCanvasView();
            canvasView.PaintSurface += OnPaintSurface;
            Content = canvasView;

            // With the default blur of 5 this gives a padding of 10 before the first paint.
            ShadowPadding = ShadowBlur * 2;
        }

        void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            var info = e.Info;

            canvas.Clear();

            // A zero offset and equal x and y sigma spread the blur evenly around the shape, and
            // DrawShadowOnly leaves the filled rectangle itself unpainted.
            var shadowFilter = SKImageFilter.CreateDropShadow(0, 0, ShadowBlur, ShadowBlur, SKColors.Black, SKDropShadowImageFilterShadowMode.DrawShadowOnly, null, null);

            var paint = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                IsAntialias = true,
                ImageFilter = shadowFilter
            };

            // Recomputed here because the property-changed callbacks do nothing, so a later
            // ShadowBlur value is picked up at the next paint. Example: an info size of 200 by 100
            // pixels with blur 5 gives padding 10 and a rectangle from (10,10) to (190,90).
            ShadowPadding = ShadowBlur * 2;
            canvas.DrawRoundRect(new SKRoundRect(new SKRect(
                ShadowPadding,
                ShadowPadding,
                info.Width - ShadowPadding,
                info.Height - ShadowPadding),
                BorderRadius,
                BorderRadius),
                paint);
        }

        void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {


        }
    }

}
