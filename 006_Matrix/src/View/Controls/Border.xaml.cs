/*
 * Draws a stroke with its own radius at each corner around one child view, and clips that child to
 * the same shape. The constructor places a Path in an internal Grid. Assigning BorderContent adds
 * the child to that Grid beneath the Path and makes the Grid the displayed content. Whenever Width
 * or Height changes after layout, one freshly built PathGeometry becomes both the Path's data and
 * the child's clip. BorderWidth sets the stroke thickness and the child's margin. BorderColor and
 * BackgroundColor are pushed straight onto the Path and the child.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [ContentProperty("BorderContent")]
    public class Border : ContentView
    {
        /// <summary>
        /// Holds the Path and the child in the same cell so the stroke overlays the content; it
        /// becomes Content only once BorderContent is assigned.
        /// </summary>
        private Grid contentGrid { get; set; } = new Grid();
        private Path border { get; set; } = new Path();
        public Xamarin.Forms.View _borderContent;
        ///<summary>
        ///Gets or sets the content enclosed in the border zone.
        ///</summary>
        public Xamarin.Forms.View BorderContent
        {
            get { return _borderContent; }
            // Each assignment adds the value to the Grid and moves it beneath the stroke Path. It
            // also copies the current BackgroundColor onto it, plus a clip built from the current
            // size. Before the first layout Width and Height are -1, so this clip is replaced on
            // the next size change.
            set
            {
                _borderContent = value;
                if (contentGrid != null && BorderContent != null)
                {
                    IsClippedToBounds = true;
                    BorderContent.BackgroundColor = BackgroundColor;
                    BorderContent.Clip = DrawBorderGeometry();
                    contentGrid.Children.Add(BorderContent);
                    // LowerChild puts the content below the Path, so the stroke is drawn over the
                    // content's edges.
                    contentGrid.LowerChild(BorderContent);
                    Content = contentGrid;
                }
            }

        }
        /// <summary>
        /// The Thickness holds one radius per corner rather than per side, as DrawBorderGeometry
        /// reads it: Left is top-left, Top is top-right, Right is bottom-right and Bottom is
        /// bottom-left.
        /// </summary>
        public static readonly BindableProperty BorderRadiusProperty = BindableProperty.Create
        (
            propertyName: "BorderRadius",
            returnType: typeof(Thickness),
            declaringType: typeof(Border),
            defaultValue: new Thickness(0),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
            {

            }
        );

        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create
        (
            propertyName: "BorderWidth",
            returnType: typeof(double),
            declaringType: typeof(Border),
            defaultValue: 1.0,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
            {
                var border = (Border)bindable;
                // Both the Path stroke and, through AlignContent, the content margin follow the
                // new width.
                border.border.StrokeThickness = (double)newValue;
                border.AlignContent();
            }
        );

        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create
        (
            propertyName: "BorderColor",
            returnType: typeof(Color),
            declaringType: typeof(Border),
            defaultValue: Color.Transparent,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
            {
                var border = (Border)bindable;
                if (border.border != null)
                {
                    border.border.Stroke = border.BrushFromColor((Color)newValue);
                }
            }
        );

        /// <summary>
        /// Declared on Border, this property shadows the inherited BackgroundColor; its changes are
        /// copied onto BorderContent.
        /// </summary>
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create
        (
            propertyName: "BackgroundColor",
            returnType: typeof(Color),
            declaringType: typeof(Border),
            defaultValue: Color.Transparent,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
            {
                var border = (Border)bindable;
                if (border.BorderContent != null)
                {
                    border.BorderContent.BackgroundColor = (Color)newValue;
                }
            }
        );
        ///<summary>
        ///Gets or sets the corner radius of the border.
        ///</summary>
        public Thickness BorderRadius
        {
            get { return (Thickness)GetValue(BorderRadiusProperty); }
            set { SetValue(BorderRadiusProperty, value); }
        }
        ///<summary>
        ///Gets or sets the width of the border.
        ///</summary>
        public double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }
        ///<summary>
        ///Gets or sets the color of the border.
        ///</summary>
        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }
        ///<summary>
        ///Gets or sets the background color of the border.
        ///</summary>
        public Color BackgroundColor
        {
            get { return (Color)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        /// <summary>
        /// The Path is added and raised here so that content added later through BorderContent can
        /// be lowered beneath it.
        /// </summary>
        public Border()
        {
            PropertyChanged += Border_PropertyChanged;
            SetBorder();
            contentGrid.Children.Add(border);
            contentGrid.RaiseChild(border);
        }

        private void SetBorder()
        {
            border.Fill = Brush.Transparent;
            border.Stroke = BrushFromColor(BorderColor);
            border.StrokeThickness = BorderWidth;
            // Stretch.Fill scales the geometry to the Path's layout bounds.
            border.Aspect = Stretch.Fill;
            border.StrokeLineJoin = PenLineJoin.Miter;
        }
        /// <summary>
        /// Builds one closed figure clockwise, alternating a straight edge and a corner arc for all
        /// four sides. Example: Width 100, Height 50 and BorderRadius (10,5,0,0) start at (10,0),
        /// run to (95,0), arc to (100,5) and go down to (100,50). The two zero-radius arcs then add
        /// no curve, and the figure returns through (0,10) with an arc to (10,0).
        /// </summary>
        private PathGeometry DrawBorderGeometry()
        {
            var geometry = new PathGeometry();
            var path = new PathFigureCollection();
            var figure = new PathFigure();
            figure.StartPoint = new Point(BorderRadius.Left, 0);
            figure.IsClosed = true;
            var segments = new PathSegmentCollection();
            segments.Add(new LineSegment { Point = new Point(Width - BorderRadius.Top, 0) });
            segments.Add(new ArcSegment
            {
                Point = new Point(Width, BorderRadius.Top),
                RotationAngle = 90,
                Size = new Size(BorderRadius.Top, BorderRadius.Top),
                SweepDirection = SweepDirection.Clockwise
            });
            segments.Add(new LineSegment { Point = new Point(Width, Height - BorderRadius.Right) });
            segments.Add(new ArcSegment
            {
                Point = new Point(Width - BorderRadius.Right, Height),
                RotationAngle = 90,
                Size = new Size(BorderRadius.Right, BorderRadius.Right),
                SweepDirection = SweepDirection.Clockwise
            });
            segments.Add(new LineSegment { Point = new Point(BorderRadius.Bottom, Height) });
            segments.Add(new ArcSegment
            {
                Point = new Point(0, Height - BorderRadius.Bottom),
                RotationAngle = 90,
                Size = new Size(BorderRadius.Bottom, BorderRadius.Bottom),
                SweepDirection = SweepDirection.Clockwise
            });
            segments.Add(new LineSegment { Point = new Point(0, BorderRadius.Left) });
            segments.Add(new ArcSegment
            {
                Point = new Point(BorderRadius.Left, 0),
                RotationAngle = 90,
                Size = new Size(BorderRadius.Left, BorderRadius.Left),
                SweepDirection = SweepDirection.Clockwise
            });
            figure.Segments = segments;
            path.Add(figure);
            geometry.Figures = path;
            return geometry;
        }

        /// <summary>
        /// Insets the content by the stroke thickness so it sits inside the stroke; for example, a
        /// BorderWidth of 2 gives a uniform margin of 2.
        /// </summary>
        private void AlignContent()
        {
            if (BorderContent != null)
            {
                BorderContent.Margin = new Thickness(border.StrokeThickness);
            }
        }
        private Brush BrushFromColor(Color color)
        {

            return new SolidColorBrush(color);
        }
        /// <summary>
        /// Redraws the outline on each Width or Height change once both exceed -1, the value
        /// reported before the first layout.
        /// </summary>
        private void Border_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Height) || e.PropertyName == nameof(Width))
            {
                if (Height > -1 && Width > -1)
                {
                    // One geometry object serves as both the stroke data and the content clip,
                    // keeping the two outlines identical.
                    var geometry = DrawBorderGeometry();
                    border.Data = geometry;
                    if (BorderContent != null)
                    {
                        BorderContent.Clip = geometry;
                    }
                }
            }
        }

    }
}
