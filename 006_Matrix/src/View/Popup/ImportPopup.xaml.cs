/*
 * A popup page that steps the user through panels in order: choosing a set hides the set panel and
 * shows the structure panel, and choosing a structure hides that and shows the grid panel. Each
 * flag makes its step run once.
 */
using Matrix.View.Controls;
using Matrix.View.Popup;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Contracts;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Interfaces;

using Rg.Plugins.Popup.Pages;

namespace Matrix.View.Popup
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ImportPopup : PopupPage, IView
    {
        /*props*/
        public Action OnCloseAction { get; set; }

        /*fields*/
        bool IsSetSelected;
        bool IsStructureSelected;

        /*methods*/
        void SelectSetButtonClicked(object sender, EventArgs e)
        {
            // The flag is never cleared here, so repeated clicks change nothing.
            if (!IsSetSelected)
            {
                SelectSet.IsVisible = false;
                SelectStructure.IsVisible = true;
                IsSetSelected = true;
            }
        }
        void SelectStructureButtonClicked(object sender, EventArgs e)
        {
            // This does not check IsSetSelected; the order comes only from which panel is visible.
            if (!IsStructureSelected)
            {
                SelectStructure.IsVisible = false;
                SelectGrid.IsVisible = true;
                IsStructureSelected = true;
            }
        }

		ButtonCommandExtension DoneButton;
		SwapLayout Lists;
		DListView StructuresList;
		DListView GridssList;
		StackLayout SelectSet;
		DListView CollectionsList;
		StackLayout SelectStructure;
		DListView StructuresList1;
		StackLayout SelectGrid;
		DListView GridsList;

		/// <summary>
		/// Reads and writes BindingContext directly, so setting it rebinds the page.
		/// </summary>
		public object Context
		{
			get
			{
				return BindingContext;
			}
			set
			{
				BindingContext = value;
			}
		}
    }
}
