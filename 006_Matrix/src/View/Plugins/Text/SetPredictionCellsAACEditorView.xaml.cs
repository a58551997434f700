/*
 * Popup editor that keeps two multi-select pickers in sync with the persona and verbal tense lists
 * on a TextPluginConfigurationViewModel's CurrentValue. Setting the binding context seeds both
 * pickers from the stored lists, and each selection change then rebuilds the matching list. Other
 * binding context types are ignored.
 */
using Matrix.Shared.Plugins.Text;
using Rg.Plugins.Popup.Pages;
using Syncfusion.DataSource.Extensions;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Text
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetPredictionCellsAACEditorView : PopupPage
    {
        public SetPredictionCellsAACEditorView()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var vm = BindingContext as TextPluginConfigurationViewModel;
            if (vm != null)
            {
                // New object lists are built here, so each picker holds a copy rather than the
                // view model's own string lists.
                PersonasPicker.SelectedItems = new List<object>(vm.CurrentValue.SelectedPersonas);
                VerbalTensesPicker.SelectedItems = new List<object>(vm.CurrentValue.SelectedVerbalTenses);
            }
        }

        private void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = BindingContext as TextPluginConfigurationViewModel;
            if (vm != null)
            {
                // Rebuilds the verbal tense list from scratch, so it always mirrors the current
                // selection; clearing the selection leaves an empty list, not null.
                vm.CurrentValue.SelectedVerbalTenses = new List<string>();
                // Each item is stored by its ToString() value.
                e.CurrentSelection.ForEach(x => vm.CurrentValue.SelectedVerbalTenses.Add(x.ToString()));
            }
        }

        private void PersonasPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = BindingContext as TextPluginConfigurationViewModel;
            if (vm != null)
            {
                vm.CurrentValue.SelectedPersonas = new List<string>();
                e.CurrentSelection.ForEach(x => vm.CurrentValue.SelectedPersonas.Add(x.ToString()));
            }
        }
    }
}
