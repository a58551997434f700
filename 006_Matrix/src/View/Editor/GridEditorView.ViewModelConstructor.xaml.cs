/*
 * Builds the grid editor view around a supplied view model, loading the XAML layout before binding
 * to it.
 */
using Matrix.View.Controls.CustomGrid;
using Matrix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    public partial class GridEditorView : Controls.DisposableContent
    {
        #region Constructors

        public GridEditorView(GridEditorViewModel vm)
        {
            InitializeComponent();

            // Set after InitializeComponent so that the XAML bindings resolve against this view
            // model.
            BindingContext = vm;
        }

        #endregion Constructors
    }
}
