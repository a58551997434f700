/*
 * Replaces the stock UWP list highlight for CustomListView by swapping templates. The native
 * foreground and focus brushes are made transparent. On each selection, the chosen row's cell gets
 * its View from SelectedItemTemplate, and the previously chosen row gets a View rebuilt from its
 * ItemTemplate. LastViewItem carries the previous row from one selection to the next, and
 * GetViewCell maps a native ListViewItem back to its Forms ViewCell.
 */
using System.Linq;
using Matrix.View.Controls;
using Windows.UI;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using ListViewRenderer = Xamarin.Forms.Platform.UWP.ListViewRenderer;

[assembly: Xamarin.Forms.Platform.UWP.ExportRenderer(typeof(Matrix.View.Controls.CustomListView), typeof(Matrix.UWP.Renderers.CustomListViewRenderer))]
namespace Matrix.UWP.Renderers
{
    public class CustomListViewRenderer : ListViewRenderer
    {
        /// <summary>
        /// Native container of the row that last received the selected template. It is null until a
        /// selection has been applied and changes only when a matching cell was found.
        /// </summary>
        private ListViewItem _lastViewItem;

        public ListViewItem LastViewItem
        {
            get => _lastViewItem;
            set
            {
                if (value == _lastViewItem) return;

                _lastViewItem = value;
            }
        }

        public CustomListViewRenderer()
        {
            FocusVisualPrimaryBrush = new SolidColorBrush(Colors.Transparent);
            FocusVisualSecondaryBrush = new SolidColorBrush(Colors.Transparent);
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.UWP.ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Detach from the old element so a reused renderer stops reacting to selections of
                // a list it no longer shows.
                e.OldElement.ItemSelected -= NativeListView_ItemSelected;
            }

            if (e.NewElement != null)
            {
                Element.ItemSelected += NativeListView_ItemSelected;

                // Disable the native selection highlights
                List.Foreground = new SolidColorBrush(Colors.Transparent);
                List.FocusVisualPrimaryBrush = new SolidColorBrush(Colors.Transparent);
                List.FocusVisualSecondaryBrush = new SolidColorBrush(Colors.Transparent);
            }
        }

        private void NativeListView_ItemSelected(object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            if (LastViewItem != null)
            {
                // Restore the original DataTemplate of the last selected ViewCell
                var lastViewCell = GetViewCell(LastViewItem);
                if (lastViewCell != null && Element is CustomListView customListView)
                {
                    var itemTemplate = customListView.ItemTemplate;
                    // When ItemTemplate is a selector, the concrete template is picked from the
                    // row's bound data, so the row gets back the template that fits its own item.
                    if (itemTemplate is Xamarin.Forms.DataTemplateSelector selector)
                        itemTemplate = selector.SelectTemplate(LastViewItem.Content, customListView);
                    // A new ViewCell is created only to borrow its View; the existing cell stays
                    // in place and just receives new content.
                    if (itemTemplate?.CreateContent() is Xamarin.Forms.ViewCell originalTemplate)
                        lastViewCell.View = originalTemplate.View;
                }
            }

            // Find the ViewCell corresponding to the selected item
            var selectedItem = (List as ItemsControl)?.ItemsPanelRoot?.Children
                                   .Where(element => element is ListViewItem listViewItem && listViewItem.Content == e.SelectedItem)
                                   .FirstOrDefault() as ListViewItem;

            // Only containers in the items panel are searched, matched by reference to the
            // selected data item. If none matches, nothing is applied and LastViewItem keeps its
            // old value, so that row is restored again on the next selection.
            if (selectedItem != null)
            {
                // Change the foreground color of the selected item to transparent (disable the native selection highlights)
                selectedItem.Foreground = new SolidColorBrush(Colors.Transparent);
                selectedItem.FocusVisualPrimaryBrush = new SolidColorBrush(Colors.Transparent);
                selectedItem.FocusVisualSecondaryBrush = new SolidColorBrush(Colors.Transparent);

                // Apply the SelectedItemTemplate to the selected item
                var viewCell = GetViewCell(selectedItem);
                if (viewCell != null)
                {
                    // Requires Element to be a CustomListView whose SelectedItemTemplate produces
                    // a ViewCell.
                    var view = (Element as CustomListView).SelectedItemTemplate.CreateContent() as Xamarin.Forms.ViewCell;
                    viewCell.View = view.View;
                    LastViewItem = selectedItem;
                }
            }
        }

        // Helper method to get the ViewCell from a ListViewItem
        private Xamarin.Forms.ViewCell GetViewCell(ListViewItem listViewItem)
        {
            // Get the Xamarin.Forms.ViewCell from the ListViewItem's content template
            if (listViewItem == null) return null;

            Xamarin.Forms.ViewCell viewCell = null;

            // Returns null unless the container's template root is a CellControl wrapping a
            // ViewCell, for example for a row whose cell is of another kind.
            if (listViewItem.ContentTemplateRoot is Xamarin.Forms.Platform.UWP.CellControl cellControl)
            {
                if (cellControl.Cell is Xamarin.Forms.ViewCell formsViewCell)
                {
                    viewCell = formsViewCell;
                }
            }
            return viewCell;
        }
    }
}
