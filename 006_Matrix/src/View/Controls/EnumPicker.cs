using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    /// <summary>

    /// Enum picker implementation. This class inheriets from Xamarn.Forms.Picker. For 
    /// using it, include the "using Matrix.View.Controls" reference, include the namespace on the xaml and declare as:
    /// <local:EnumPicker EnumSource="{Binding selected_items_view_mode, Mode=TwoWay}" SelectedItem="{Binding selected_value}"/>
    /// </summary>

    public class EnumPicker : Picker
    {
        /// <summary>
        /// Subscribed here so a selection made in the picker's own list is pushed back to
        /// SelectedItem.
        /// </summary>
        public EnumPicker()
            : base()
        {
            this.SelectedIndexChanged += OnSelectedIndexChanged;
        }

        public static BindableProperty EnumSourceProperty = BindableProperty.Create(
            "EnumSource", typeof(object), typeof(EnumPicker), default(Type), BindingMode.OneWay,
            propertyChanged: new BindableProperty.BindingPropertyChangedDelegate(OnEnumSourceChanged));

        public static BindableProperty SelectedItemProperty = BindableProperty.Create(
            "SelectedItem", typeof(object), typeof(EnumPicker), default(object), BindingMode.TwoWay,
            propertyChanged: new BindableProperty.BindingPropertyChangedDelegate(OnSelectedItemChanged));

        public System.Enum EnumSource
        {
            get { return (System.Enum)GetValue(EnumSourceProperty); }
            set { SetValue(EnumSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        private static void OnEnumSourceChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var picker = bindable as EnumPicker;
            if (picker == null) return;
            // A null enum value adds nothing, and names already listed stay.
            if (newvalue == null) return;

            // Binding a different enum type replaces the listed names with that type's names.
            var names = Enum.GetNames(newvalue.GetType());
            if (!picker.Items.SequenceEqual(names)) picker.Items.Clear();
            foreach (var enumItem in names.Where(item => !picker.Items.Contains(item)))
                picker.Items.Add(enumItem);
        }

        private static void OnSelectedItemChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var picker = bindable as EnumPicker;
            // A null value or one equal to the current value leaves SelectedIndex alone, which
            // also ends the loop when OnSelectedIndexChanged writes SelectedItem back.
            if (newvalue == null || (oldvalue != null && oldvalue.Equals(newvalue))) return;
            if (picker == null) return;

            // The index into Enum.GetValues has to line up with the index into Items, which is
            // filled from Enum.GetNames in the same declared order.
            var items = Enum.GetValues(newvalue.GetType()).Cast<object>().Select(item => item).ToList();
            // A value of another enum type, or one not declared, gives IndexOf -1, which clears
            // the selection.
            picker.SelectedIndex = items.IndexOf(newvalue);
        }

        private void OnSelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            var picker = sender as EnumPicker;

            // Stops a cleared selection (-1), an index past the listed names or a null EnumSource
            // from reading the value list.
            if (picker == null || EnumSource == null || SelectedIndex < 0 || SelectedIndex > Items?.Count - 1)
                return;

            // The values come from EnumSource's type, so EnumSource must be set before the user
            // can pick; the index maps straight onto that type's declared values.
            List<object> items = Enum.GetValues(
                EnumSource.GetType()).Cast<object>().Select(item => item).ToList();
            picker.SelectedItem = items[SelectedIndex];
        }
    }
}
