/*
 * Flags whether the view's current width or height is at most RangeValue. IsInRange is worked out
 * again only when SizeChanged fires, so changing RangeValue or CalculateBy alone does not update
 * it until the next resize. For example, with Width, RangeValue 400 and a width of 360, IsInRange
 * becomes true; at 420 it becomes false.
 */
using System;
using Xamarin.Forms;

namespace Matrix.View.Controls;

public class RangeContentView : ContentView
{
    /// <summary>
    /// Chooses which dimension is compared with RangeValue.
    /// </summary>
    public enum CalculateByEnum
    {
        Height,
        Width
    }

    #region Properties

        public CalculateByEnum CalculateBy
        {
            get => (CalculateByEnum) GetValue(CalculateByProperty);
            set => SetValue(CalculateByProperty, value);
        }
        public static readonly BindableProperty CalculateByProperty = BindableProperty.Create(nameof(CalculateBy), typeof(CalculateByEnum),
            typeof(RangeContentView), CalculateByEnum.Width, BindingMode.OneWay);

        public double RangeValue
        {
            get => (double) GetValue(RangeValueProperty);
            set => SetValue(RangeValueProperty, value);
        }
        /// <summary>
        /// With the default of 0, IsInRange stays false for any positive size.
        /// </summary>
        public static readonly BindableProperty RangeValueProperty = BindableProperty.Create(nameof(RangeValue), typeof(double),
            typeof(RangeContentView), 0.0, BindingMode.OneWay);

        /// <summary>
        /// Read-only from outside, so bindings can observe it but only the size handler sets it.
        /// </summary>
        public bool IsInRange
        {
            get => (bool) GetValue(IsInRangeProperty);
            private set => SetValue(IsInRangeProperty, value);
        }
        public static readonly BindableProperty IsInRangeProperty = BindableProperty.Create(nameof(IsInRange), typeof(bool),
            typeof(RangeContentView), false, BindingMode.OneWay);
    #endregion

    public RangeContentView()
    {
        this.SizeChanged += RangeContentView_SizeChanged;
    }

    private void RangeContentView_SizeChanged(object sender, EventArgs e)
    {
        var currentValue = CalculateBy == CalculateByEnum.Height ? this.Height : this.Width;
        // The comparison is inclusive: a size equal to RangeValue counts as in range.
        IsInRange = currentValue <= RangeValue;    
    }
}
