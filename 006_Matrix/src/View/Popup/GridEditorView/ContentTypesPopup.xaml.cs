/*
 * Lets the user pick a content type from a list built from App.IControlsInfo. The constructor
 * builds the list once, keeps it, and preselects the entry whose Value equals the given type.
 * Search filters that kept list by display name, and selecting a disabled entry is vetoed. Done
 * dismisses with the chosen Value, Cancel with null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using Matrix.Helpers;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;

namespace Matrix.View.Popup.GridEditorView
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ContentTypesPopup : Matrix.View.Controls.MatrixPopup
	{
        /// <summary>
        /// Full unfiltered list, so each search starts from every item rather than from the
        /// previous results.
        /// </summary>
        IEnumerable<IControlInfoItem> controlListItemsSource { get; set; }
        

        public ContentTypesPopup(string selectedContentType, bool canShowSpecialTypes)
		{
			InitializeComponent();
            controlListItemsSource = getItemsSource(canShowSpecialTypes);
            if (controlListItemsSource != null)
            {
                IControlsListView.ItemsSource = controlListItemsSource;
                // Matches on Value (the dictionary key), not on the display name; no match leaves
                // nothing selected.
                var selectedItem = controlListItemsSource.FirstOrDefault(element => element.Value == selectedContentType);
                IControlsListView.SelectedItem = selectedItem;
            }                
		}
        IEnumerable<IControlInfoItem> getItemsSource(bool canGetSpecialTypes = true)
        {
            var id = new List<IControlInfoItem>();
            TranslateConverter translator = new TranslateConverter();
            // Ordering puts the entry whose Key is "TextImage" first (sort key 0), then every
            // other entry by translated Name.
            var uiItems = App.IControlsInfo.Select(kvp => new IControlInfoItem()
            {
                Name = translator.Convert(kvp.Value?.ShortName, null, null, null) as string,
                Key = kvp.Value?.ShortName,
                Value = kvp.Key,
                ControlImage = $"ControlsImages.{kvp.Value?.ShortName}.png",
                IsEnabled = true
            }).OrderBy(item => item.Key == "TextImage" ? 0:1)
                .ThenBy(item => item.Name);
            
                id = uiItems.ToList();
            // Entries not in the resource list stay visible but are marked disabled, and
            // SelectionChanging blocks choosing them.
            if (!canGetSpecialTypes)
            {
                // If the resource is not an IEnumerable<object>, no entry is disabled.
                var nonSpecialIControlTypes = Application.Current.Resources["NonSpecialIControlsList"] as IEnumerable<object>;
                if(nonSpecialIControlTypes != null)
                   id.ForEach(s => { if (!nonSpecialIControlTypes.Contains(s.Value)) s.IsEnabled = false; });
            }
            return id;
        }

        void SearchBar_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Case-insensitive substring match; empty text matches every item, because IndexOf
            // returns 0 for an empty string.
            IEnumerable<IControlInfoItem> searchedList = controlListItemsSource?.Where(element => element.Name.IndexOf(e.NewTextValue, StringComparison.CurrentCultureIgnoreCase) >= 0);
            
            IControlsListView.ItemsSource = searchedList;


            SearchErrorInfoView.IsVisible = searchedList == null || !searchedList.Any();
        }
        void CancelReactiveLayout_Tapped(object sender, EventArgs e)
        {
            Dismiss(null);
        }
        void DoneReactiveLayout_Tapped(object sender, EventArgs e)
        {
            // With nothing selected, Done leaves the popup open.
            if (!(IControlsListView.SelectedItem is IControlInfoItem item))
                return;
            
            string selectedType = item.Value;

            Dismiss(selectedType);
        }

        private void IControlsListView_SelectionChanging(object sender, ItemSelectionChangingEventArgs e)
        {
            if (!(e.AddedItems.LastOrDefault() is IControlInfoItem item))
                return;

            e.Cancel = !item.IsEnabled;
        }
    }
}
