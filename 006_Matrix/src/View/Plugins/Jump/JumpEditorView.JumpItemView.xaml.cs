/*
 * Builds the card shown for each jump item in the jump editor: a rounded preview area above a
 * footer with a container icon and the item's name. The preview stacks two images whose sources
 * are kept equal by a binding. The name comes from the Name property of the card's binding
 * context. Label styling is looked up by key, first in the page's resources and then in the
 * application's.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using Rg.Plugins.Popup.Extensions;
using SkiaSharp;
using Syncfusion.XForms.Border;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.ListView.XForms;
using Matrix.View.Controls;
using System.Runtime.CompilerServices;

using SkiaSharp.Views.Forms;

using Matrix.Shared;
using System.Collections.Concurrent;
using Style = Xamarin.Forms.Style;
using Grid = Xamarin.Forms.Grid;

namespace Matrix.View.Plugins.Jump
{
    public partial class JumpEditorView : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
        private Xamarin.Forms.View CreateJumpItemView()
        {
            var cellPreviewImage = new Image
            {
                StyleId = "CellPreviewImage",
                Source = "DinoTest128.png"
            };

            var previewImage = new Image
            {
                Aspect = Aspect.AspectFill
            };
            // Binds to the other image rather than to data, so a source set on the cell preview
            // also fills this aspect-filled backdrop.
            previewImage.SetBinding(Image.SourceProperty, new Binding(nameof(Image.Source), source: cellPreviewImage));

            var previewGrid = new Grid();
            previewGrid.Children.Add(previewImage);
            // Added second, so the cell preview is drawn on top of the backdrop in the same grid
            // cell.
            previewGrid.Children.Add(cellPreviewImage);

            // The negative bottom margin lets this border reach 6 units past its row into the
            // footer's space.
            var previewBorder = new SfBorder
            {
                CornerRadius = new Thickness(7),
                BorderColor = Color.LightGray,
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 5, 5, -6),
                Content = previewGrid
            };

            var containerImage = new Image
            {
                Source = "ContainerMiniN.png",
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };

            var nameLabel = new Label
            {
                Style = FindResourceStyle("TextStyleLight"),
                FontSize = 15,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            // The path is resolved against the inherited binding context, and with no Name
            // property the label stays empty.
            nameLabel.SetBinding(Label.TextProperty, "Name");

            var footer = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0, 10, 0)
            };
            Grid.SetRow(footer, 1);
            footer.Children.Add(containerImage);
            footer.Children.Add(nameLabel);

            var itemGrid = new Grid();
            // Star rows split height by ratio: of 100 units, 80 go to the preview and 20 to the
            // footer row chosen by Grid.SetRow.
            itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
            itemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
            itemGrid.Children.Add(previewBorder);
            itemGrid.Children.Add(footer);

            return new SfBorder
            {
                CornerRadius = new Thickness(7),
                BorderColor = Color.LightGray,
                BackgroundColor = Color.LightGray,
                Margin = new Thickness(20),
                Content = itemGrid
            };
        }

        /// <summary>
        /// Returns null when neither dictionary has the key or its value is not a Style, which
        /// leaves the label with default styling.
        /// </summary>
        private Style FindResourceStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }
    }
}
