using Matrix.Shared.ViewModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    /// <summary>
    /// Links a view model's Current item to a selected index. Convert returns the position of
    /// Current in Items. ConvertBack treats the parameter as a dotted property path from
    /// AppViewModel.App, follows it to the target view model, and hands it the item at the bound
    /// index. Dynamic typing resolves Items, Current and SelectCurrent at run time.
    /// </summary>
    internal class IndexFromCurretConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            dynamic vm = value;
            if (!(vm is ViewModelBase)) return null;
            var items = vm.Items as IList;
            if (items == null) return null;
            // IndexOf returns -1 when Current is null or not in the list.
            return items.IndexOf(vm.Current);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter == null) return 0;

            string[] split = parameter.ToString().Split('.');
            if(split.Length <1) return 0;


            dynamic vm = AppViewModel.App;
            // For "StructureViewModel.VMGrids" this walks App.StructureViewModel and then its
            // VMGrids; GetProperty returns null for an unknown name, so a bad segment makes
            // GetValue throw.
            foreach (var item in split)
            {
                vm = vm.GetType().GetProperty(item).GetValue(vm);
            }

            if (!(vm is ViewModelBase)) return 0;
            var items = vm.Items as IList;
            if (items == null || items.Count == 0) return 0;
            // The value must be a boxed int inside the list's range.
            var selected = items[(int)value];
            // The selected item is returned, not the index.
            vm.SelectCurrent(selected); 
            return selected;
        }
    }
}
