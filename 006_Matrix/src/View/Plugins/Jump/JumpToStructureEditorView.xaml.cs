/*
 * Popup page whose search bar replaces the structures list's items with a search result built from
 * the current items and the binding context's available structure sets.
 */
using Matrix.Shared.Plugins.Jump;
using Matrix.Shared.Extensions;
using Matrix.Shared.Interfaces;
using Matrix.View.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

namespace Matrix.View.Plugins.Jump
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class JumpToStructureEditorView : PopupPage, IView
    {
        public JumpToStructureEditorView()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Reads and writes BindingContext directly, so setting Context rebinds the page's XAML
        /// bindings.
        /// </summary>
        public object Context { get => BindingContext; set => BindingContext = value; }

        public Action OnCloseAction { get; set; }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            var context = BindingContext as JumpPluginConfigurationViewModel;

            // When the binding context is any other type, the list is left unchanged.
            if (context != null)
                StructuresList.ItemsSource = ((IEnumerable<object>)StructuresList.ItemsSource).ToList().GetSearchResultByName<object>(UpSearchBar.Text, context?.AvailableStructureSets);
        }

    }
}
