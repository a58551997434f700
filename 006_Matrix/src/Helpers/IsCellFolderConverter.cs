using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    /// <summary>
    /// Returns false only for the "BrowseCells" work item when the current cell container holds
    /// more than one cell, and true for everything else, including values that are not a
    /// PluginWorkItem.
    /// </summary>
    public class IsCellFolderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool res = true;
            
            PluginWorkItem item = value as PluginWorkItem;
            if (item != null && item.Name == "BrowseCells")
            {
                // With zero or one cell the result stays true; with two or more it becomes false.
                res = AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.Items.Count <= 1;
            }

            return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
