/*
 * A numeric slider control that wraps an inner Slider between a decrement and an increment button
 * and exposes its settings as bindable properties. Each property's change callback copies the new
 * setting onto the inner slider or the buttons, and the constructor copies the initial settings.
 * Value is the one number the control reports: button releases step it by StepValue, a drag on the
 * inner slider writes it back, and its change callback clamps it to Minimum and Maximum before
 * raising ValueChanged with the old and new values.
 */
using Matrix.Shared.Utility.Events;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DSlider : ContentView
    {
        /// <summary>
        /// Raised only from OnValuePropertyChanged, so it carries changes of Value alone. Changing
        /// Minimum or Maximum neither moves Value nor raises this event.
        /// </summary>
        public event EventHandler<PropertyValueChangedEventArgs<double>> ValueChanged;

        /// <summary>
        /// Pushes the new bound to the inner slider, which is what actually limits dragging. The
        /// inner slider takes only a Minimum below its Maximum, so a higher one waits for Maximum.
        /// </summary>
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create("Minimum", typeof(double), typeof(DSlider), default(double), BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => {
            var inner = (bindable as DSlider).CentralSlider;
            if ((double)newValue < inner.Maximum) { inner.Minimum = (double)newValue; }
        });
        /// <summary>
        /// Maximum defaults to 9, so the default range is 0 to 9. The inner Maximum is set first. A
        /// Minimum that the Minimum callback held back is then applied once it lies below the new
        /// bound: for example, a Minimum of 12 set while Maximum is 9 reaches the inner slider only
        /// when Maximum becomes 20.
        /// </summary>
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create("Maximum", typeof(double), typeof(DSlider), 9d, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => {
            var slider = bindable as DSlider;
            slider.CentralSlider.Maximum = (double)newValue;
            if (slider.Minimum < (double)newValue) { slider.CentralSlider.Minimum = slider.Minimum; }
        });
        public static readonly BindableProperty ValueProperty = BindableProperty.Create("Value", typeof(double), typeof(DSlider), default(double), BindingMode.TwoWay, propertyChanged: ValuePropertyChanged);
        
        /// <summary>
        /// The callback does nothing because StepValue is read only when a button is released, so a
        /// new step takes effect on the next press.
        /// </summary>
        public static readonly BindableProperty StepValueProperty = BindableProperty.Create("StepValue", typeof(double), typeof(DSlider), 1d, BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) => { });
        /// <summary>
        /// The three color properties and ButtonsStyle store nothing of their own; their callbacks
        /// copy each new value onto the inner slider or onto both buttons.
        /// </summary>
        public static readonly BindableProperty MinimumTrackColorProperty = BindableProperty.Create("MinimumTrackColor", typeof(Color), typeof(DSlider), Color.FromHex("#1e90ff"), BindingMode.TwoWay, propertyChanged: MinimumTrackColorPropertyChanged);
        public static readonly BindableProperty MaximumTrackColorProperty = BindableProperty.Create("MaximumTrackColor", typeof(Color), typeof(DSlider), Color.Gray, BindingMode.TwoWay, propertyChanged: MaximumTrackColorPropertyChanged);
        public static readonly BindableProperty ThumbColorProperty = BindableProperty.Create("ThumbColor", typeof(Color), typeof(DSlider), Color.FromHex("#1e90ff"), BindingMode.TwoWay, propertyChanged: ThumbColorPropertyChanged);
        public static readonly BindableProperty ButtonsStyleProperty = BindableProperty.Create("ButtonsStyle", typeof(Style), typeof(DSlider), null, BindingMode.TwoWay, propertyChanged: ButtonsStyleProperty_Changed);

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }
        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }
        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
        public double StepValue
        {
            get => (double)GetValue(StepValueProperty);
            set => SetValue(StepValueProperty, value);
        }
        public Color MinimumTrackColor
        {
            get => (Color)GetValue(MinimumTrackColorProperty);
            set => SetValue(MinimumTrackColorProperty, value);
        }
        public Color MaximumTrackColor
        {
            get => (Color)GetValue(MaximumTrackColorProperty);
            set => SetValue(MaximumTrackColorProperty, value);
        }
        public Color ThumbColor
        {
            get => (Color)GetValue(ThumbColorProperty);
            set => SetValue(ThumbColorProperty, value);
        }
        public Style ButtonsStyle
        {
            get => (Style)GetValue(ButtonsStyleProperty);
            set => SetValue(ButtonsStyleProperty, value);
        }

        public DSlider()
        {
            InitializeComponent();

            DecrementButton.Released += DecrementButton_Released;
            IncrementBitton.Released += IncrementBitton_Released;
            CentralSlider.ValueChanged += CentralSlider_ValueChanged;

            // Change callbacks do not run for default values, so the defaults are copied by hand
            // here. The bounds are set before Value so that the inner slider already holds the 0
            // to 9 range when it receives the value.
            CentralSlider.Minimum = Minimum;
            CentralSlider.Maximum = Maximum;
            CentralSlider.Value = Value;
            CentralSlider.MinimumTrackColor = MinimumTrackColor;
            CentralSlider.MaximumTrackColor = MaximumTrackColor;
            CentralSlider.ThumbColor = ThumbColor;
        }

        /// <summary>
        /// The inner slider is updated before the bound checks, and a value below Minimum or above
        /// Maximum is replaced by that bound through the property setter. That re-entry raises
        /// ValueChanged once, with the clamped value, so subscribers never see the out-of-range value.
        /// </summary>
        private static void ValuePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var slider = bindable as DSlider;
            slider.CentralSlider.Value = (double)newValue;
            if ((double)newValue < slider.Minimum)
            {
                slider.Value = slider.Minimum;
                return;
            }
            if ((double)newValue > slider.Maximum)
            {
                slider.Value = slider.Maximum;
                return;
            }
            // Reached only for values within Minimum and Maximum, so each accepted change raises exactly
            // one event carrying the old and new values.
            slider.OnValuePropertyChanged((double)oldValue, (double)newValue);
        }
        private static void MinimumTrackColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as DSlider).CentralSlider.MinimumTrackColor = (Color)newValue;
        }
        private static void MaximumTrackColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as DSlider).CentralSlider.MaximumTrackColor = (Color)newValue;
        }
        private static void ThumbColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as DSlider).CentralSlider.ThumbColor = (Color)newValue;
        }
        private static void ButtonsStyleProperty_Changed(BindableObject bindable, object oldValue, object newValue)
        {
            var slider = bindable as DSlider;
            slider.DecrementButton.Style = (Style)newValue;
            slider.IncrementBitton.Style = (Style)newValue;
        }

        /// <summary>
        /// Moves Value down by StepValue without passing Minimum, and does nothing while Value is
        /// at or below Minimum, so no event fires at the bound. For example, with Minimum 0, Value
        /// 0.5 and StepValue 1, tempValue is -0.5, so Value becomes 0.
        /// </summary>
        private void DecrementButton_Released(object sender, EventArgs e)
        {
            var tempValue = Value - StepValue;
            if (Value > Minimum)
            {
                if (tempValue < Minimum) { Value = Minimum; }
                else { Value = tempValue; }
            }
        }
        /// <summary>
        /// This mirrors the decrement handler toward Maximum. For example, with Maximum 9, Value
        /// 8.5 and StepValue 1, tempValue is 9.5, so Value becomes 9; at 9 a further press changes
        /// nothing.
        /// </summary>
        private void IncrementBitton_Released(object sender, EventArgs e)
        {
            var tempValue = Value + StepValue;
            if (Value < Maximum)
            {
                if (tempValue > Maximum) { Value = Maximum; }
                else { Value = tempValue; }
            }
        }
        /// <summary>
        /// The inequality check stops a feedback loop. When ValuePropertyChanged pushes a number
        /// into the inner slider, the inner event that follows finds Value already equal and does
        /// nothing. Value is written only when the inner slider's number differs from it, as after
        /// a drag.
        /// </summary>
        private void CentralSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (Value != CentralSlider.Value)
            {
                Value = CentralSlider.Value;
            }
        }

        /// <summary>
        /// This is the only place ValueChanged is raised. The null-conditional call makes an
        /// accepted change with no subscribers a no-op.
        /// </summary>
        void OnValuePropertyChanged(double oldValue, double newValue)
        {
            ValueChanged?.Invoke(this, new PropertyValueChangedEventArgs<double>(oldValue, newValue));
        }
    }
}
