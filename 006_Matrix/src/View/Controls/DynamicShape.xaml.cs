/*
 * Draws a chosen vector shape as the backmost child of a grid and keeps the grid's other children
 * inset so they sit inside that shape. Bindable properties feed it: changing the shape kind
 * rebuilds the shape, changing colors or gradient refills it, and changing stroke or corner radius
 * edits the live shape and re-aligns the children. DrawShape removes the old shape, builds a new
 * one from the current Width and Height, applies fill and stroke, sets child margins through
 * AlignChildren, then re-adds the shape behind everything else. A size-change handler redraws the
 * size-dependent geometries and recomputes the percentage-based radius and stroke once layout has
 * given real dimensions.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Rectangle = Xamarin.Forms.Shapes.Rectangle;
using Shape = Xamarin.Forms.Shapes.Shape;
using Path = Xamarin.Forms.Shapes.Path;

using Matrix.Shared.Enums;
using SharpShape = Matrix.Shared.Models.Style;

namespace Matrix.View.Controls {
	/// <summary>
	/// Extends Grid so that any children declared inside it share the cell with the drawn shape,
	/// which is kept at the back.
	/// </summary>
	public class DynamicShape : Grid {


		#region BINDABLES
		/// <summary>
		/// Selects which geometry DrawShape builds; each change fully replaces the drawn shape.
		/// </summary>
		public static readonly BindableProperty ShapeTypeProperty = BindableProperty.Create(
			propertyName: nameof(ShapeType),
			returnType: typeof(SharpShape.Shape),
			declaringType: typeof(DynamicShape),
			defaultValue: SharpShape.Shape.Rectangle,
			defaultBindingMode: BindingMode.TwoWay,
			validateValue: null,
			propertyChanged: (BindableObject bindable, object value, object newValue) => {
				var shape = (DynamicShape)bindable;
				shape.DrawShape();
			});
		public SharpShape.Shape ShapeType {
			get => (SharpShape.Shape)GetValue(ShapeTypeProperty); set => SetValue(ShapeTypeProperty, value);
		}

		/// <summary>
		/// Holds the shape currently in the grid; it is set only by DrawShape through the private
		/// setter.
		/// </summary>
		public static readonly BindableProperty CurrentShapeProperty = BindableProperty.Create(
			propertyName: nameof(CurrentShape),
			returnType: typeof(Shape),
			declaringType: typeof(DynamicShape),
			defaultValue: null,
			defaultBindingMode: BindingMode.TwoWay,
			validateValue: null,
			propertyChanged: (BindableObject bindable, object value, object newValue) => {
				var shape = (DynamicShape)bindable;
				// The callback's second argument is the old value, so this records the Id of the
				// shape being replaced, or null when there was none.
				shape.PreviousShapeId = ((Shape)value)?.Id.ToString();
			});
		public Shape CurrentShape {
			get => (Shape)GetValue(CurrentShapeProperty);
			private set => SetValue(CurrentShapeProperty, value);
		}



		/// <summary>
		/// Primary color: a solid fill when GradientType is None, otherwise the first gradient
		/// stop.
		/// </summary>
		public static readonly BindableProperty FillProperty = BindableProperty.Create(
			propertyName: nameof(Fill),
			returnType: typeof(Color),
			declaringType: typeof(DynamicShape),
			defaultValue: Color.Transparent,
			defaultBindingMode: BindingMode.TwoWay,
			validateValue: null,
			propertyChanged: (BindableObject bindable, object value, object newValue) => {
				var shape = (DynamicShape)bindable;
				shape.ManageCurrentShapeFill();
			});
		public Color Fill {
			get => (Color)GetValue(FillProperty);
			set => SetValue(FillProperty, value);
		}



		/// <summary>
		/// Used only as the end stop of a gradient; it has no effect when GradientType is None.
		/// </summary>
		public static readonly BindableProperty SecondaryGradientFillProperty = BindableProperty.Create(
			propertyName: nameof(SecondaryGradientFill),
			returnType: typeof(Color),
			declaringType: typeof(DynamicShape),
			defaultValue: Color.Transparent,
			defaultBindingMode: BindingMode.TwoWay,
			validateValue: null,
			propertyChanged: (BindableObject bindable, object value, object newValue) => {
				var shape = (DynamicShape)bindable;
				shape.ManageCurrentShapeFill();
			});
		public Color SecondaryGradientFill {
			get => (Color)GetValue(SecondaryGradientFillProperty);
			set => SetValue(SecondaryGradientFillProperty, value);
		}



		/// <summary>
		/// Chooses between a solid fill, four linear directions and a radial gradient; see
		/// ManageCurrentShapeFill.
		/// </summary>
		public static readonly BindableProperty GradientTypeProperty = BindableProperty.Create(
			propertyName: nameof(GradientType),
			returnType: typeof(GradientType),
			declaringType: typeof(DynamicShape),
			defaultValue: GradientType.None,
			defaultBindingMode: BindingMode.TwoWay,
			validateValue: null,
			propertyChanged: (BindableObject bindable, object value, object newValue) => {
				var shape = (DynamicShape)bindable;
				shape.ManageCurrentShapeFill();
			});
		public GradientType GradientType {
			get => (GradientType)GetValue(GradientTypeProperty);
			set => SetValue(GradientTypeProperty, value);
		}



		/// <summary>
		/// Applied straight to the live shape, and copied again by DrawShape whenever the shape is
		/// rebuilt.
		/// </summary>
		public static readonly BindableProperty StrokeProperty = BindableProperty.Create(
			propertyName: nameof(Stroke),
			returnType: typeof(Color),
			declaringType: typeof(DynamicShape),
			defaultValue: Color.Transparent,
			defaultBindingMode: BindingMode.TwoWay,
			validateValue: null,
			propertyChanged: (BindableObject bindable, object value, object newValue) => {
				var shape = (DynamicShape)bindable;
				shape.CurrentShape.Stroke = shape.BrushFromColor((Color)newValue);
			});
		public Color Stroke {
			get => (Color)GetValue(StrokeProperty);
			set => SetValue(StrokeProperty, value);
		}



		/// <summary>
		/// Thickness feeds every child margin in AlignChildren, so the children are re-aligned
		/// after it changes.
		/// </summary>
		public static readonly BindableProperty StrokeThicknessProperty = BindableProperty.Create(
			propertyName: nameof(StrokeThickness),
			returnType: typeof(double),
			declaringType: typeof(DynamicShape),
			defaultValue: (double)0,
			defaultBindingMode: BindingMode.TwoWay,
			validateValue: null,
			propertyChanged: (BindableObject bindable, object value, object newValue) => {
				var shape = (DynamicShape)bindable;
				shape.CurrentShape.StrokeThickness = (double)newValue;
				shape.AlignChildren();
			});
		public double StrokeThickness {
			get => (double)GetValue(StrokeThicknessProperty);
			set => SetValue(StrokeThicknessProperty, value);
		}



		/// <summary>
		/// Stroke thickness as a percentage of the smaller side; it is turned into an absolute
		/// StrokeThickness by SetPercentStrokeThickness.
		/// </summary>
		public static readonly BindableProperty PercentStrokeThicknessProperty = BindableProperty.Create(
			propertyName: nameof(PercentStrokeThickness),
			returnType: typeof(double),
			declaringType: typeof(DynamicShape),
			defaultValue: (double)0,
			defaultBindingMode: BindingMode.TwoWay,
			validateValue: null,
			propertyChanged: (BindableObject bindable, object value, object newValue) => {
				var shape = (DynamicShape)bindable;
				shape.SetPercentStrokeThickness();
			});
		public double PercentStrokeThickness {
			get => (double)GetValue(PercentStrokeThicknessProperty);
			set => SetValue(PercentStrokeThicknessProperty, value);
		}



		/// <summary>
		/// Only affects a Rectangle; children are re-aligned because the rectangle margin is
		/// RadiusX / 4 plus the stroke.
		/// </summary>
		public static readonly BindableProperty RadiusXProperty = BindableProperty.Create(
			propertyName: nameof(RadiusX),
			returnType: typeof(double),
			declaringType: typeof(DynamicShape),
			defaultValue: (double)0,
			defaultBindingMode: BindingMode.TwoWay,
			validateValue: null,
			propertyChanged: (BindableObject bindable, object value, object newValue) => {
				var shape = (DynamicShape)bindable;
				if (shape.CurrentShape is Rectangle) {
					((Rectangle)shape.CurrentShape).RadiusX = (double)newValue;
					shape.AlignChildren();
				}
			});
		public double RadiusX {
			get => (double)GetValue(RadiusXProperty);
			set => SetValue(RadiusXProperty, value);
		}



		/// <summary>
		/// RadiusY is not used in any margin, so unlike RadiusX it does not re-align the children.
		/// </summary>
		public static readonly BindableProperty RadiusYProperty = BindableProperty.Create(
			propertyName: nameof(RadiusY),
			returnType: typeof(double),
			declaringType: typeof(DynamicShape),
			defaultValue: (double)0,
			defaultBindingMode: BindingMode.TwoWay,
			validateValue: null,
			propertyChanged: (BindableObject bindable, object value, object newValue) => {
				var shape = (DynamicShape)bindable;
				if (shape.CurrentShape is Rectangle) {
					((Rectangle)shape.CurrentShape).RadiusY = (double)newValue;
				}
			});
		public double RadiusY {
			get => (double)GetValue(RadiusYProperty);
			set => SetValue(RadiusYProperty, value);
		}



		/// <summary>
		/// Corner radius as a whole-number percentage of the smaller side, written into both
		/// RadiusX and RadiusY by SetPercentRadius.
		/// </summary>
		public static readonly BindableProperty PercentRadiusProperty = BindableProperty.Create(
			propertyName: nameof(PercentRadius),
			returnType: typeof(int),
			declaringType: typeof(DynamicShape),
			defaultValue: 0,
			defaultBindingMode: BindingMode.TwoWay,
			validateValue: null,
			propertyChanged: (BindableObject bindable, object value, object newValue) => {
				var shape = (DynamicShape)bindable;
				shape.SetPercentRadius();
			});
		public int PercentRadius {
			get => (int)GetValue(PercentRadiusProperty);
			set => SetValue(PercentRadiusProperty, value);
		}



		/// <summary>
		/// Passed on only when the current shape is a Polyline; other shapes ignore it.
		/// </summary>
		public static readonly BindableProperty PointsProperty = BindableProperty.Create(
			propertyName: nameof(Points),
			returnType: typeof(PointCollection),
			declaringType: typeof(DynamicShape),
			defaultValue: null,
			defaultBindingMode: BindingMode.TwoWay,
			validateValue: null,
			propertyChanged: (BindableObject bindable, object value, object newValue) => {
				var shape = (DynamicShape)bindable;
				if (shape.CurrentShape is Xamarin.Forms.Shapes.Polyline) {
					((Xamarin.Forms.Shapes.Polyline)shape.CurrentShape).Points = (PointCollection)newValue;
				}
			});
		public PointCollection Points {
			get => (PointCollection)GetValue(PointsProperty);
			set => SetValue(PointsProperty, value);
		}



		/// <summary>
		/// Replaces the geometry of the current shape only when it is a Path, which covers the
		/// cloud and the four arrows.
		/// </summary>
		public static readonly BindableProperty DataProperty = BindableProperty.Create(
			propertyName: nameof(Data),
			returnType: typeof(Xamarin.Forms.Shapes.Geometry),
			declaringType: typeof(DynamicShape),
			defaultValue: null,
			defaultBindingMode: BindingMode.TwoWay,
			validateValue: null,
			propertyChanged: (BindableObject bindable, object value, object newValue) => {
				var shape = (DynamicShape)bindable;
				if (shape.CurrentShape is Path) {
					((Path)shape.CurrentShape).Data = (Xamarin.Forms.Shapes.Geometry)newValue;
				}
			});
		public Xamarin.Forms.Shapes.Geometry Data {
			get => (Xamarin.Forms.Shapes.Geometry)GetValue(DataProperty);
			set => SetValue(DataProperty, value);
		}

		#endregion

		#region PROPERTIES

		private SharpShape.Shape PreviousShape { get; set; }
		/// <summary>
		/// Set from the CurrentShape change callback to the Id of the shape that was replaced.
		/// </summary>
		private string PreviousShapeId { get; set; }
		private double CloudRadius { get; set; }

		#endregion


		/// <summary>
		/// Shape kind used by the previous AlignChildren pass, so that the next pass can undo the
		/// circle-specific size requests on children.
		/// </summary>
		private SharpShape.Shape _lastShape;

		/// <summary>
		/// Corner radius of the cloud path, kept between calls because AlignChildren reads it when
		/// computing cloud margins.
		/// </summary>
		double radius = 0;
		#region CONSTRUCTORS
		public DynamicShape() {
			// Subscribed first so that Width and Height changes from later layout passes reach the
			// redraw handler.
			PropertyChanged += DynamicShape_PropertyChanged;

			// Keeps Points non-null by default, so a Polyline would never be given a null
			// collection.
			Points = Points ?? new PointCollection();

			// Draws the default Rectangle right away; the geometry-based shapes are redrawn later
			// when a real size arrives.
			DrawShape();
		}




		protected override void OnBindingContextChanged() {
			base.OnBindingContextChanged();
		}

		#endregion

		#region METHODS

		/// <summary>
		/// Rebuilds CurrentShape from ShapeType and the current Width and Height, then styles it,
		/// aligns the children and puts the shape at the back of the grid.
		/// </summary>
		public void DrawShape() {
			// The old shape is removed first, so at most one shape is in the grid even when the
			// new one is of the same kind.
			if(CurrentShape != null && Children.Contains(CurrentShape)) {
				Children.Remove(CurrentShape);
			}

			switch(ShapeType) {
				// No shape is drawn: this returns before the styling block, so the old shape stays
				// removed and nothing replaces it.
				case SharpShape.Shape.None:
					//Girilmedi
					return;

				case SharpShape.Shape.Rectangle:
					CurrentShape = new Rectangle();

					((Rectangle)CurrentShape).RadiusX = RadiusX;
					((Rectangle)CurrentShape).RadiusY = RadiusY;

					// A percentage radius overrides the absolute RadiusX and RadiusY just copied
					// onto the new rectangle.
					if(PercentRadius > 0) {
						this.SetPercentRadius();
					}

					break;


				case SharpShape.Shape.Cloud:
					//Cloud

					if(Width > -1) {
						// The corner radius is 12.5 percent of the width, e.g. Width 160 gives
						// radius 20. The path is built only after layout has given a width, since
						// the unmeasured width is -1.
						radius = Width * 12.5 / 100;
						CurrentShape = new Path();

						((Path)CurrentShape).Data = new PathGeometry {
							Figures = new PathFigureCollection {
								new PathFigure {
									// The body is a rounded rectangle filling the top four fifths
									// of the height. The bottom edge runs right to left and
									// detours to a tail tip at (Width / 6, Height) before closing
									// at the top-left corner.
									StartPoint = new Point(radius,0),
									Segments = new PathSegmentCollection {
										new LineSegment { //Sol üst nokta: Köşe yumuşatma için
											Point = new Point(Width - radius, 0)
										},
										new ArcSegment { //Sağ üst nokta: Köşe yumuşatma için
											Point = new Point(Width, radius),
											RotationAngle = 90,
											Size = new Size(radius, radius),
											SweepDirection = SweepDirection.Clockwise
										},

										new LineSegment { //Sağ en üst nokta: 1. tümsek
											Point = new Point(Width, Height - Height / 5 - radius)
										},
										new ArcSegment { //Sağ alt nokta: Köşe yumuşatma için
											Point = new Point(Width - radius, Height - Height / 5),
											RotationAngle = 90,
											Size = new Size(radius, radius),
											SweepDirection = SweepDirection.Clockwise
										},

										new LineSegment { // En üst orta nokta: 2. tümsek
											Point = new Point(Width / 2, Height - Height / 5)
										},

										new LineSegment { //En sol üst nokta: 3. tümsek
											Point = new Point(Width / 6, Height)
										},

										new LineSegment { //En sol sağ orta nokta: 3. tümsek
											Point = new Point(Width / 6 + Width * 5 / 100, Height - Height / 5)
										},

										new LineSegment { //Sol alt nokta: Köşe yumuşatma için
											Point = new Point(0 + radius, Height - Height / 5)
										},
										new ArcSegment { //Sol alt nokta: Köşe yumuşatma için
											Point = new Point(0, Height - Height / 5 - radius),
											RotationAngle = 90,
											Size = new Size(radius, radius),
											SweepDirection = SweepDirection.Clockwise
										},

										new LineSegment { //Sol kenar dikey çizgi
											Point = new Point(0, radius)
										},

										new ArcSegment { //Sol üst nokta: Köşe yumuşatma için
											Point = new Point(radius,0),
											RotationAngle = 90,
											Size = new Size(radius, radius),
											SweepDirection = SweepDirection.Clockwise
										}
									}
								}
							}
						};
					}

					break;



				// Any aspect ratio is corrected later, in the Ellipse block below, so the ellipse
				// is drawn as a circle.
				case SharpShape.Shape.Circle:
					CurrentShape = new Xamarin.Forms.Shapes.Ellipse();
					break;



				// Arrow head is a triangle over the left half, with its tip at mid-height on the
				// left edge. The shaft spans from Height / 4 to 3 * Height / 4 across the right
				// half.
				case SharpShape.Shape.ArrowLeft:
					CurrentShape = new Path();
					((Path)CurrentShape).Data = new PathGeometry {
						Figures = new PathFigureCollection {
							new PathFigure {
								StartPoint = new Point(0, Height / 2),
								Segments = new PathSegmentCollection {
									new LineSegment {
										Point = new Point(Width / 2, 0)
									},
									new LineSegment {
										Point = new Point(Width / 2, Height / 4)
									},
									new LineSegment {
										Point = new Point(Width, Height / 4)
									},
									new LineSegment {
										Point = new Point(Width, Height / 4 * 3)
									},
									new LineSegment {
										Point = new Point(Width / 2, Height / 4 * 3)
									},
									new LineSegment {
										Point = new Point(Width / 2, Height)
									},
									new LineSegment {
										Point = new Point(0, Height / 2)
									},
								},
								IsClosed = true
							}
						}
					};
					break;


				// Mirror of the left arrow: the shaft sits in the left half between the quarter
				// heights, and the head points to (Width, Height / 2).
				case SharpShape.Shape.ArrowRight:
					CurrentShape = new Path();
					((Path)CurrentShape).Data = new PathGeometry {
						Figures = new PathFigureCollection {
							new PathFigure {
								StartPoint = new Point(0, Height / 4),
								Segments = new PathSegmentCollection {
									new LineSegment {
										Point = new Point(Width / 2, Height / 4)
									},
									new LineSegment {
										Point = new Point(Width / 2, 0)
									},
									new LineSegment {
										Point = new Point(Width, Height / 2)
									},
									new LineSegment {
										Point = new Point(Width / 2, Height)
									},
									new LineSegment {
										Point = new Point(Width / 2, Height / 4 * 3)
									},
									new LineSegment {
										Point = new Point(0, Height / 4 * 3)
									},
									new LineSegment {
										Point = new Point(0, Height / 4)
									},
								},
								IsClosed = true
							}
						}
					};
					break;


				// Head is a triangle over the top half with its tip at the top centre. The shaft
				// runs between Width / 4 and 3 * Width / 4 down to the bottom edge.
				case SharpShape.Shape.ArrowUp:
					CurrentShape = new Path();
					((Path)CurrentShape).Data = new PathGeometry {
						Figures = new PathFigureCollection {
							new PathFigure {
								StartPoint = new Point(Width / 2, 0),
								Segments = new PathSegmentCollection {
									new LineSegment {
										Point = new Point(Width, Height / 2)
									},
									new LineSegment {
										Point = new Point(Width / 4 * 3, Height / 2)
									},
									new LineSegment {
										Point = new Point(Width / 4 * 3, Height)
									},
									new LineSegment {
										Point = new Point(Width / 4, Height)
									},
									new LineSegment {
										Point = new Point(Width / 4, Height / 2)
									},
									new LineSegment {
										Point = new Point(0, Height / 2)
									},
									new LineSegment {
										Point = new Point(Width / 2, 0)
									},
								},
								IsClosed = true
							}
						}
					};
					break;


				// Shaft sits between the quarter widths in the top half, and the head triangle
				// fills the bottom half with its tip at the bottom centre.
				case SharpShape.Shape.ArrowDown:
					CurrentShape = new Path();
					((Path)CurrentShape).Data = new PathGeometry {
						Figures = new PathFigureCollection {
							new PathFigure {
								StartPoint = new Point(Width / 4, 0),
								Segments = new PathSegmentCollection {
									new LineSegment {
										Point = new Point(Width / 4 * 3, 0)
									},
									new LineSegment {
										Point = new Point(Width / 4 * 3, Height / 2)
									},
									new LineSegment {
										Point = new Point(Width, Height / 2)
									},
									new LineSegment {
										Point = new Point(Width / 2, Height)
									},
									new LineSegment {
										Point = new Point(0, Height / 2)
									},
									new LineSegment {
										Point = new Point(Width / 4, Height / 2)
									},
									new LineSegment {
										Point = new Point(Width / 4, 0)
									},
								},
								IsClosed = true
							}
						}
					};

					break;
			}

			// Everything below applies to whichever shape was built. Every coordinate above uses
			// absolute Width and Height, which is why size changes trigger a redraw.
			if(CurrentShape != null) {
				// Stretch.Fill scales the geometry to the shape's own bounds, so the path still
				// covers the grid after small size differences.
				CurrentShape.Aspect = Stretch.Fill;
				CurrentShape.StrokeLineJoin = PenLineJoin.Round;

				//Boyutlandırmada, shape yeterince yuvarlak çizilmediği zaman yuvarlağı tamamlatır.
				if(CurrentShape is Ellipse) {
					// On a tall box the ellipse height is limited to the width and centred
					// vertically; otherwise its width is limited to the height and centred
					// horizontally. Either way it has equal sides, e.g. 120 x 180 gives a 120 x
					// 120 circle.
					if(Height > Width) {
						((Ellipse)CurrentShape).HeightRequest = Width;
						((Ellipse)CurrentShape).VerticalOptions = LayoutOptions.Center;
						((Ellipse)CurrentShape).HorizontalOptions = LayoutOptions.FillAndExpand;
					} else {
						((Ellipse)CurrentShape).HorizontalOptions = LayoutOptions.Center;
						((Ellipse)CurrentShape).VerticalOptions = LayoutOptions.FillAndExpand;
						((Ellipse)CurrentShape).WidthRequest = Height;
					}
				}





				// Fill is applied before stroke so a new shape gets the current color or gradient
				// straight away.
				ManageCurrentShapeFill();

				if(CurrentShape.Stroke != BrushFromColor(Stroke)) {
					CurrentShape.Stroke = BrushFromColor(Stroke);
				}

				if(CurrentShape.StrokeThickness != StrokeThickness) {
					CurrentShape.StrokeThickness = StrokeThickness;
				}

				// Margins depend on ShapeType, RadiusX, radius and StrokeThickness, so they are
				// recomputed after every redraw.
				AlignChildren();

				// The shape was removed at the top of this method, so it is normally added back
				// here.
				if(!Children.Contains(CurrentShape)) {
					Children.Add(CurrentShape);

					// Moves the shape to the back of the grid's z-order so the other children are
					// drawn on top of it.
					LowerChild(CurrentShape);
				}
			}
		}




		/// <summary>
		/// Builds the fill from Fill, SecondaryGradientFill and GradientType and writes it to
		/// CurrentShape; it is called on each color or gradient change and from DrawShape.
		/// </summary>
		public void ManageCurrentShapeFill() {
			// Fill stays solid up to 10 percent of the gradient axis, then blends into
			// SecondaryGradientFill, which is reached at the far end.
			const float midStop = 0.1f;
			const float secStop = 1f;

			if(GradientType == GradientType.None) {
				if(CurrentShape != null) {
					if(CurrentShape?.Fill != BrushFromColor(Fill)) {
						CurrentShape.Fill = BrushFromColor(Fill);
					}
				}
			} else {
				// New stop objects are made on every call, so a brush never shares stops with the
				// brush it replaces.
				GradientStop mainStop = new GradientStop {
					Color = Fill,
					Offset = midStop
				};

				GradientStop secondaryStop = new GradientStop {
					Color = SecondaryGradientFill,
					Offset = secStop
				};

				// Every GradientType other than None and Radial takes the linear branch; the
				// switch sets only the direction.
				if(GradientType != GradientType.Radial) {
					LinearGradientBrush brush = new LinearGradientBrush {
					};

					brush.GradientStops.Add(mainStop);
					brush.GradientStops.Add(secondaryStop);

					// Points are relative to the shape's bounds: (0,0) is the top-left corner and
					// (1,0) the top-right corner, so LeftToRight runs along the width.
					switch(GradientType) {
						case GradientType.LeftToRight:
							brush.StartPoint = new Point(0, 0);
							brush.EndPoint = new Point(1, 0);
							break;

						case GradientType.RightToLeft:
							brush.StartPoint = new Point(1, 0);
							brush.EndPoint = new Point(0, 0);
							break;

						case GradientType.UpToDown:
							brush.StartPoint = new Point(0, 0);
							brush.EndPoint = new Point(0, 1);
							break;

						case GradientType.DownToUp:
							brush.StartPoint = new Point(0, 1);
							brush.EndPoint = new Point(0, 0);
							break;
					}

					CurrentShape.Fill = brush;
				} else {
					// The radial brush keeps its default centre and radius, so the Fill color sits
					// in the middle and the secondary color at the rim.
					RadialGradientBrush brush = new RadialGradientBrush { };

					brush.GradientStops.Add(mainStop);
					brush.GradientStops.Add(secondaryStop);

					CurrentShape.Fill = brush;
				}
			}
		}




		/// <summary>
		/// Converts PercentStrokeThickness to an absolute width using the smaller side. Setting
		/// StrokeThickness then runs its callback, which updates the shape and the margins.
		/// </summary>
		public void SetPercentStrokeThickness() {
			// Before layout, Width and Height are -1, so nothing is computed until the control has
			// been measured.
			if(Width < 0 || Height < 0) { return; }

			// Example: Width 200, Height 100 and 10 percent take the else branch, giving 100 * 10
			// / 100 = 10.
			if(Width < Height) {
				StrokeThickness = Width * PercentStrokeThickness / 100;
			} else {
				StrokeThickness = Height * PercentStrokeThickness / 100;
			}
		}


		/// <summary>
		/// Turns PercentRadius into equal corner radii based on the smaller side, and only for a
		/// Rectangle.
		/// </summary>
		public void SetPercentRadius() {
			if(Width < 0 || Height < 0) { return; }

			if(CurrentShape != null && CurrentShape is Rectangle) {

				if(Width < Height) {
					// The product is a double because Width is one, even though PercentRadius is
					// an int. For example Width 200, Height 100 and 25 percent give radius 25.
					// Each assignment fires the RadiusX and RadiusY callbacks.
					RadiusX = RadiusY = Width * PercentRadius / 100;
				} else {
					RadiusX = RadiusY = Height * PercentRadius / 100;
				}

			}
		}



		/// <summary>
		/// Sets a margin on every child except the shape so the content stays inside the drawn
		/// outline, clear of the stroke and corners. Each margin is worked out from ShapeType and
		/// the current size.
		/// </summary>
		public void AlignChildren() {
			if(Children != null) {
				foreach(Xamarin.Forms.View child in Children.Where(child => child != CurrentShape)) {
					// Children that were fitted to a circle get their size requests reset to the
					// full grid and set to fill, before the new shape's margins are applied.
					if(_lastShape == SharpShape.Shape.Circle) {
						child.WidthRequest = Width;
						child.HeightRequest = Height;
						child.HorizontalOptions = LayoutOptions.FillAndExpand;
						child.VerticalOptions = LayoutOptions.FillAndExpand;
					}

					switch(ShapeType) {
						case SharpShape.Shape.Rectangle:
							// Insets by a quarter of the corner radius plus the stroke, e.g.
							// RadiusX 20 and stroke 2 give 7 on every side.
							child.Margin = new Thickness(RadiusX / 4 + StrokeThickness);
							break;

						case SharpShape.Shape.Cloud:
							// The larger bottom inset skips the tail area below the body, e.g.
							// Height 100, radius 20 and stroke 2 give 7 on three sides and 27 at
							// the bottom.
							child.Margin = new Thickness(
								//Left
								radius / 4 + StrokeThickness,

								//Top
								radius / 4 + StrokeThickness,

								//Right
								radius / 4 + StrokeThickness,

								//Bottom
								Height / 5 + radius / 4 + StrokeThickness
							);
							break;


						case SharpShape.Shape.Circle:
							// Inset is a sixth of the smaller side plus the stroke. The child is
							// then held to a square matching the circle, e.g. Width 120, Height
							// 180 and stroke 0 give a margin of 20 and a HeightRequest of 120 - 40
							// = 80.
							child.Margin = new Thickness(Math.Min(Width, Height) / 6 + StrokeThickness);


							if(Height > Width) {
								child.HeightRequest = Width - child.Margin.VerticalThickness;
								child.HorizontalOptions = LayoutOptions.FillAndExpand;
								child.VerticalOptions = LayoutOptions.Center;
							} else if(Height < Width) {
								child.WidthRequest = Height - child.Margin.HorizontalThickness;
								child.HorizontalOptions = LayoutOptions.Center;
								child.VerticalOptions = LayoutOptions.FillAndExpand;
							} else {
								// A square grid needs no centring; the child just fills it within
								// the margin.
								child.WidthRequest = Height;
								child.HorizontalOptions = LayoutOptions.FillAndExpand;
								child.VerticalOptions = LayoutOptions.FillAndExpand;
							}

							break;





						// Keeps children in the shaft band between the quarter heights and mostly
						// clear of the head on the left. For example Width 200, Height 100 and
						// stroke 2 give margins of 52, 27, 2 and 27.
						case SharpShape.Shape.ArrowLeft:
							child.Margin = new Thickness(
								//Left
								Width / 4 + StrokeThickness,

								//Top
								Height / 4 + StrokeThickness,

								//Right
								StrokeThickness,

								//Bottom
								Height / 4 + StrokeThickness
							);
							break;

						// Mirror of the left arrow: the wide inset is on the right, where the head
						// is.
						case SharpShape.Shape.ArrowRight:
							child.Margin = new Thickness(
								//Left
								StrokeThickness,

								//Top
								Height / 4 + StrokeThickness,

								//Right
								Width / 4 + StrokeThickness,

								//Bottom
								Height / 4 + StrokeThickness
							);
							break;

						// Top and sides are inset by a quarter of the size plus the stroke,
						// keeping children in the shaft below most of the head.
						case SharpShape.Shape.ArrowUp:
							child.Margin = new Thickness(
								//Left
								Width / 4 + StrokeThickness,

								//Top
								Height / 4 + StrokeThickness,

								//Right
								Width / 4 + StrokeThickness,

								//Bottom
								StrokeThickness
							);
							break;

						// Mirror of the up arrow: the larger vertical inset is at the bottom,
						// toward the head.
						case SharpShape.Shape.ArrowDown:
							child.Margin = new Thickness(
								//Left
								Width / 4 + StrokeThickness,

								//Top
								StrokeThickness,

								//Right
								Width / 4 + StrokeThickness,

								//Bottom
								Height / 4 + StrokeThickness
							);
							break;
					}
				}

				// Recorded after the loop so the next call knows whether circle sizing has to be
				// undone.
				_lastShape = ShapeType;
			}
		}

		#endregion

		#region PRIVATE METHODS

		/// <summary>
		/// Wraps a color in a new SolidColorBrush, the form the shape's Fill and Stroke properties
		/// accept.
		/// </summary>
		private Brush BrushFromColor(Color color) {
			return new SolidColorBrush(color);
		}

		#endregion

		#region EVENT HANDLERS

		/// <summary>
		/// Reacts to layout size changes, because most geometries and all percentage values depend
		/// on Width and Height.
		/// </summary>
		private void DynamicShape_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
			if(e.PropertyName == "Height" || e.PropertyName == "Width") {
				// Both sides must be measured; Xamarin.Forms reports -1 for a side that has not
				// been laid out yet.
				if(Height > -1 && Width > -1) {

					// A rectangle stretches with the grid without being rebuilt, so only the
					// shapes built from absolute coordinates are redrawn here.
					if(ShapeType != SharpShape.Shape.Rectangle) {
						DrawShape();
					}

					// Percentage values are recomputed after the redraw, so they use the new size
					// and are applied to the shape just built.
					if(PercentRadius > 0) {
						SetPercentRadius();
					}

					if(PercentStrokeThickness > 0) {
						SetPercentStrokeThickness();
					}
				}
			}
		}

		#endregion
	}
}
