/*
 * Popup page that lists cell folders, drawing each row from a template built in code that shows
 * the folder's first cell content. Its Context property is the page's BindingContext.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Matrix.View.Controls.CustomGrid;
using Matrix.View.Controls.CustomGrid.ContentControls;
using Matrix.View.Controls.SelectionLayer;
using Rg.Plugins.Popup.Pages;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Jump
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowseCellsEditorView : PopupPage, IView
    {
        public BrowseCellsEditorView()
        {
            InitializeComponent();
            // Each folder shows its first card.
            CellFoldersList.ItemTemplate = CreateShapeTemplate();
        }

        /// <summary>
        /// Reading or setting Context goes straight to BindingContext, so assigning it rebinds the
        /// whole page.
        /// </summary>
        public object Context { get { return BindingContext; } set { BindingContext = value; } }

        private DataTemplate CreateShapeTemplate()
        {
            return new DataTemplate(() =>
            {
                // InputTransparent stops the shape from taking touches, so they reach the list row
                // underneath.
                var shapeCont = new ShapeContainer
                {
                    StyleId = "ShapeCont",
                    InputTransparent = true
                };

                var contentManager = new ContentManager();
                // The path is resolved from the container, whose BindingContext is the list item,
                // so it reaches that item's first cell and that cell's first content.
                contentManager.SetBinding(BindableObject.BindingContextProperty,
                    new Binding("BindingContext.Cells[0].Contents[0]", source: shapeCont));

                shapeCont.Children.Add(contentManager);
                return shapeCont;
            });
        }
    }
}
