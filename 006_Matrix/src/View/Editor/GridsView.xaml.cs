/*
 * Shows the grids belonging to one structure in a Syncfusion list whose item and selected-item
 * templates are built in code. The view model comes from the Autofac container and is initialized
 * with the structure ID each time the page appears. A toggle handler switches the list between
 * multiple selection and no selection.
 */
namespace Matrix.View.Editor
{
    using Autofac;
    using Matrix.View.Controls;
    using Matrix.ViewModels;
    using Syncfusion.ListView.XForms;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Xamarin.Essentials;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridsView : DisposableContent
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used and is passed to the view model on
        /// every appearance.
        /// </summary>
        private string structureID;
        private bool managed;

        public GridsView()
        {
            // The binding context is set before InitializeComponent, so the XAML elements pick it
            // up as they are created.
            this.BindingContext = App.Container.Resolve<GridsViewModel>();
            this.InitializeComponent();
            this.LoadTemplates();
        }

        public GridsView(string structureID)
        {
            this.structureID = structureID;
            this.BindingContext = App.Container.Resolve<GridsViewModel>();
            this.InitializeComponent();
            this.LoadTemplates();
        }

        /// <summary>
        /// The code-behind pieces build the grid tile and the selected grid's card with its buttons.
        /// </summary>
        private void LoadTemplates()
        {
            this.GridsList.ItemTemplate = this.CreateGridListItemTemplate();
            // The selected card is given both the list and this page as its parent values.
            var selectedCard = new SelectedGridTemplate { parentValues = new object[] { this.GridsList, this } };
            this.GridsList.SelectedItemTemplate = new DataTemplate(selectedCard.LoadDataTemplate);
        }

        protected async override void OnAppearing()
        {
            // This runs on every appearance and finishes before base.OnAppearing; because the
            // method is async void, its caller does not wait for it.
            await (this.BindingContext as GridsViewModel).InitializeAsync(this.structureID);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Each call flips the mode: the first switches to Multiple and sets managed, and the next
        /// returns to None and clears it.
        /// </summary>
        private void ManageListItems(object sender, System.EventArgs e)
        {
            if (!this.managed)
            {
                this.GridsList.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple;
                this.managed = true;
                return;
            }

            this.GridsList.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.None;
            this.managed = false;
        }
    }
}
