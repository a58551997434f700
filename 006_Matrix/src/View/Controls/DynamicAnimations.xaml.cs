/*
 * Shows one of several progress-style animations on a single shape placed in this grid.
 * ShowAnimation runs DrawShape to swap in a fresh shape for SelectedAnimation, SetAnimation to
 * build an Animation driving that shape's progress or scale, and Animate to commit it under a
 * fixed handle name. When the run finishes uncancelled, OnAnimationEnd recolors the shape to
 * EndingColor and raises AnimationCompleted. Shape_PropertyChanged reacts to the shape's size
 * changes to fit it to the grid's shorter side and to set the ring thickness. StopAnimation aborts
 * that same handle and empties the grid.
 */
using Matrix.View.Controls.ProgressBars;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace Matrix.View.Controls
{
	public class DynamicAnimations : Grid
	{
		public EventHandler AnimationStarting;
		public EventHandler AnimationCompleted;
		Shape _currentShape;
		public ICommand StopAnimationCommand { get; internal set; }
		public ICommand ShowAnimationCommand { get; internal set; }
		internal Animation MainAnimation { get;set; }

		public static readonly BindableProperty DurationInMillisecondsProperty = BindableProperty.Create(nameof(DurationInMilliseconds), typeof(int), typeof(DynamicAnimations), 2500);
		public int DurationInMilliseconds
		{
			get { return (int)GetValue(DurationInMillisecondsProperty); }
			set { SetValue(DurationInMillisecondsProperty, value); }
		}

		public static readonly BindableProperty IntervalsProperty = BindableProperty.Create(nameof(Intervals), typeof(int), typeof(DynamicAnimations), 10);
		public int Intervals
		{
			get { return (int)GetValue(IntervalsProperty); }
			set { SetValue(IntervalsProperty, value); }
		}

		public static readonly BindableProperty SelectedAnimationProperty = BindableProperty.Create(nameof(SelectedAnimation), typeof(Animations), typeof(DynamicAnimations), Animations.CircleCompletion);
		public Animations SelectedAnimation
		{
			get { return (Animations)GetValue(SelectedAnimationProperty); }
			set { SetValue(SelectedAnimationProperty, value); }
		}

		public static readonly BindableProperty StartingColorProperty = BindableProperty.Create(nameof(StartingColor), typeof(Color), typeof(DynamicAnimations), Color.Orange);
		public Color StartingColor
		{
			get { return (Color)GetValue(StartingColorProperty); }
			set { SetValue(StartingColorProperty, value); }
		}

		public static readonly BindableProperty EndingColorProperty = BindableProperty.Create(nameof(EndingColor), typeof(Color), typeof(DynamicAnimations), Color.Green);
		public Color EndingColor
		{
			get { return (Color)GetValue(EndingColorProperty); }
			set { SetValue(EndingColorProperty, value); }
		}

		/// <summary>
		/// Turns the percentage into a fraction, e.g. 75 gives 0.75, used later as the shape's
		/// scale and as the point animations' full scale.
		/// </summary>
		public static readonly BindableProperty ShapePercentageFillingProperty = BindableProperty.Create(nameof(ShapePercentageFilling), typeof(int), typeof(DynamicAnimations), 100, propertyChanged: (bindable, value, newValue) =>
		{
			var obj = (DynamicAnimations)bindable;
			int number = (int)newValue;
			obj.ShapeFillingFloat = number / (float)100;
		});
		public int ShapePercentageFilling
		{
			get { return (int)GetValue(ShapePercentageFillingProperty); }
			set { SetValue(ShapePercentageFillingProperty, value); }
		}

		public static readonly BindableProperty AutoStartProperty = BindableProperty.Create(nameof(AutoStart), typeof(bool), typeof(DynamicAnimations), true);
		public bool AutoStart
		{
			get { return (bool)GetValue(AutoStartProperty); }
			set { SetValue(AutoStartProperty, value); }
		}

		public Shape CurrentShape
		{
			get { return _currentShape; }
			internal set
			{
				// Skips PropertyChanged when the same shape is assigned again.
				if (value == _currentShape) return;
				_currentShape = value;
				OnPropertyChanged();
			}
		}

		public bool Repeat { get; set; }
		/// <summary>
		/// Starts at 1f to match the default of 100, since the change callback above does not run
		/// for the default value.
		/// </summary>
		public float ShapeFillingFloat = 1f;
		public DynamicAnimations()
		{
			ShowAnimationCommand = new Command(() => ShowAnimation());
			StopAnimationCommand = new Command(() => StopAnimation());
		}
		/// <summary>
		/// Must be called by the host to get auto-start; otherwise the animation starts through
		/// ShowAnimationCommand.
		/// </summary>
		public void Loaded()
		{
			if (AutoStart) ShowAnimation();
		}
		/// <summary>
		/// None gives null, and both point animations get a plain Ellipse; they differ only in the
		/// scale range chosen in SetAnimation.
		/// </summary>
		internal Shape GetShape(Animations animation)
		{
			Shape shape = null;
			switch (animation)
			{
				case Animations.None:
					shape = null;
					break;
				case Animations.CircleCompletion:
					shape = new CircularProgressBar();
					break;
				case Animations.CakeCompletion:
					shape = new CakeProgressBar();
					break;
				case Animations.PointMagnification:
					shape = new Ellipse();
					break;
				case Animations.PointReduction:
					shape = new Ellipse();
					break;
				default:
					break;
			}
			return shape;
		}
		/// <summary>
		/// Removing the handler before adding it keeps exactly one subscription even if the same
		/// shape is designed twice.
		/// </summary>
		internal void SetShapeDesign(Shape shape, Color fill, Color stroke, double scale = 1)
		{
			if (shape == null) return;
			shape.Fill = new SolidColorBrush(fill);
			shape.Stroke = new SolidColorBrush(stroke);
			shape.Scale = scale;
			shape.HorizontalOptions = LayoutOptions.Fill;
			shape.VerticalOptions = LayoutOptions.Fill;
			shape.PropertyChanged -= Shape_PropertyChanged;
			shape.PropertyChanged += Shape_PropertyChanged;
		}
		public void StopAnimation()
		{
			// Uses the same handle name as Animate, so it targets the animation committed there.
			this.AbortAnimation("DynamicAnimationsCurrentAnimation");
			Children?.Clear();
			CurrentShape = null;
		}
		void Shape_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Width" || e.PropertyName == "Height")
			{
				Shape shape = sender as Shape;
				if (shape != null)
				{
					// Fits the shape to the grid's shorter side, e.g. a 100 wide, 200 tall grid
					// with a 100 wide shape gets HeightRequest 100, centered vertically; when the
					// grid is square neither branch runs.
					if (Height > Width)
					{
						shape.HeightRequest = shape.Width;
						shape.VerticalOptions = LayoutOptions.Center;
						shape.HorizontalOptions = LayoutOptions.Fill;
					}
					else if (Width > Height)
					{
						shape.WidthRequest = shape.Height;
						shape.VerticalOptions = LayoutOptions.Fill;
						shape.HorizontalOptions = LayoutOptions.Center;
					}
					if (SelectedAnimation == Animations.CircleCompletion)
					{
						// Ring thickness is 30% of the shape's shorter side, halved: a 200 by 100
						// shape gives 30, so StrokeThickness 15.
						if (shape.Width > 0 || shape.Height > 0)
						{
							var percentage = 30;
							var small = Math.Min(shape.Width, shape.Height);
							var strokeThickness = ((percentage) * (small)) / 100;
							if (strokeThickness < 0)
								shape.StrokeThickness = 0;
							else
								shape.StrokeThickness = strokeThickness / 2;
						}
						else
							shape.StrokeThickness = 0;
					}
					else shape.StrokeThickness = 0;
				}
			}
		}
		void DrawShape()
		{
			// Detaches the old shape so it no longer resizes through the handler and leaves the
			// grid before its replacement is built.
			if (CurrentShape != null)
			{
				CurrentShape.PropertyChanged -= Shape_PropertyChanged;
				Children.Remove(CurrentShape);
			}
			var shape = GetShape(SelectedAnimation);
			CurrentShape = shape;
			switch (SelectedAnimation)
			{
				case Animations.CircleCompletion:
					// The circle draws only its stroke with a transparent fill, while cake and
					// point shapes are filled; magnification starts at scale 0 so it can grow.
					SetShapeDesign(CurrentShape, Color.Transparent, StartingColor, ShapeFillingFloat);
					break;
				case Animations.CakeCompletion:
					SetShapeDesign(CurrentShape, StartingColor, Color.Transparent, ShapeFillingFloat);
					break;
				case Animations.PointMagnification:
					SetShapeDesign(CurrentShape, StartingColor, Color.Transparent, 0);
					break;
				case Animations.PointReduction:
					SetShapeDesign(CurrentShape, StartingColor, Color.Transparent, ShapeFillingFloat);
					break;
				case Animations.None:
					break;
			}
			if (CurrentShape != null)
			{
				// The Any check stops a double add, and RaiseChild puts the shape above any other
				// children.
				if (!Children.Any(element => element == CurrentShape))
					Children.Add(CurrentShape);

				RaiseChild(CurrentShape);
			}
		}
		internal Animation SetAnimation(Animations animation, Shape shape)
		{
			Animation returnAnimation = null;
			// A missing shape for a real animation yields null, which Animate ignores; None alone
			// yields an empty Animation.
			if ((shape == null) && (animation != Animations.None))
				return returnAnimation;

			switch (animation)
			{
				case Animations.None:
					returnAnimation = new Animation();
					break;
				case Animations.CircleCompletion:
				case Animations.CakeCompletion:
					// Only a shape that is an EllipticalProgressBar gets an animation here;
					// otherwise the result stays null. Progress runs from 0 to 110.
					if (shape is EllipticalProgressBar ellipticalCompletionShape)
						returnAnimation = new Animation(a => ellipticalCompletionShape.ProgressPercentage = a, 0, 110, null, null);
					break;
				case Animations.PointMagnification:
					if (shape is Ellipse pointMagnificationShape)
						returnAnimation = new Animation(a => pointMagnificationShape.Scale = a, 0, ShapeFillingFloat, null, null);
					break;
				case Animations.PointReduction:
					if (shape is Ellipse pointReductionShape)
						returnAnimation = new Animation(a => pointReductionShape.Scale = a, ShapeFillingFloat, 0, null, null);
					break;
			}
			return returnAnimation;
		}
		public void Animate(Animation animation, int duration)
		{
			if (animation == null)
				return;

			// Convert.ToUInt32 throws OverflowException on a negative duration.
			var durationInt = Convert.ToUInt32(duration);
			// Ticks every 16 ms, runs once since the repeat callback returns false, and calls
			// OnAnimationEnd only when the finish was not cancelled.
			animation.Commit(this, "DynamicAnimationsCurrentAnimation", 16, durationInt, null, (dblPar, blPar) => { if (!blPar) OnAnimationEnd(); }, () => false);
		}
		void OnAnimationEnd()
		{
			switch (SelectedAnimation)
			{
				case Animations.CircleCompletion:
					// With no shape this returns before AnimationCompleted is raised, whereas None
					// still raises it.
					if (CurrentShape == null) return;
					CurrentShape.Stroke = EndingColor;
					break;
				case Animations.CakeCompletion:
				case Animations.PointMagnification:
				case Animations.PointReduction:
					if (CurrentShape == null) return;
					CurrentShape.Fill = EndingColor;
					break;
				case Animations.None:
					break;
			}
			AnimationCompleted?.Invoke(this, new EventArgs());
		}
		void ShowAnimation()
		{
			// DrawShape must come first so SetAnimation receives the new shape rather than the
			// removed one.
			DrawShape();
			MainAnimation = SetAnimation(SelectedAnimation, CurrentShape);
			Animate(MainAnimation, DurationInMilliseconds);
		}
	}
}
