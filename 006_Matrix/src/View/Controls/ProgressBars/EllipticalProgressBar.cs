/*
 * Draws a progress indicator as a Path whose geometry is an elliptical arc. ProgressPercentage is
 * turned into Angle, in degrees from the top. Changes to Angle or Radius call the virtual DrawPath
 * with null, and subclasses override it to build figures from StartPoint and the Arc property
 * before handing them to the base version, which assigns them to Data. When IsSymmetrical is on,
 * size changes recompute Radius from the shorter side, which redraws in turn.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace Matrix.View.Controls.ProgressBars
{
    public class EllipticalProgressBar : Path
    {
        #region Dependency Propetires

        /// <summary>
        /// Read only by the size and stroke handler; while it is false, Width, Height and
        /// StrokeThickness changes leave Radius and the translation alone.
        /// </summary>
        public static readonly BindableProperty IsSymmetricalProperty = BindableProperty.Create(propertyName: nameof(IsSymmetrical),
                                                                                               returnType: typeof(bool),
                                                                                               declaringType: typeof(EllipticalProgressBar),
                                                                                               defaultValue: true,
                                                                                               defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Values above 100 are written back as 100, which reenters this callback and sets Angle
        /// from the clamped value. For example, 150 becomes 100 and Angle 360, while 25 gives 25 *
        /// 360 / 100 = 90.
        /// </summary>
        public static readonly BindableProperty ProgressPercentageProperty = BindableProperty.Create(propertyName: nameof(ProgressPercentage),
                                                                                                     returnType: typeof(double),
                                                                                                     declaringType: typeof(EllipticalProgressBar),
                                                                                                     propertyChanged: (bindable, value, newValue) =>
                                                                                                     {
                                                                                                         var bar = (EllipticalProgressBar)bindable;

                                                                                                         if ((double)newValue > 100)
                                                                                                         {
                                                                                                             bar.ProgressPercentage = 100;
                                                                                                             return;
                                                                                                         }
                                                                                                         bar.Angle = ((double)newValue * 360) / 100;
                                                                                                     },
                                                                                                     defaultValue: 0.0,
                                                                                                     defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Each change rebuilds the geometry through DrawPath(null).
        /// </summary>
        public static readonly BindableProperty AngleProperty = BindableProperty.Create(propertyName: nameof(Angle),
                                                                                        returnType: typeof(double),
                                                                                        declaringType: typeof(EllipticalProgressBar),
                                                                                        propertyChanged: (bindable, value, newValue) =>
                                                                                        {
                                                                                            var bar = (EllipticalProgressBar)bindable;
                                                                                            bar.DrawPath(null);
                                                                                         },
                                                                                        defaultValue: 0.0,
                                                                                        defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Plain backing fields rather than bindable properties; their setters raise
        /// PropertyChanged themselves.
        /// </summary>
        bool _isLargeArc;

        Point _endPoint;


        /// <summary>
        /// Width serves both as the x radius and as the distance from the center to the arc end
        /// point; Height serves only as the y radius and the y offset. Each change redraws.
        /// </summary>
        public static readonly BindableProperty RadiusProperty = BindableProperty.Create(propertyName: nameof(Radius),
                                                                                         returnType: typeof(Size),
                                                                                         declaringType: typeof(EllipticalProgressBar),
                                                                                         propertyChanged: (bindable, value, newValue) =>
                                                                                         {
                                                                                             var bar = (EllipticalProgressBar)bindable;
                                                                                             bar.DrawPath(null);
                                                                                         },
                                                                                         defaultValue: new Size(0, 0),
                                                                                         defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// RotationAngle and SweepDirection are copied into each new ArcSegment but don't redraw on
        /// their own. They apply at the next Angle or Radius change.
        /// </summary>
        public static readonly BindableProperty RotationAngleProperty = BindableProperty.Create(propertyName: nameof(RotationAngle),
                                                                                                returnType: typeof(double),
                                                                                                declaringType: typeof(EllipticalProgressBar),
                                                                                                defaultValue: 0.0,
                                                                                                defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty SweepDirectionProperty = BindableProperty.Create(propertyName: nameof(SweepDirection),
                                                                                             returnType: typeof(SweepDirection),
                                                                                             declaringType: typeof(EllipticalProgressBar),
                                                                                             defaultValue: SweepDirection.Clockwise,
                                                                                             defaultBindingMode: BindingMode.OneWay);


        #endregion

        #region  Properties

        /// <summary>
        /// Builds a new segment on every read from the current StartPoint, Radius, SweepDirection,
        /// RotationAngle and IsLargeArc, so subclasses set StartPoint and IsLargeArc before reading
        /// it.
        /// </summary>
        internal ArcSegment Arc
        {
            get
            {
                return SetArc(endPoint: GetAutoArcEndPoint(StartPoint),
                              radius: new Size(Radius.Width, Radius.Height),
                              sweepDirection: SweepDirection,
                              rotationAngle: RotationAngle,
                              isLargeArc: IsLargeArc);
            }
        }

        /// <summary>
        /// Set by subclasses in DrawPath; GetAutoArcEndPoint compares the arc end against the value
        /// passed from here.
        /// </summary>
        public Point StartPoint
        {
            get; protected set;
        }

        public bool IsSymmetrical
        {
            get { return (bool)GetValue(IsSymmetricalProperty); }
            set { SetValue(IsSymmetricalProperty, value); }
        }


        public double ProgressPercentage
        {
            get { return (double)GetValue(ProgressPercentageProperty); }
            set { SetValue(ProgressPercentageProperty, value); }
        }

        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        public Point EndPoint
        {
            get { return _endPoint; }
            protected set
            {
                // Raises PropertyChanged only when the value actually changes; the same holds for
                // IsLargeArc below.
                if (value == _endPoint) { return; }
                _endPoint = value;
                OnPropertyChanged(nameof(EndPoint));
            }
        }

        public bool IsLargeArc
        {
            get { return _isLargeArc; }
            internal set
            {
                if (value == _isLargeArc) { return; }
                _isLargeArc = value;
                OnPropertyChanged(nameof(IsLargeArc));
            }
        }

        public Size Radius
        {
            get { return (Size)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        public double RotationAngle
        {
            get { return (double)GetValue(RotationAngleProperty); }
            set { SetValue(RotationAngleProperty, value); }
        }

        public SweepDirection SweepDirection
        {
            get { return (SweepDirection)GetValue(SweepDirectionProperty); }
            set { SetValue(SweepDirectionProperty, value); }
        }

        public EllipticalProgressBar()
        {
            // Subscribed before the first draw so that later size and stroke changes all reach the
            // handler.
            PropertyChanged += EllipticalProgressBar_PropertyChanged;

            // Without stretching, the geometry keeps its own coordinates, so Radius and StartPoint
            // map directly to positions inside the control.
            Aspect = Stretch.None;

            // DrawPath is virtual, so a subclass override runs here before that subclass's
            // constructor body, while the control has no laid-out size yet.
            DrawPath(null);
        }

        #endregion

        #region Mathematical Methods
        /// <summary>
        /// Keeps a circular arc fitted to the control when IsSymmetrical is true, by sizing Radius
        /// from the layout and offsetting the view by the stroke.
        /// </summary>
        private void EllipticalProgressBar_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var bar = sender as EllipticalProgressBar;

            if (bar != null && bar.IsSymmetrical)
            {
                // The radius is half the shorter side less half the stroke, equal on both axes.
                // For example, Width 100, Height 80 and StrokeThickness 10 give 80 / 2 - 10 / 2 =
                // 35. The > -1 checks skip the unset size of -1 that Xamarin.Forms reports before
                // layout, and setting Radius triggers a redraw.
                if (e.PropertyName == nameof(Width) || e.PropertyName == nameof(Height))
                {
                    if (bar.Height > bar.Width && bar.Width > -1)
                    {
                        bar.Radius = new Size(bar.Width / 2 - this.StrokeThickness / 2, bar.Width / 2 - this.StrokeThickness / 2);
                    }
                    else if (bar.Width > bar.Height && bar.Height > -1)
                    {
                        bar.Radius = new Size(bar.Height / 2 - this.StrokeThickness / 2, bar.Height / 2 - this.StrokeThickness / 2);
                    }
                    else if (bar.Width == bar.Height && bar.Width > -1 && bar.Height > -1)
                    {
                        bar.Radius = new Size(bar.Width / 2 - this.StrokeThickness / 2, bar.Height / 2 - this.StrokeThickness / 2);
                    }
                }

                if (e.PropertyName == nameof(StrokeThickness))
                {
                    // A quarter of the stroke on each axis: StrokeThickness 8 shifts the view 2
                    // right and 2 down.
                    TranslationX = StrokeThickness / 4;
                    TranslationY = StrokeThickness / 4;
                }
            }
        }

        /// <summary>
        /// Only wraps the given collection in a new PathGeometry and assigns it to Data; subclasses
        /// build the figures.
        /// </summary>
        public virtual void DrawPath(PathFigureCollection pathFigures)
        {
            Data = new PathGeometry
            {
                Figures = pathFigures,
            };
        }

        /// <summary>
        /// Finds the arc end for the current Angle on a circle of radius Radius.Width, then shifts
        /// it by Radius so the circle's center sits at (Radius.Width, Radius.Height). With Radius
        /// 50 x 50 and Angle 90, the point (50, 0) becomes (100, 50), the right middle.
        /// </summary>
        internal Point GetAutoArcEndPoint(Point startPoint)
        {
            var autoArcEndPoint = this.ComputeCartesianCoordinate(angle: Angle,
                                                                  radius: Radius.Width);

            autoArcEndPoint.X += Radius.Width;
            autoArcEndPoint.Y += Radius.Height;

            var startPointRounded = System.Math.Round(startPoint.X, 2);

            var autoArcEndPointRounded = System.Math.Round(autoArcEndPoint.X, 2);

            // An arc whose end equals its start draws nothing, so when the X values agree to two
            // decimals the end is moved 0.01 left. At Angle 360 with a top-center start, the end
            // would otherwise land exactly on the start. Only X is compared.
            if (startPointRounded == autoArcEndPointRounded)
                autoArcEndPoint.X -= 0.01;

            return autoArcEndPoint;
        }

        /// <summary>
        /// Packs the values into a new ArcSegment; the defaults describe a zero-size clockwise arc
        /// to the origin.
        /// </summary>
        internal ArcSegment SetArc(Point endPoint = new Point(), Size radius = new Size(), SweepDirection sweepDirection = SweepDirection.Clockwise, double rotationAngle = 0, bool isLargeArc = false)
        {
            return new ArcSegment
            {
                Point = endPoint,
                Size = radius,
                SweepDirection = sweepDirection,
                RotationAngle = rotationAngle,
                IsLargeArc = isLargeArc
            };
        }

        /// <summary>
        /// Angle is in degrees from the top: 90 is subtracted first, so 0 maps to (0, -radius), 90
        /// to (radius, 0) and 180 to (0, radius). Screen y grows downward, so rising angles move
        /// clockwise.
        /// </summary>
        internal Point ComputeCartesianCoordinate(double angle, double radius)
        {
            // convert to radians
            var angleInRadians = (System.Math.PI / 180.0) * (angle - 90);

            var x = radius * System.Math.Cos(angleInRadians);
            var y = radius * System.Math.Sin(angleInRadians);

            return new Point(x, y);
        }

        #endregion
    }
}
