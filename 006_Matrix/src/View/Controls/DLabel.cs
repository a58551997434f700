/*
 * Subclasses the Xamarin.Forms Label to add a boolean bindable property that defaults to true and
 * binds two-way by default. Nothing in this class reads the flag, and property-change
 * notifications pass straight through to Label.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    public class DLabel : Label
    {
        public bool AutoResizeFontSize
        {
            get => (bool)GetValue(AutoResizeFontSizeProperty);
            set => SetValue(AutoResizeFontSizeProperty, value);
        }

        /// <summary>
        /// Two-way default mode lets a bound source receive changes made on the control. The change
        /// callback is empty, so a new value is only stored.
        /// </summary>
        public static readonly BindableProperty AutoResizeFontSizeProperty = BindableProperty.Create(
            propertyName: "AutoResizeFontSize",
            returnType: typeof(bool),
            declaringType: typeof(DLabel),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
            {
            });

        public DLabel() : base()
        {
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
        }
    }
}
