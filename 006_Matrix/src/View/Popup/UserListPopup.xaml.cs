/*
 * Shows the given targets in a list, narrows them by name as the search text changes, and
 * dismisses with the selected item, or with null on cancel. Narrowing happens only when the
 * targets are a sequence of User. Other sequences always stay fully listed.
 */
using Matrix.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    /// <summary>
    /// A popup for selecting users from a list of targets.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserListPopup : Controls.MatrixPopup
    {
        private IEnumerable<object> originalTargets { get; }

        public UserListPopup(IEnumerable<object> targets)
        {
            originalTargets = targets;

            InitializeComponent();          

            UsersListView.ItemsSource = new List<object>(originalTargets);
        }

        private void UpSearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            IEnumerable<object> filteredTargets = new List<object>(originalTargets);

            // Matches when the underlying sequence holds User objects, for example a List<User>
            // passed in as IEnumerable<object>.
            if (originalTargets is IEnumerable<User> typedTargets)
            {
                // The match ignores case. Empty search text matches every user, because IndexOf of
                // an empty string returns 0.
                if (typedTargets.Where(element => element.Name.IndexOf(e.NewTextValue, StringComparison.CurrentCultureIgnoreCase) >= 0) is IEnumerable<User> matchedTargets)
                {
                    filteredTargets = matchedTargets;
                }
            }

            UsersListView.ItemsSource = filteredTargets;
        }

        private void DoneReactiveLayout_Tapped(object sender, EventArgs e)
        {
            object selectedTarget = UsersListView.SelectedItem;
            Dismiss(selectedTarget);           
        }

        private void CancelReactiveLayout_Tapped(object sender, EventArgs e)
        {
            // Null tells the caller that nothing was chosen.
            Dismiss(null);
        }
    }
}
