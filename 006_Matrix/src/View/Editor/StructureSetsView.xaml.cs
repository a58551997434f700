/*
 * Code-behind for a page that lists structure sets and their grids in Syncfusion list views. Both
 * constructors build the item templates and then resolve the view model from the Autofac
 * container. OnAppearing awaits the view model's InitializeAsync with the stored user id, which is
 * null when the parameterless constructor was used. Selecting or adding a set opens the
 * DownGridList panel until the user taps its button, removing one closes the panel, and leaving
 * the page closes an open menu popup.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.ViewModels;
using Syncfusion.ListView.XForms;
using Autofac;

namespace Matrix.View.Editor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StructureSetsView : Controls.DisposableContent
    {
        string userID;
        bool managed;
        /// <summary>
        /// Set once the DownGridList button is tapped and never cleared here, so from then on
        /// selections and added items no longer open the panel.
        /// </summary>
        bool _checkOpen;

        public static StructureSetsView CreateInstance(string userID)
        {

            return new StructureSetsView(userID);
        }

        public StructureSetsView()
        {
            InitializeComponent();
            LoadTemplates();

            this.BindingContext = App.Container.Resolve<StructureSetsViewModel>();

        }

        public StructureSetsView(string userID)
        {
            this.userID = userID;
            // InitializeComponent must run first, since LoadTemplates assigns templates to the
            // named lists it creates.
            InitializeComponent();
            LoadTemplates();

            this.BindingContext = App.Container.Resolve<StructureSetsViewModel>();
        }

        /// <summary>
        /// The code-behind pieces build the set tile, the selected set's card with its buttons, and
        /// the grid tile.
        /// </summary>
        void LoadTemplates()
        {
            StructureSetsList.ItemTemplate = CreateStructureListItemTemplate();
            StructureSetsList.SelectedItemTemplate = new DataTemplate(LoadStructureSetTemplate);
            GridsList.ItemTemplate = LoadDataTemplate();
        }

        protected async override void OnAppearing()
        {
            // Initialization finishes before base.OnAppearing runs.
            await (BindingContext as StructureSetsViewModel).InitializeAsync(userID);

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (MenuPopup.IsOpen)
            {
                MenuPopup.CloseCommand.Execute(null);
            }
        }

        void ManageListItems(Object sender, EventArgs e)
        {
            // Flips managed between true and false on each call.
            if (!managed)
            {
                managed = true;
            }
            else
            {
                managed = false;
            }
        }

        void StructureSetsList_SelectionChanged(System.Object sender, Syncfusion.ListView.XForms.ItemSelectionChangedEventArgs e)
        {
            if (!DownGridList.IsOpen && !_checkOpen)
            {
                DownGridList.OpenCommand.Execute(null);
            }

        }
        void DownGridList_ButtonTapped(System.Object sender, System.EventArgs e)
        {
            _checkOpen = true;
        }

        void StucturesList_ItemAdded(System.Object sender, System.EventArgs e)
        {
            // Unlike a selection change, an added item opens the panel only while the panel is
            // enabled.
            if (DownGridList.IsEnabled && !DownGridList.IsOpen && !_checkOpen)
            {
                DownGridList.OpenCommand.Execute(null);

            }

        }
        void StucturesList_ItemRemoved(System.Object sender, System.EventArgs e)
        {
            // Any removal closes the panel, even if sets remain, and leaves _checkOpen unchanged.
            if (DownGridList.IsOpen)
            {
                DownGridList.CloseCommand.Execute(null);
            }
        }

        void StructureListItem_Tapped(System.Object sender, System.EventArgs e)
        {
        }
    }
}
