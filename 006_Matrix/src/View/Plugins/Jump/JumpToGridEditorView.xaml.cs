/*
 * Xamarin.Forms view for the jump plugin's grid editor. It exposes its binding context as Context
 * and filters whichever of its two lists is visible whenever the search bar text changes, passing
 * the view model's full grids or structure sets along with the text.
 */
using System.Linq;
using Matrix.Shared.Extensions;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Plugins.Jump;
using Matrix.View.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Jump
{
    /// <summary>
    /// JumpToGridEditorView class
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JumpToGridEditorView : IView
    {
        /// <summary>
        /// Constructor del view
        /// </summary>
        public JumpToGridEditorView()
        {
            // Must run before any handler, since it creates the named controls the search handler
            // reads.
            InitializeComponent();
        }


        /// <summary>
        /// Get and set Context for this view
        /// </summary>
        public object Context
        {
            // Context is an alias for BindingContext, so setting it rebinds the XAML.
            get => BindingContext;
            set => BindingContext = value;
        }

        /// <summary>
        /// Get and set OnCloseAction for clossing the view
        /// </summary>
        public System.Action OnCloseAction { get; set; }

        /// <summary>
        /// Searchbar
        /// </summary>
        private void UpSearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Nothing is filtered unless the binding context is a
            // JumpPluginConfigurationViewModel.
            if (BindingContext is JumpPluginConfigurationViewModel context)
            {
                // The grids list is checked first, so if both lists are visible only grids are
                // filtered.
                if (DesappearingGridsList.IsVisible)
                {
                    // ItemsSource must be non-null here, since it is cast and copied before
                    // filtering; the result replaces it.
                    GridsList.ItemsSource = ((System.Collections.Generic.IEnumerable<object>)GridsList.ItemsSource).ToList<object>().GetSearchResultByName((UpSearchBar.Text),context?.SelectedStructureAvailableGrids);
                }
                else if (DesappearingStructuresList.IsVisible)
                {
                    StructuresList.ItemsSource = ((System.Collections.Generic.IEnumerable<object>)StructuresList.ItemsSource).ToList<object>().GetSearchResultByName((UpSearchBar.Text), context?.AvailableStructureSets);
                }
            }
        }
    }
}
