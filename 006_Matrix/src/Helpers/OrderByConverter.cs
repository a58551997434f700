/*
 * Sorts a bound collection and wraps it in a new collection for display. Users are sorted by Name,
 * structure sets by ZIndex descending, the other model types by ZIndex ascending, and user
 * contacts by ContactName into an ObservableCollection. Each type check runs in turn, so the last
 * check that matches sets the result.
 */
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Cell = Matrix.Shared.Models.Cell;
using Grid = Matrix.Shared.Models.Grid;
using Style = Matrix.Shared.Models.Style;

namespace Matrix.Helpers
{
    public class OrderByConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object retList = null;

            // These are separate if statements, not else-ifs. If a value matched several checks,
            // the later match would overwrite the earlier result.
            if (value is System.Collections.Generic.IEnumerable<User> users)
            {
                retList = new TableSource<User>(users.OrderBy(i => i.Name));
            }

            if (value is System.Collections.Generic.IEnumerable<StructureSet> structureSets)
            {
                retList = new TableSource<StructureSet>(structureSets.OrderByDescending(i => i.ZIndex));
            }
            
            if (value is System.Collections.Generic.IEnumerable<Structure> structures)
            {
                retList = new TableSource<Structure>(structures.OrderBy(i => i.ZIndex));
            }

            if (value is System.Collections.Generic.IEnumerable<Grid> grids)
            {
                retList = new TableSource<Grid>(grids.OrderBy(i => i.ZIndex));
            }

            if (value is System.Collections.Generic.IEnumerable<Cell> cells)
            {
                retList = new TableSource<Cell>(cells.OrderBy(c => c.ZIndex));
            }

            if (value is System.Collections.Generic.IEnumerable<ExecutionPlugin> workItems)
            {
                retList = new TableSource<ExecutionPlugin>(workItems.OrderBy(i => i.ZIndex));
            }

            if (value is System.Collections.Generic.IEnumerable<Style> styles)
            {
                retList = new TableSource<Style>(styles.OrderBy(i => i.ZIndex));
            }

            if (value is System.Collections.Generic.IEnumerable<UserContact> appUserContacts)
            {
                retList = new ObservableCollection<UserContact>(appUserContacts.OrderBy(i => i.ContactName));
            }

            // A null value, or a value of none of these types, gives null.
            return retList;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The sorted collection is handed back as it is; the original order is not restored.
            return value;
        }
    }
}
