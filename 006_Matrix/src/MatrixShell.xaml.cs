/*
 * Builds the app's Shell from XAML and registers the route names that navigation uses to create
 * the calibration, user, structure set, grid and player pages.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MatrixShell : Shell
    {
        public MatrixShell()
        {
            InitializeComponent();
            Routing.RegisterRoute("ChooseUserViewModel", typeof(Matrix.View.Editor.ChooseUserView));
            Routing.RegisterRoute("StructureSetsViewModel", typeof(Matrix.View.Editor.StructureSetsView));
            Routing.RegisterRoute("CalibrationPageViewModel", typeof(Matrix.View.CalibrationPage));
            // GridViewModel and GridsViewModel both resolve to GridsView, so either name opens the
            // same page.
            Routing.RegisterRoute("GridViewModel", typeof(Matrix.View.Editor.GridsView));
            Routing.RegisterRoute("PlayerViewModel", typeof(Matrix.View.Player.PlayerPlayStructure));
            Routing.RegisterRoute("GridsViewModel", typeof(Matrix.View.Editor.GridsView));

        }
    }
}
