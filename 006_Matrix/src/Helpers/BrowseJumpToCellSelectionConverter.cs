using Matrix.Shared.Models;
using Matrix.Shared.Plugins.Jump;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Matrix.Helpers
{
    public class BrowseJumpToCellSelectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool result = false;

            // Anything other than this collection paired with a View yields false.
            if (value is ObservableCollection<BrowsingSummaryInfo> jumpingBag
                && parameter is Xamarin.Forms.View iteredControl)
            {
                // La cella container che ho in provision piena 
                var iteredContainer = iteredControl.BindingContext as CellContainer;

                if (iteredContainer == null)
                    return result;

                // Se è presente un SelectedCellId nella jumpingBag
                // che corrisponde all'Id contenuto nella cella 
                // del container lascio true altrimenti false
                if (jumpingBag != null && jumpingBag.Any(element => element.SelectedCellId == iteredContainer.ID))
                {
                    result = true;
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
