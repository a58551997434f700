// Stand-in for Syncfusion SfNumericUpDown (Syncfusion.SfNumericUpDown.XForms): an entry between down and up buttons that step Value within Minimum..Maximum.
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfNumericUpDown.XForms
{
    public enum SpinButtonAlignment { Right, Left, Both }

    public class SfNumericUpDown : ContentView
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(SfNumericUpDown), 0d, BindingMode.TwoWay,
            coerceValue: (b, v) => ((SfNumericUpDown)b).Clamp((double)v));
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfNumericUpDown), double.MinValue);
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfNumericUpDown), double.MaxValue);
        public static readonly BindableProperty StepValueProperty = BindableProperty.Create(nameof(StepValue), typeof(double), typeof(SfNumericUpDown), 1d);
        public static readonly BindableProperty AutoReverseProperty = BindableProperty.Create(nameof(AutoReverse), typeof(bool), typeof(SfNumericUpDown), false);
        public static readonly BindableProperty SpinButtonAlignmentProperty = BindableProperty.Create(nameof(SpinButtonAlignment), typeof(SpinButtonAlignment), typeof(SfNumericUpDown), SpinButtonAlignment.Right);
        public static readonly BindableProperty TextAlignmentProperty = BindableProperty.Create(nameof(TextAlignment), typeof(TextAlignment), typeof(SfNumericUpDown), TextAlignment.Start);
        public static readonly BindableProperty UpDownButtonColorProperty = BindableProperty.Create(nameof(UpDownButtonColor), typeof(Color), typeof(SfNumericUpDown), Color.Default);

        public SfNumericUpDown()
        {
            var entry = new Entry { Keyboard = Keyboard.Numeric, HorizontalOptions = LayoutOptions.FillAndExpand };
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Value), source: this));
            entry.SetBinding(Entry.HorizontalTextAlignmentProperty, new Binding(nameof(TextAlignment), source: this));
            entry.Completed += (s, e) => { if (double.TryParse(entry.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var v)) Value = v; };
            // SpinButtonAlignment is stored but never read, so the minus button is always left of
            // the entry and the plus button right. Syncfusion's control places both buttons by
            // this setting, on the right by default.
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { Spin("-", -1), entry, Spin("+", 1) } };
        }

        Button Spin(string text, int direction)
        {
            var button = new Button { Text = text, Command = new Command(() => Step(direction)) };
            button.SetBinding(Button.TextColorProperty, new Binding(nameof(UpDownButtonColor), source: this));
            return button;
        }

        void Step(int direction)
        {
            var next = Value + direction * StepValue;
            if (AutoReverse && next > Maximum) next = Minimum;
            else if (AutoReverse && next < Minimum) next = Maximum;
            Value = next;
        }

        double Clamp(double value) => value < Minimum ? Minimum : value > Maximum ? Maximum : value;

        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double StepValue { get => (double)GetValue(StepValueProperty); set => SetValue(StepValueProperty, value); }
        public bool AutoReverse { get => (bool)GetValue(AutoReverseProperty); set => SetValue(AutoReverseProperty, value); }
        public SpinButtonAlignment SpinButtonAlignment { get => (SpinButtonAlignment)GetValue(SpinButtonAlignmentProperty); set => SetValue(SpinButtonAlignmentProperty, value); }
        public TextAlignment TextAlignment { get => (TextAlignment)GetValue(TextAlignmentProperty); set => SetValue(TextAlignmentProperty, value); }
        public Color UpDownButtonColor { get => (Color)GetValue(UpDownButtonColorProperty); set => SetValue(UpDownButtonColorProperty, value); }
    }
}
