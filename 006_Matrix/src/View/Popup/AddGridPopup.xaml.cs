/*
 * Offers a new grid that starts at 5 columns by 4 rows and is set as the binding context; tapping
 * done passes that grid to Dismiss, while cancel passes null.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Models;
using Matrix.View.Controls;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddGridPopup : MatrixPopup
    {
        private Matrix.Shared.Models.Grid grid;
        public AddGridPopup()
        {
            InitializeComponent();
            grid = new Matrix.Shared.Models.Grid();
            grid.Columns = 5;
            grid.Rows = 4;
            BindingContext = grid;
        }

        private void CancelReactiveLayout_Tapped(object sender, EventArgs e)
        {
            // A null result tells the caller no grid was made.
            Dismiss(null);
        }

        private void DoneReactiveLayout_Tapped(object sender, EventArgs e)
        {
            // This is the instance set as BindingContext, so any edits made through bindings come
            // back with it.
            Dismiss(grid);
        }
    }
}
