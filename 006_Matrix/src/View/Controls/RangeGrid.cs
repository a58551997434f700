/*
 * Flags whether this Grid's width or height fits within a limit. On each resize, the handler reads
 * the dimension chosen by CalculateBy (Width by default), compares it with RangeValue and stores
 * the result in IsInRange, which bindings can read to switch the layout.
 */
using System;

namespace Matrix.View.Controls
{
    public class RangeGrid:Xamarin.Forms.Grid
    {
        
        public RangeGrid()
        {
            // IsInRange is recomputed only here, on a size change. Because the change callbacks of
            // RangeValue and CalculateBy are empty, setting either one later has no effect until
            // the next resize.
            this.SizeChanged += RangeGrid_SizeChanged;
        }

        private void RangeGrid_SizeChanged(object sender, EventArgs e)
        {
            var valueToCompare = CalculateBy == CalculateByEnum.Height ? this.Height : this.Width;
            // The test is inclusive: with RangeValue 600, a width of 600 gives true and 601 gives
            // false. With the default RangeValue of 0, any positive size gives false.
            IsInRange = valueToCompare <= RangeValue;
        }
        public enum CalculateByEnum
        {
            Height,Width
        }
        public static readonly Xamarin.Forms.BindableProperty CalculateByProperty =
            Xamarin.Forms.BindableProperty.Create(
                propertyName: "CalculateBy",
                returnType: typeof(CalculateByEnum),
                declaringType: typeof(RangeGrid),
                defaultValue: CalculateByEnum.Width,
                defaultBindingMode: Xamarin.Forms.BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
                {
                });

        public CalculateByEnum CalculateBy
        {
            get { return (CalculateByEnum)GetValue(CalculateByProperty); }
            set { SetValue(CalculateByProperty, value); }
        }

        public static readonly Xamarin.Forms.BindableProperty RangeValueProperty =
            Xamarin.Forms.BindableProperty.Create(
                propertyName: "RangeValue",
                returnType: typeof(double),
                declaringType: typeof(RangeGrid),
                defaultValue: Convert.ToDouble(0),
                defaultBindingMode: Xamarin.Forms.BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
                {
                });

        public double RangeValue
        {
            get { return Convert.ToDouble(GetValue(RangeValueProperty)); }
            set { SetValue(RangeValueProperty, value); }
        }
        public static readonly Xamarin.Forms.BindableProperty IsInRangeProperty =
            Xamarin.Forms.BindableProperty.Create(
                propertyName: "IsInRange",
                returnType: typeof(bool),
                declaringType: typeof(RangeGrid),
                defaultValue: Convert.ToBoolean(false),
                defaultBindingMode: Xamarin.Forms.BindingMode.TwoWay, propertyChanged: (bindable, oldValue, newValue) =>
                {
                });

        public bool IsInRange
        {
            get { return Convert.ToBoolean(GetValue(IsInRangeProperty)); }
            // Only the resize handler writes this from code. The default TwoWay mode also pushes
            // the computed flag back to a bound source.
            private set { SetValue(IsInRangeProperty, value); }
        }
    }
}
