using Autofac;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Interfaces;
using Syncfusion.XForms.ComboBox;
using System;
using System.Linq;

namespace Matrix.View.Plugins.Jump
{
    public partial class JumpToGridEditorView : PopupPage, IView
    {

        private static DataTemplate CreateUpdateTemplate()
        {
            return new DataTemplate(() =>
            {
                StackLayout layout = new StackLayout { Orientation = StackOrientation.Horizontal };

                var Label = new Label();
                Label.Text = "ADD NEW WORD";
                Label.FontSize = 14;
                Label.TextColor = Color.Gray;
                Label.VerticalTextAlignment = TextAlignment.Center;
                layout.Margin = new Thickness(5, 10, 0, 10);
                layout.Spacing = 10;
                layout.Children.Add(Label);
                return layout;
            });
        }

        private void SfComboBox_QueryItems(object sender, MapProperties.QueryItemsEventArgs e)
        {
            // Empty input leaves e.Items untouched.
            if (e.Text.Length > 0)
            {
                string enteredText = e.Text;
                // A copy of ValidItems, so the Insert below leaves the view model's list as it is.
                e.Items = (this.BindingContext as JumpToGridEditorViewModel).ValidItems.ToList();
                // Offers to add the typed text only when ValidItems does not already hold that
                // exact string.
                if (enteredText != null && !e.Items.Contains(enteredText))
                {
                    // Inserting at index 0 puts the add-word entry above every match.
                    e.Items.Insert(0, $" ADD  NEW  WORD : {enteredText}, ");
                }
            }
        }

    }

    public class WordValueConverter : MultiValueConverter
    {
        #region GetGroupCount
        public static int GetGroupCount(object collection, string groupName)
        {
            int count = 0;
            //Refelection is used as the source may be anonymous type
            var grouped = getPropValue(collection, groupName) as System.Collections.IEnumerable;
            if (grouped != null)
            {
                //Take first element since we need only the count of inner elements
#pragma warning disable
                var names = getPropValue(grouped.Cast<object>().FirstOrDefault(), "Names") as System.Collections.ICollection;
                // Counts only the Names of the first group; no groups or no Names property gives
                // 0.
                count = names?.Count ?? 0;
#pragma warning restore
            }
            return count;
        }
        #endregion

        #region Private Methods
        private static object getPropValue(object theobject, string propName)
        {
            // Returns null when the object is null or lacks the property, so callers need not
            // check either case.
            return theobject?.GetType().GetProperty(propName)?.GetValue(theobject, null);
        }

        protected override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
           
            // values[0] is the item bound through "."; a non-WordDTO item, such as the inserted
            // add-word string, is shown as it is.
            var obj = values[0] as WordDTO;
            return obj?.Value ?? values[0];

        }
        #endregion
    }
}
