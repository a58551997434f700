/*
 * Hosts one content view over a drawn background shape inside a Grid, choosing the shape from a
 * Style deserialized from the binding context's current JSON value. Setting Content puts that view
 * into the grid's children above any shape. Assigning ContentConfiguration subscribes to its
 * property changes, and those changes, along with size changes for the two known view models, call
 * DrawShape. DrawShape replaces CurrentShape on the main thread, fills it with a solid or gradient
 * brush and places it beneath the content. RefreshContentPosition then sets the content's margin
 * and size so it sits inside the shape's body. The geometry builders read the current Width and
 * Height, so shapes are rebuilt rather than rescaled when the size changes.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using System.ComponentModel;
using Matrix.Shared.Services;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Enums;
using Newtonsoft.Json;
using System.Linq;
using System.Reflection;

namespace Matrix.View.Controls
{
    /// <summary>
    /// The attribute lets a child element written in XAML be assigned to Content directly.
    /// </summary>
    [ContentProperty("Content")]
    public class EditorShapeContainer : Grid
    {
        /// <summary>
        /// Set only by BubbleCloud, to 12.5% of Width, and read by RefreshContentPosition for the
        /// cloud margins; it is 0 until a cloud has been built and keeps its last value afterwards.
        /// </summary>
        private double cloudRadius { get; set; }
        /// <summary>
        /// Overwritten on each DrawShape when the binding context is one of the two view models;
        /// otherwise it keeps its previous value, null at start, and then every builder falls back
        /// to its defaults.
        /// </summary>
        public Matrix.Shared.Models.Style CurrentStyle { get; set; }
        private Shape _CurrentShape;
        /// <summary>
        /// Raises PropertyChanged only when a different instance is assigned; the private setter
        /// means only this class replaces the shape.
        /// </summary>
        public Shape CurrentShape { get => _CurrentShape; private set { if (_CurrentShape == value) return; _CurrentShape = value; OnPropertyChanged(); } }
        public Xamarin.Forms.View Content
        {
            get => (Xamarin.Forms.View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public static readonly BindableProperty ContentProperty =
        BindableProperty.Create(
            nameof(Content),
            typeof(Xamarin.Forms.View),
            typeof(EditorShapeContainer),
            null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
            {
                // Swaps the old view out of Children and adds the new one; a null new value only
                // removes the old view and leaves the shape alone.
                var container = (EditorShapeContainer)bindable;

                var oldLayout = value as Xamarin.Forms.View;

                if (oldLayout != null)
                {
                    container.Children.Remove(oldLayout);
                }

                var newLayout = newValue as Xamarin.Forms.View;

                if (newLayout != null)
                {
                    container.Children.Add(newLayout);
                    // RaiseChild moves the view to the end of the child order so it draws above a
                    // shape that is already present, and RefreshContentPosition fits it to that
                    // shape.
                    container.RaiseChild(newLayout);
                    container.RefreshContentPosition();
                }
            });

        public object ContentConfiguration
        {
            get
            {
                return GetValue(ContentConfigurationProperty);
            }
            set
            {
                SetValue(ContentConfigurationProperty, value);
            }
        }

        public static readonly BindableProperty ContentConfigurationProperty =
        BindableProperty.Create(
            nameof(ContentConfiguration),
            typeof(object),
            typeof(EditorShapeContainer),
            null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
            {
                var container = (EditorShapeContainer)bindable;
                // Any object may be assigned, but only one that implements INotifyPropertyChanged
                // is observed; every assignment, including null, triggers a redraw.
                container.OnContentConfigurationChanged(value, newValue);
            });

        public EditorShapeContainer()
        {

            // Transparent so that only the shape and the content paint; the SizeChanged handler
            // attached here is detached again in Dispose.
            BackgroundColor = Color.Transparent;
            SizeChanged += EditorShapeContainer_SizeChanged;
        }




        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }
        private void OnContentConfigurationChanged(object oldValue, object newValue)
        {
            // Unsubscribing from the old value first leaves exactly one handler on the current
            // configuration, so a replaced configuration no longer causes redraws.
            if (oldValue is INotifyPropertyChanged ov)
                ov.PropertyChanged -= ContentConfiguration_PropertyChanged;

            if (newValue is INotifyPropertyChanged nv)
                nv.PropertyChanged += ContentConfiguration_PropertyChanged;

            DrawShape();

        }

        /// <summary>
        /// Any property change, whatever its name, rebuilds the whole shape rather than patching
        /// the changed value.
        /// </summary>
        private void ContentConfiguration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            DrawShape();
        }

        private void EditorShapeContainer_SizeChanged(object sender, EventArgs e)
        {
            // Size changes redraw for the text and image view model and the contents view model,
            // because the arrow, cloud and circle geometry is built from the current Width and Height.
            if (BindingContext is TextImageViewModel || BindingContext is ContentsViewModel)
            {
                DrawShape();
            }
        }

        public void SetCurrentShapeFill()
        {
            // Does nothing when CurrentShape is null, because GetGradient returns early for a null
            // shape.
            GetGradient(CurrentStyle, CurrentShape);
        }
        public void DrawShape()
        {

            if (BindingContext is TextImageViewModel tivm)
            {
                // Without a JSON value there is no style to apply, so the existing shape stays in
                // place.
                if (tivm.Current?.Value == null)
                    return;
                // The style is deserialized afresh on every call, so CurrentStyle always reflects
                // the latest value of Current.
                CurrentStyle = JsonConvert.DeserializeObject<Matrix.Shared.Models.Style>(tivm.Current.Value);
            }
            else if (BindingContext is ContentsViewModel cvm)
            {
                if (cvm.Current?.Value == null)
                    return;
                CurrentStyle = JsonConvert.DeserializeObject<Matrix.Shared.Models.Style>(cvm.Current.Value);
            }

            // The shape swap changes Children, so it is queued to the main thread; the lambda
            // reads CurrentStyle when it runs, not when it is queued.
            Device.BeginInvokeOnMainThread(() =>
            {

                // Every branch removes the previous shape before building its replacement; a null
                // style or an unlisted shape falls through to default and yields a rectangle.
                switch (CurrentStyle?.SelectedShape)
                {
                    case Shared.Models.Style.Shape.Rectangle:
                        if (CurrentShape != null && Children.Contains(CurrentShape))
                            Children.Remove(CurrentShape);
                        CurrentShape = Rectangle();
                        break;
                    case Shared.Models.Style.Shape.Cloud:
                        if (CurrentShape != null && Children.Contains(CurrentShape))
                            Children.Remove(CurrentShape);
                        // BubbleCloud returns null while the control is unmeasured (Width or
                        // Height is -1); the old shape is still removed, so nothing is drawn until
                        // a later redraw.
                        CurrentShape = BubbleCloud();
                        break;
                    case Shared.Models.Style.Shape.Circle:
                        if (CurrentShape != null && Children.Contains(CurrentShape))
                            Children.Remove(CurrentShape);

                        CurrentShape = Circle();
                        break;
                    case Shared.Models.Style.Shape.ArrowLeft:
                        if (CurrentShape != null && Children.Contains(CurrentShape))
                            Children.Remove(CurrentShape);


                        CurrentShape = ArrowLeft();
                        break;
                    case Shared.Models.Style.Shape.ArrowRight:
                        if (CurrentShape != null && Children.Contains(CurrentShape))
                            Children.Remove(CurrentShape);


                        CurrentShape = ArrowRight();
                        break;
                    case Shared.Models.Style.Shape.ArrowUp:
                        if (CurrentShape != null && Children.Contains(CurrentShape))
                            Children.Remove(CurrentShape);
                        CurrentShape = ArrowUp();
                        break;
                    case Shared.Models.Style.Shape.ArrowDown:
                        if (CurrentShape != null && Children.Contains(CurrentShape))
                            Children.Remove(CurrentShape);
                        CurrentShape = ArrowDown();
                        break;


                    default:
                        if (CurrentShape != null && Children.Contains(CurrentShape))
                            Children.Remove(CurrentShape);
                        CurrentShape = Rectangle();
                        break;

                }

                // The null check covers the cloud case above; a null shape gets no fill, is not
                // added and triggers no repositioning.
                if (CurrentShape != null)
                {
                    SetCurrentShapeFill();


                    // Fill stretches the geometry to the shape's layout bounds, and round joins
                    // soften the corners of the arrow and cloud outlines.
                    CurrentShape.Aspect = Stretch.Fill;
                    CurrentShape.StrokeLineJoin = PenLineJoin.Round;

                    // The shape is appended and then lowered to the start of the child order, so
                    // the content remains drawn on top of it.
                    Children.Add(CurrentShape);
                    LowerChild(CurrentShape);

                    // The margins depend on the new shape's stroke thickness, corner radius or
                    // ellipse size, so they are recomputed after every rebuild.
                    RefreshContentPosition();

                }
            });

        }

        /// <summary>
        /// Insets Content by a per-shape margin so it lands inside the shape's body and clear of
        /// its border, arrow head or cloud tail. It does nothing until both Content and a shape
        /// exist. Every side also adds the stroke thickness.
        /// </summary>
        private void RefreshContentPosition()
        {

            if (Content != null && CurrentShape != null)
            {
                Thickness there = new Thickness(0);
                var type = CurrentStyle?.SelectedShape;

                switch (type)
                {
                    case Shared.Models.Style.Shape.Rectangle:

                        // Each side gets a quarter of the corner radius plus the stroke; with the
                        // default radius 15 and stroke 10 that is 15/4 + 10 = 13.75 on all four
                        // sides.
                        there = new Thickness(((Xamarin.Forms.Shapes.Rectangle)CurrentShape).RadiusX / 4 + CurrentShape.StrokeThickness);
                        break;

                    case Shared.Models.Style.Shape.Cloud:
                        // The bottom also clears the tail band in the lowest fifth of the height;
                        // at 200x100 with stroke 10, cloudRadius is 25, the sides get 25/4 + 10 =
                        // 16.25 and the bottom gets 100/5 + 16.25 = 36.25.
                        there = new Thickness(cloudRadius / 4 + CurrentShape.StrokeThickness, cloudRadius / 4 + CurrentShape.StrokeThickness, cloudRadius / 4 + CurrentShape.StrokeThickness, Height / 5 + cloudRadius / 4 + CurrentShape.StrokeThickness);
                        break;

                    case Shared.Models.Style.Shape.Circle:
                        // Using the shorter side keeps the inset within the circle whichever way
                        // the container is oriented; at 300x200 with stroke 10 each side gets
                        // 200/4 + 10 = 60.
                        double minSide = Math.Min(Height, Width);
                        there = new Thickness(minSide / 4 + CurrentShape.StrokeThickness);
                        break;

                    case Shared.Models.Style.Shape.ArrowLeft:
                        // The head side receives a quarter of the width and the other three sides
                        // keep only the stroke vertically outside the shaft; at 200x100 with
                        // stroke 10 the margin is 60, 35, 10, 35.
                        there = new Thickness(Width / 4 + CurrentShape.StrokeThickness, Height / 4 + CurrentShape.StrokeThickness, 0 + CurrentShape.StrokeThickness, Height / 4 + CurrentShape.StrokeThickness);
                        break;

                    case Shared.Models.Style.Shape.ArrowRight:
                        there = new Thickness(0 + CurrentShape.StrokeThickness, Height / 4 + CurrentShape.StrokeThickness, Width / 4 + CurrentShape.StrokeThickness, Height / 4 + CurrentShape.StrokeThickness);
                        break;

                    case Shared.Models.Style.Shape.ArrowUp:
                        there = new Thickness(Width / 4 + CurrentShape.StrokeThickness, Height / 4 + CurrentShape.StrokeThickness, Width / 4 + CurrentShape.StrokeThickness, 0 + CurrentShape.StrokeThickness);
                        break;

                    case Shared.Models.Style.Shape.ArrowDown:
                        there = new Thickness(Width / 4 + CurrentShape.StrokeThickness, 0 + CurrentShape.StrokeThickness, Width / 4 + CurrentShape.StrokeThickness, Height / 4 + CurrentShape.StrokeThickness);
                        break;
                    default:
                        // Matches the rectangle case because DrawShape's default branch also
                        // builds a rectangle.
                        there = new Thickness(((Xamarin.Forms.Shapes.Rectangle)CurrentShape).RadiusX / 4 + CurrentShape.StrokeThickness);
                        break;
                }

                // Only Circle produces an Ellipse, so this branch handles circles and the other
                // branch handles every path and rectangle shape.
                var asEllipse = CurrentShape as Ellipse;

                if (asEllipse != null)
                {
                    // The content is centred and made square, sized to the larger of the ellipse's
                    // two size requests. Circle sets only one of them, and the other stays at its
                    // -1 default, so the comparison picks the one that was set. At 300x200,
                    // WidthRequest is 200, so the content becomes 200x200.
                    Content.HorizontalOptions = LayoutOptions.Center;
                    Content.VerticalOptions = LayoutOptions.Center;
                    double ellipsetWHSide = 0;

                    if (asEllipse.WidthRequest >= asEllipse.HeightRequest)
                        ellipsetWHSide = asEllipse.WidthRequest;
                    else if (asEllipse.HeightRequest >= asEllipse.WidthRequest)
                        ellipsetWHSide = asEllipse.HeightRequest;

                    Content.WidthRequest = ellipsetWHSide;
                    Content.HeightRequest = ellipsetWHSide;
                }
                else
                {
                    // The content fills the container at its full current size, and the margin
                    // then provides the inset.
                    Content.HorizontalOptions = LayoutOptions.Fill;
                    Content.VerticalOptions = LayoutOptions.Fill;
                    Content.WidthRequest = Width;
                    Content.HeightRequest = Height;
                }

                Content.Margin = there;
            }

        }

        /// <summary>
        /// Detaches the configuration and size handlers this control attached, so neither can
        /// trigger a further redraw; the configuration object itself stays assigned.
        /// </summary>
        public void Dispose()
        {
            if (ContentConfiguration is INotifyPropertyChanged ov)
                ov.PropertyChanged -= ContentConfiguration_PropertyChanged;

            SizeChanged -= EditorShapeContainer_SizeChanged;
        }
        /// <summary>
        /// A null or empty string gives a transparent brush; any other string is passed to
        /// Color.FromHex to make a solid brush.
        /// </summary>
        public Brush BrushFromHex(string hex)
        {
            if (string.IsNullOrEmpty(hex))
                return Brush.Transparent;
            else
                return new SolidColorBrush(Xamarin.Forms.Color.FromHex(hex));

        }
        /// <summary>
        /// Returns a brush of the same hue with its luminosity set to the given factor; a blank
        /// colour gives black. When the factor lies within 0.09 of the colour's own luminosity, 0.1
        /// is added; for example a luminosity of 0.5 and a factor of 0.55 become 0.65.
        /// </summary>
        private Brush GetCustomLuminosityBrush(string hexColor, double colorLuminosityFactor, bool forceVisibleDifference = true)
        {

            if (string.IsNullOrWhiteSpace(hexColor))
                return BrushFromHex("#000000");//black font

            double newFontLuminosity = colorLuminosityFactor;

            var fontColor = Color.FromHex(hexColor);

            //Force a visible difference
            if (forceVisibleDifference && newFontLuminosity <= fontColor.Luminosity + 0.09 && newFontLuminosity >= fontColor.Luminosity - 0.09)
                newFontLuminosity += 0.1;

            string medLuminosityColor = fontColor.WithLuminosity(newFontLuminosity).ToHex();

            return BrushFromHex(medLuminosityColor);
        }
        /// <summary>
        /// Lists the Style properties whose values differ between the two instances, compared with
        /// Equals; if either style is null, the list is empty. A property whose read throws is
        /// skipped silently. Two nulls count as equal, while null against "#FFF" is listed.
        /// </summary>
        public List<PropertyInfo> StyleDifference(Matrix.Shared.Models.Style style1, Matrix.Shared.Models.Style style2)
        {
            List<PropertyInfo> list = new List<PropertyInfo>();

            if (style1 == null || style2 == null)
                return list;

            foreach (var item in typeof(Matrix.Shared.Models.Style).GetProperties())
            {
                var pone = style1.GetType().GetProperty(item.Name);
                try
                {
                    var before = pone.GetValue(style1);
                    var after = pone.GetValue(style2);

                    if (before == null && after != null ||
                       before != null && !before.Equals(after) ||
                       after != null && !after.Equals(before))
                        list.Add(item);
                }
                catch (Exception) { }
            }

            return list;
        }

        /// <summary>
        /// With no style or null values, the stroke is 10 and transparent and the corner radius is
        /// 15; both radii take BorderRadius so the corners are circular arcs.
        /// </summary>
        public Shape Rectangle()
        {
            Xamarin.Forms.Shapes.Rectangle r1 = new Xamarin.Forms.Shapes.Rectangle();
            Color before = Color.Transparent;
            r1.StrokeThickness = double.Parse(CurrentStyle?.BorderThickness == null ? "10" : CurrentStyle.BorderThickness.ToString());
            r1.Stroke = BrushFromHex(CurrentStyle?.BorderColor == null ? before.ToHex() : CurrentStyle?.BorderColor);
            r1.RadiusX = double.Parse(CurrentStyle?.BorderRadius == null ? "15" : CurrentStyle.BorderRadius.ToString());
            r1.RadiusY = double.Parse(CurrentStyle?.BorderRadius == null ? "15" : CurrentStyle.BorderRadius.ToString());
            return r1;
        }

        /// <summary>
        /// Builds a closed seven-point polygon whose shaft spans the middle half of the height on
        /// the left half of the width, with the head on the right half and its tip at (Width,
        /// Height/2). At 200x100 the shaft runs from (0,25) to (100,75) and the head from (100,0)
        /// to (200,50) to (100,100).
        /// </summary>
        public Shape ArrowRight()
        {
            var path = new Path();

            path.Data = new PathGeometry
            {

                Figures = new PathFigureCollection
                                {
                                    new PathFigure
                                    {

                                        // The points use the container's size at build time, which
                                        // is why size changes trigger a full rebuild.
                                        StartPoint = new Point(0, Height/4),

                                        IsClosed = true,
                                        Segments = new PathSegmentCollection
                                        {

                                             new LineSegment { Point = new Point(Width/2, Height/4)},
                                             new LineSegment { Point = new Point(Width/2, 0)},
                                             new LineSegment { Point = new Point(Width, Height/2)},
                                             new LineSegment { Point = new Point(Width/2, Height)},
                                             new LineSegment { Point = new Point(Width/2, Height/4*3)},
                                             new LineSegment { Point = new Point(0, Height/4*3)},
                                             new LineSegment { Point = new Point(0, Height/4)},
                                        }
                                    }
                                   }

            };

            Color before = Color.Transparent;
            path.StrokeThickness = double.Parse(CurrentStyle?.BorderThickness == null ? "10" : CurrentStyle.BorderThickness.ToString());
            path.Stroke = BrushFromHex(CurrentStyle?.BorderColor == null ? before.ToHex() : CurrentStyle?.BorderColor);



            return path;
        }

        /// <summary>
        /// The mirror image of ArrowRight: the tip is at (0, Height/2), the head fills the left
        /// half, and the shaft fills the right half between a quarter and three quarters of the
        /// height.
        /// </summary>
        public Shape ArrowLeft()
        {
            var path = new Path();

            path.Data = new PathGeometry
            {

                Figures = new PathFigureCollection
                                {
                                    new PathFigure
                                    {

                                        StartPoint = new Point(0, Height/2),
                                        IsClosed = true,
                                        Segments = new PathSegmentCollection
                                        {
                                             new LineSegment { Point = new Point(Width/2, 0)},
                                             new LineSegment { Point = new Point(Width/2, Height/4)},
                                             new LineSegment { Point = new Point(Width, Height/4)},
                                             new LineSegment { Point = new Point(Width, Height/4*3)},
                                             new LineSegment { Point = new Point(Width/2, Height/4*3)},
                                             new LineSegment { Point = new Point(Width/2, Height)},
                                             new LineSegment { Point = new Point(0, Height/2)},
                                        }
                                    }
                                   }

            };


            Color before = Color.Transparent;
            path.StrokeThickness = double.Parse(CurrentStyle?.BorderThickness == null ? "10" : CurrentStyle.BorderThickness.ToString());
            path.Stroke = BrushFromHex(CurrentStyle?.BorderColor == null ? before.ToHex() : CurrentStyle?.BorderColor);



            return path;
        }
        /// <summary>
        /// The tip is at the top centre, the head spans the full width across the top half, and the
        /// shaft covers the middle half of the width over the bottom half.
        /// </summary>
        public Shape ArrowUp()
        {
            var path = new Path();

            path.Data = new PathGeometry
            {

                Figures = new PathFigureCollection
                                {
                                    new PathFigure
                                    {

                                        StartPoint = new Point(Width/2, 0),
                                        IsClosed = true,
                                        Segments = new PathSegmentCollection
                                        {
                                             new LineSegment { Point = new Point(Width, Height/2)},
                                             new LineSegment { Point = new Point(Width/4*3, Height/2)},
                                             new LineSegment { Point = new Point(Width/4*3, Height)},
                                             new LineSegment { Point = new Point(Width/4, Height)},
                                             new LineSegment { Point = new Point(Width/4, Height/2)},
                                             new LineSegment { Point = new Point(0, Height/2)},
                                             new LineSegment { Point = new Point(Width/2, 0)},

                                        }
                                    }
                                   }

            };

            Color before = Color.Transparent;
            path.StrokeThickness = double.Parse(CurrentStyle?.BorderThickness == null ? "10" : CurrentStyle.BorderThickness.ToString());
            path.Stroke = BrushFromHex(CurrentStyle?.BorderColor == null ? before.ToHex() : CurrentStyle?.BorderColor);

            return path;
        }

        /// <summary>
        /// The shaft covers the middle half of the width over the top half, and the head spans the
        /// full width across the bottom half down to a tip at the bottom centre.
        /// </summary>
        public Shape ArrowDown()
        {
            var path = new Path();

            path.Data = new PathGeometry
            {

                Figures = new PathFigureCollection
                                {
                                    new PathFigure
                                    {

                                        StartPoint = new Point(Width/4, 0),

                                        IsClosed = true,
                                        Segments = new PathSegmentCollection
                                        {
                                             new LineSegment { Point = new Point(Width/4*3, 0)},
                                             new LineSegment { Point = new Point(Width/4*3, Height/2)},
                                             new LineSegment { Point = new Point(Width, Height/2)},
                                             new LineSegment { Point = new Point(Width/2, Height)},
                                             new LineSegment { Point = new Point(0, Height/2)},
                                             new LineSegment { Point = new Point(Width/4, Height/2)},
                                             new LineSegment { Point = new Point(Width/4, 0)},


                                        }
                                    }
                                   }

            };

            Color before = Color.Transparent;
            path.StrokeThickness = double.Parse(CurrentStyle?.BorderThickness == null ? "10" : CurrentStyle.BorderThickness.ToString());
            path.Stroke = BrushFromHex(CurrentStyle?.BorderColor == null ? before.ToHex() : CurrentStyle?.BorderColor);


            return path;
        }

        /// <summary>
        /// Makes the ellipse round by limiting its longer dimension to the shorter one. A taller
        /// container gets HeightRequest equal to Width and is centred vertically; otherwise
        /// WidthRequest equals Height and it is centred horizontally, so a 300x200 container yields
        /// a 200-wide circle.
        /// </summary>
        public Shape Circle()
        {

            var circle1 = new Ellipse();
            Color before = Color.Transparent;
            circle1.StrokeThickness = double.Parse(CurrentStyle?.BorderThickness == null ? "10" : CurrentStyle.BorderThickness.ToString());
            circle1.Stroke = BrushFromHex(CurrentStyle?.BorderColor == null ? before.ToHex() : CurrentStyle?.BorderColor);

            if (Height > Width)
            {
                circle1.HeightRequest = Width;
                circle1.VerticalOptions = LayoutOptions.Center;
                circle1.HorizontalOptions = LayoutOptions.FillAndExpand;
            }
            else
            {
                circle1.HorizontalOptions = LayoutOptions.Center;
                circle1.VerticalOptions = LayoutOptions.FillAndExpand;
                circle1.WidthRequest = Height;

            }


            return circle1;
        }

        /// <summary>
        /// Builds a speech-bubble outline: a rounded rectangle over the top four fifths of the
        /// height, with a tail dropping to the bottom edge near the left.
        /// </summary>
        public Shape BubbleCloud()
        {
            // -1 is the size reported before layout, when no usable geometry can be computed.
            if (Height == -1 || Width == -1)
                return null;


            var path = new Path();
            Color before = Color.Transparent;
            path.StrokeThickness = double.Parse(CurrentStyle?.BorderThickness == null ? "10" : CurrentStyle.BorderThickness.ToString());
            path.Stroke = BrushFromHex(CurrentStyle?.BorderColor == null ? before.ToHex() : CurrentStyle?.BorderColor);

            // The corner radius scales with the width only; a 200-wide container gives 200 × 12.5
            // / 100 = 25.
            cloudRadius = (Width * 12.5) / 100;

            path.Data = new PathGeometry
            {

                Figures = new PathFigureCollection
                                {
                                    new PathFigure
                                    {

                                        // The path starts just after the top-left corner and runs
                                        // clockwise through the top edge, the top-right arc, the
                                        // right edge and the bottom-right arc at four fifths of
                                        // the height. It then passes along the bottom edge to the
                                        // tail, down to (Width/6, Height), back up 5% of the width
                                        // further right, and on to the left arcs. At 200x100 the
                                        // body ends at y 80, the tail tip is at (33.3, 100) and it
                                        // returns at x 43.3. The final arc ends on the start
                                        // point, so the outline closes without IsClosed.
                                        StartPoint = new Point(cloudRadius, 0),

                                        Segments = new PathSegmentCollection
                                        {
                                             new LineSegment { Point = new Point(Width-cloudRadius, 0)},

                                             new ArcSegment
                                            {
                                                Point = new Point(Width, cloudRadius),
                                                RotationAngle = 90,
                                                Size = new Size(cloudRadius, cloudRadius),
                                                SweepDirection = SweepDirection.Clockwise
                                            },
                                             new LineSegment { Point = new Point(Width, Height - Height/5 - cloudRadius)},

                                             new ArcSegment
                                            {

                                                Point = new Point(Width -cloudRadius, Height - Height/5),
                                                RotationAngle = 90,
                                                Size = new Size(cloudRadius, cloudRadius),
                                                SweepDirection = SweepDirection.Clockwise
                                            },

                                             new LineSegment { Point = new Point(Width/2, Height - Height/5)},
                                             new LineSegment { Point = new Point(Width/6, Height)},
                                             new LineSegment { Point = new Point(Width/6 + Width*5/100, Height - Height/5)},
                                             new LineSegment { Point = new Point(0+cloudRadius, Height - Height/5)},

                                             new ArcSegment
                                            {
                                                Point = new Point(0, Height - Height/5 - cloudRadius),
                                                RotationAngle = 90,
                                                Size = new Size(cloudRadius, cloudRadius),
                                                SweepDirection = SweepDirection.Clockwise
                                            },

                                             new LineSegment { Point = new Point(0, cloudRadius)},


                                             new ArcSegment
                                            {

                                                Point = new Point(cloudRadius, 0),
                                                RotationAngle = 90,
                                                Size = new Size(cloudRadius, cloudRadius),
                                                SweepDirection = SweepDirection.Clockwise
                                            },
                                        }
                                    }
                                   }

            };

            return path;
        }

        /// <summary>
        /// A radial gradient gives a radial brush, and any other gradient except None gives a
        /// linear one; None or a null gradient gives a solid BackgroundColor, or white when that is
        /// null.
        /// </summary>
        public void GetGradient(Matrix.Shared.Models.Style style, Shape shape)
        {
            if (shape == null)
                return;

            if (style != null && style?.Gradient != null && style?.Gradient != Matrix.Shared.Enums.GradientType.None)
            {
                if (style.Gradient == Matrix.Shared.Enums.GradientType.Radial)
                    shape.Fill = GetRadialGradient(style);
                else
                    shape.Fill = GetLinearGradient(style);


            }
            else
                shape.Fill = BrushFromHex(style?.BackgroundColor == null ? "#FFFFFF" : style?.BackgroundColor);

        }

        /// <summary>
        /// Uses two stops, BackgroundColor at 0.1 and SecondaryGradientColor at 1.0, each white
        /// when null, so the first tenth of the span is solid background colour.
        /// </summary>
        public LinearGradientBrush GetLinearGradient(Matrix.Shared.Models.Style style)
        {
            if (style == null)
                return null;

            var gradientBrush = new LinearGradientBrush();

            float minimumStep = 0.1f;
            float maximumStep = 1f;

            var gradientStop1 = new GradientStop
            {
                Color = Xamarin.Forms.Color.FromHex(style?.BackgroundColor != null ? style?.BackgroundColor : "#FFFFFF"),
                Offset = minimumStep
            };
            var gradientStop2 = new GradientStop
            {
                Color = Xamarin.Forms.Color.FromHex(style?.SecondaryGradientColor != null ? style?.SecondaryGradientColor : "#FFFFFF"),
                Offset = maximumStep
            };

            gradientBrush.GradientStops.Add(gradientStop1);
            gradientBrush.GradientStops.Add(gradientStop2);

            // Start and end points lie in the brush's 0–1 relative space, so each direction holds
            // at any shape size; an unlisted gradient type runs left to right.
            switch (style.Gradient)
            {
                case GradientType.LeftToRight:
                    gradientBrush.StartPoint = new Point(0, 0);
                    gradientBrush.EndPoint = new Point(1, 0);
                    break;

                case GradientType.RightToLeft:
                    gradientBrush.StartPoint = new Point(1, 0);
                    gradientBrush.EndPoint = new Point(0, 0);
                    break;

                case GradientType.UpToDown:
                    gradientBrush.StartPoint = new Point(0, 0);
                    gradientBrush.EndPoint = new Point(0, 1);
                    break;

                case GradientType.DownToUp:
                    gradientBrush.StartPoint = new Point(0, 1);
                    gradientBrush.EndPoint = new Point(0, 0);
                    break;

                default:
                    gradientBrush.StartPoint = new Point(0, 0);
                    gradientBrush.EndPoint = new Point(1, 0);
                    break;
            }

            return gradientBrush;
        }

        /// <summary>
        /// Uses the same two stops as the linear brush, running from the centre outward with the
        /// brush's default centre and radius.
        /// </summary>
        public RadialGradientBrush GetRadialGradient(Matrix.Shared.Models.Style style)
        {
            if (style == null)
                return null;

            var gradientBrush = new RadialGradientBrush();

            float minimumStep = 0.1f;
            float maximumStep = 1f;

            var gradientStop1 = new GradientStop
            {
                Color = Xamarin.Forms.Color.FromHex(style?.BackgroundColor != null ? style?.BackgroundColor : "#FFFFFF"),
                Offset = minimumStep
            };
            var gradientStop2 = new GradientStop
            {
                Color = Xamarin.Forms.Color.FromHex(style?.SecondaryGradientColor != null ? style?.SecondaryGradientColor : "#FFFFFF"),
                Offset = maximumStep
            };

            gradientBrush.GradientStops.Add(gradientStop1);
            gradientBrush.GradientStops.Add(gradientStop2);


            return gradientBrush;
        }
    }
}
