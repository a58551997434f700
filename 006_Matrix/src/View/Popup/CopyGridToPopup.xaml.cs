/*
 * Shows the given targets in a list, narrows them by a case-insensitive name search when they are
 * StructureSet items, and closes the popup with the selected item on done or null on cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Matrix.Shared.Models;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class CopyGridToPopup : Controls.MatrixPopup
    {
        private IEnumerable<object> originalTargets { get; }
        public CopyGridToPopup(IEnumerable<object> targets)
        {
            originalTargets = targets;
            InitializeComponent();
            // The list gets its own copy, so later filtering never alters originalTargets.
            StructuresListView.ItemsSource = new List<object>(originalTargets);
        }
        private void UpSearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            IEnumerable<object> filteredTargets = new List<object>(originalTargets);
            // Only StructureSet sequences are filtered; any other target type stays fully listed
            // whatever is typed.
            if (originalTargets is IEnumerable<StructureSet> structureSets)
            {
                // Matches anywhere in the name; typing "ab" keeps both "Cabin" and "ABC".
                var fl = structureSets.Where(element => element.Name.IndexOf(e.NewTextValue, StringComparison.CurrentCultureIgnoreCase) >= 0);
                if (fl != null)
                {
                    filteredTargets = fl;
                }
            }
            StructuresListView.ItemsSource = filteredTargets;
        }
        private void DoneReactiveLayout_Tapped(object sender, EventArgs e)
        {
            var selectedStructureSet = StructuresListView.SelectedItem;
            // If nothing is selected this passes null, the same result as cancel.
            Dismiss(selectedStructureSet);
        }
        private void CancelReactiveLayout_Tapped(object sender, EventArgs e)
        {
            Dismiss(null);
        }
    }
}
