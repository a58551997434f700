using System.Collections.Generic;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Matrix.View.Plugins.Jump {
    public partial class BrowseCellsEditorView : PopupPage, global::Matrix.Shared.Interfaces.IView {

        private object LoadDataTemplate() {
            var grid = new Grid {
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            INameScope nameScope = new NameScope();
            NameScope.SetNameScope(grid, nameScope);

            var contentManager = new ContentManager();
            nameScope.RegisterName("ContentManagerView", contentManager);
            if (contentManager.StyleId == null)
                contentManager.StyleId = "ContentManagerView";
            contentManager.SetBinding(BindableObject.BindingContextProperty, "Contents[0]");

            var shapeContainer = new ShapeContainer {
                InputTransparent = true
            };
            nameScope.RegisterName("ShapeCont", shapeContainer);
            if (shapeContainer.StyleId == null)
                shapeContainer.StyleId = "ShapeCont";
            shapeContainer.Children.Add(contentManager);
            grid.Children.Add(shapeContainer);

            var boxView = new BoxView {
                BackgroundColor = (Color)FindStaticResource("CellColor"),
                HeightRequest = 4d,
                CornerRadius = 2d,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10d)
            };
            Grid.SetRow(boxView, 1);
            grid.Children.Add(boxView);

            return grid;
        }

        private object FindStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException("StaticResource not found for key " + key);
        }
    }
}
