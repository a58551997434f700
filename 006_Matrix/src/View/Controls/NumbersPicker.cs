/*
 * Supplies a Picker whose items are evenly spaced floats from Minimum to Maximum. Changing
 * Minimum, Maximum or StepValue calls SetItemsource, which clears and refills one shared
 * collection and reassigns it as ItemsSource. The constructor builds the list once from the
 * defaults 0, 9 and 1, giving 0 through 9. Digits is read only during a rebuild, so changing it
 * alone leaves the items as they are.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    public class NumbersPicker : Picker
    {
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(float), typeof(NumbersPicker), 0f, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            ((NumbersPicker)bindable).Min = true;
            ((NumbersPicker)bindable).SetItemsource();
        });

        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(float), typeof(NumbersPicker), 9f, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            ((NumbersPicker)bindable).Max = true;
            ((NumbersPicker)bindable).SetItemsource();
        });

        public static readonly BindableProperty StepValueProperty = BindableProperty.Create(nameof(StepValue), typeof(float), typeof(NumbersPicker), 1f, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
            ((NumbersPicker)bindable).Step = true;
            ((NumbersPicker)bindable).SetItemsource();
        });

        public static readonly BindableProperty DigitsProperty = BindableProperty.Create(nameof(Digits), typeof(int), typeof(NumbersPicker), 1, BindingMode.OneWay, null, (bindable, oldValue, newValue) =>
        {
        });

        public float Minimum
        {
            get { return (float)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public float Maximum
        {
            get { return (float)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public float StepValue
        {
            get { return (float)GetValue(StepValueProperty); }
            set { SetValue(StepValueProperty, value); }
        }

        public int Digits
        {
            get { return (int)GetValue(DigitsProperty); }
            set { SetValue(DigitsProperty, value); }
        }

        private ObservableCollection<float> NumbersList { get; set; }

        private bool Min { get; set; }

        private bool Max { get; set; }

        private bool Step { get; set; }

        public NumbersPicker()
        {
            Focused += NumbersPicker_Focused;
            Unfocused += NumbersPicker_Unfocused;
            NumbersList = NumbersList ?? new ObservableCollection<float>();
            SetItemsource();
            IsTabStop = false;
        }

        public void SetItemsource()
        {
            NumbersList.Clear();
            // If StepValue is zero or negative, the loop never runs and the list stays empty, so
            // the Maximum append below is skipped too. A Minimum above Maximum gives the same
            // empty result. Example: 0 to 1 by 0.3 with Digits 1 yields 0, 0.3, 0.6, 0.9.
            for (float a = Minimum; StepValue > 0 && a <= Maximum; a += StepValue)
            {
                // Rounding to Digits decimals hides the float drift that builds up from the
                // repeated additions. Math.Round throws if Digits is outside 0 to 15.
                float b = (float)Math.Round(a, Digits);
                NumbersList.Add(b);
            }
            // Adds Maximum when the steps do not land on it exactly, so in the example above 1
            // follows 0.9.
            if (NumbersList.Count > 0 && NumbersList.Last() < Maximum)
            {
                NumbersList.Add(Maximum);
            }
            ItemsSource = NumbersList;
        }

        private void NumbersPicker_Focused(object sender, FocusEventArgs e)
        {
        }

        private void NumbersPicker_Unfocused(object sender, FocusEventArgs e)
        {
        }
    }
}
