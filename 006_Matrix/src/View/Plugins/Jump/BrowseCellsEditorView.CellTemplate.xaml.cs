/*
 * Builds the item template for the cell browser list: each item is a grid holding a transparent
 * rounded rectangle frame and a round check mark image whose visibility is bound, through a
 * converter, to the page's summary collection. Resources come from the page first, then from the
 * application.
 */
using System.Diagnostics.CodeAnalysis;
using Matrix.Shared.Models;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Fonts = ExtendedControls.ExtCollectionView.XForms.Control.VisualConstants.Fonts;
using Grid = Xamarin.Forms.Grid;


namespace Matrix.View.Plugins.Jump
{    
    public partial class BrowseCellsEditorView : PopupPage, IView
    {
        private DataTemplate CreateCellTemplate()
        {
            // The factory runs once per item the list creates, so each cell gets its own grid,
            // frame and mark.
            return new DataTemplate(() =>
            {
                var cellContainer = new Grid { StyleId = "CellContainer" };

                var cellFrame = new Xamarin.Forms.Shapes.Rectangle
                {
                    Stroke = Brush.Transparent,
                    StrokeThickness = 5,
                    RadiusX = 4,
                    RadiusY = 4,
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Fill
                };
                cellContainer.Children.Add(cellFrame);

                // The clip's centre (15, 15) and radius 15 match the 30 by 30 size request,
                // cutting the square image to a full circle.
                var selectedMark = new Image
                {
                    Source = "Images/DoneSlim.png",
                    BackgroundColor = (Color)FindResource("ElectricBlue"),
                    WidthRequest = 30,
                    HeightRequest = 30,
                    Margin = new Thickness(5),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.End,
                    Clip = new Xamarin.Forms.Shapes.EllipseGeometry
                    {
                        Center = new Point(15, 15),
                        RadiusX = 15,
                        RadiusY = 15
                    }
                };
                // The source is the page itself, so the path goes through BindingContext to reach
                // the collection; the cell's own grid is passed as the converter parameter.
                selectedMark.SetBinding(
                    VisualElement.IsVisibleProperty,
                    new Binding(
                        "BindingContext.BrowsingSummaryInfoCollection",
                        converter: (IValueConverter)FindResource("BrowseJumpToCellSelectionConverter"),
                        converterParameter: cellContainer,
                        source: this));
                cellContainer.Children.Add(selectedMark);

                return cellContainer;
            });
        }

        private object FindResource(string key)
        {
            // Page resources take precedence; a missing key falls through to the application
            // dictionary, whose indexer throws if the key is absent there too.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }
    }
}
