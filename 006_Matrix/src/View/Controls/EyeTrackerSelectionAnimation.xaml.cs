/*
 * An AbsoluteLayout that plays a short selection cue. Starting it replaces any previous shape with
 * a new one picked by Animation, then animates that shape's scale over Duration milliseconds. The
 * property-changed callbacks do nothing, so the current values are read only when StartAnimation
 * runs. Only the two point modes draw and animate a filled circle; the completion modes and any
 * other value leave the layout without a shape.
 */
using Matrix.Shared.Enums;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class EyeTrackerSelectionAnimation : AbsoluteLayout
    {
        /// <summary>
        /// Selects both the shape DrawShape builds and the scale change Animate applies; the
        /// default, CircleCompletion, draws nothing.
        /// </summary>
        public static readonly BindableProperty AnimationProperty =
        BindableProperty.Create(
            propertyName: "Animation",
            returnType: typeof(AutoSelectionShape),
            declaringType: typeof(Border),
            defaultValue: AutoSelectionShape.CircleCompletion,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
            {
            });
        /// <summary>
        /// Animation length in milliseconds, passed to ScaleTo.
        /// </summary>
        public static readonly BindableProperty DurationProperty =
        BindableProperty.Create(
            propertyName: "Duration",
            returnType: typeof(uint),
            declaringType: typeof(DPopupView),
            defaultValue: (uint)250,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
            });
        /// <summary>
        /// Used as a single brush for both the stroke and the fill of the drawn circle.
        /// </summary>
        public static readonly BindableProperty StartingColorProperty =
        BindableProperty.Create(
            propertyName: "StartingColor",
            returnType: typeof(Color),
            declaringType: typeof(DPopupView),
            defaultValue: Color.Orange,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
            });
        public static readonly BindableProperty EndingColorProperty =
        BindableProperty.Create(
            propertyName: "EndingColor",
            returnType: typeof(Color),
            declaringType: typeof(DPopupView),
            defaultValue: Color.Green,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
            });

        /// <summary>
        /// Bindable entry point that calls StartAnimation and ignores any command parameter.
        /// </summary>
        public ICommand StartAnimationCommand { get; set; }

        public AutoSelectionShape Animation
        {
            get => (AutoSelectionShape)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }
        public uint Duration
        {
            get => (uint)GetValue(DurationProperty);
            set => SetValue(DurationProperty, value);
        }
        public Color StartingColor
        {
            get => (Color)GetValue(StartingColorProperty);
            set => SetValue(StartingColorProperty, value);
        }
        public Color EndingColor
        {
            get => (Color)GetValue(EndingColorProperty);
            set => SetValue(EndingColorProperty, value);
        }

        private Task<bool> selectionAnimation { get; set; }
        /// <summary>
        /// Holds the shape currently in Children, so the next DrawShape can remove it before adding
        /// a new one.
        /// </summary>
        private Shape shape { get; set; }

        public EyeTrackerSelectionAnimation()
        {
            StartAnimationCommand = new Command(() => StartAnimation());
        }

        /// <summary>
        /// DrawShape must run first because Animate scales the shape it leaves in the field.
        /// Animate is async void, so this method returns as soon as the scale animation starts.
        /// </summary>
        public void StartAnimation()
        {
            DrawShape();
            Animate();
        }

        private void DrawShape()
        {
            // Removes the previous cue so that repeated starts do not stack shapes.
            if (shape != null && Children.Any())
                Children.Remove(shape);
            switch (Animation)
            {
                case AutoSelectionShape.PointMagnification:
                    shape = new Ellipse();
                    // The circle's diameter is the smaller of Width and Height so that it fits the
                    // layout; for example, at 200 by 100 the else branch gives a 100 by 100
                    // circle, and equal sides also take the else branch with the same result.
                    if (Height > Width)
                    {
                        shape.HeightRequest = Width;
                        shape.WidthRequest = Width;
                        shape.VerticalOptions = LayoutOptions.Center;
                        shape.HorizontalOptions = LayoutOptions.Center;
                    }
                    else
                    {
                        shape.HorizontalOptions = LayoutOptions.Center;
                        shape.VerticalOptions = LayoutOptions.Center;
                        shape.HeightRequest = Height;
                        shape.WidthRequest = Height;
                    }
                    // Starts at scale 0, so it is invisible until Animate grows it to full size.
                    shape.Scale = 0;
                    break;
                // Left at the default scale of 1, so Animate can shrink it to nothing.
                case AutoSelectionShape.PointReduction:
                    shape = new Ellipse();
                    if (Height > Width)
                    {
                        shape.HeightRequest = Width;
                        shape.WidthRequest = Width;
                        shape.VerticalOptions = LayoutOptions.Center;
                        shape.HorizontalOptions = LayoutOptions.Center;
                    }
                    else
                    {
                        shape.HorizontalOptions = LayoutOptions.Center;
                        shape.VerticalOptions = LayoutOptions.Center;
                        shape.HeightRequest = Height;
                        shape.WidthRequest = Height;
                    }
                    break;
                // These shapes draw nothing, so shape is cleared and nothing is added.
                case AutoSelectionShape.CircleCompletion:
                    shape = null;
                    break;
                case AutoSelectionShape.CakeCompletion:
                    shape = null;
                    break;
                default:
                    shape = null;
                    break;
            }
            // Returning here keeps the brush and Children steps away from the null shape left by
            // the non-drawing modes.
            if (shape == null)
                return;
            shape.Stroke = shape.Fill = new SolidColorBrush(StartingColor);
            Children.Add(shape);
        }

        /// <summary>
        /// The non-point cases do nothing, which also keeps ScaleTo from being called on the null
        /// shape those modes leave.
        /// </summary>
        private async void Animate()
        {
            switch (Animation)
            {
                case AutoSelectionShape.PointMagnification:
                    // Grows the circle from 0 to full size; with the default Duration of 250, this
                    // takes a quarter of a second.
                    await shape.ScaleTo(1, Duration);
                    break;
                case AutoSelectionShape.PointReduction:
                    await shape.ScaleTo(0, Duration);
                    break;
                case AutoSelectionShape.CircleCompletion:
                    break;
                case AutoSelectionShape.CakeCompletion:
                    break;
                default:
                    break;
            }
        }
    }
}
