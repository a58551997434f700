/*
 * Builds, in code, the card template for items in the jump editor popup: a rounded, bordered image
 * area above a caption row that holds an icon and the item's bound Name. FindStyle supplies the
 * caption's style, looking in the page resources first and then in the application resources.
 */
using Matrix.Helpers;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Style = Xamarin.Forms.Style;
using Grid = Xamarin.Forms.Grid;

namespace Matrix.View.Plugins.Jump
{
  public partial class JumpEditorView : Rg.Plugins.Popup.Pages.PopupPage, IView {

    private DataTemplate CreateItemTemplate()
    {
      // The factory lambda runs for each card the host control creates, so no control instance is
      // shared between cards.
      return new DataTemplate(() =>
      {
        var gridPreviewImage = new Image
        {
          StyleId = "GridPreviewImage",
          Source = ImageSource.FromFile("DinoTest128.png")
        };

        var backgroundImage = new Image
        {
          Aspect = Aspect.AspectFill
        };
        // The background follows the preview's Source through a binding, so changing the preview
        // image also changes the AspectFill backdrop behind it.
        backgroundImage.SetBinding(Image.SourceProperty, new Binding("Source", source: gridPreviewImage));

        var imageGrid = new Grid();
        imageGrid.Children.Add(backgroundImage);
        // Children added later draw on top, so the preview sits over its stretched copy.
        imageGrid.Children.Add(gridPreviewImage);

        // The negative bottom margin lets this border reach 6 units past row 0 into the caption
        // row.
        var imageBorder = new SfBorder
        {
          CornerRadius = new Thickness(7),
          BorderColor = Color.LightGray,
          BackgroundColor = Color.White,
          VerticalOptions = LayoutOptions.FillAndExpand,
          HorizontalOptions = LayoutOptions.FillAndExpand,
          Margin = new Thickness(5, 5, 5, -6),
          Content = imageGrid
        };

        var containerIcon = new Image
        {
          Source = ImageSource.FromFile("ContainerMiniN.png"),
          HeightRequest = 20,
          WidthRequest = 20,
          VerticalOptions = LayoutOptions.Center,
          HorizontalOptions = LayoutOptions.Start
        };

        var nameLabel = new Label
        {
          Style = FindStyle("TextStyleLight"),
          FontSize = 15,
          VerticalOptions = LayoutOptions.Center,
          HorizontalOptions = LayoutOptions.Start
        };
        // The path "Name" resolves against the BindingContext of each templated item.
        nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));

        var captionLayout = new StackLayout
        {
          Orientation = StackOrientation.Horizontal,
          Margin = new Thickness(10, 0, 10, 0)
        };
        captionLayout.Children.Add(containerIcon);
        captionLayout.Children.Add(nameLabel);
        Grid.SetRow(captionLayout, 1);

        var cardGrid = new Grid();
        // Star heights of 80 and 20 split the card 4:1. imageBorder has no row set, so it stays in
        // row 0.
        cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80, GridUnitType.Star) });
        cardGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
        cardGrid.Children.Add(imageBorder);
        cardGrid.Children.Add(captionLayout);

        return new SfBorder
        {
          CornerRadius = new Thickness(7),
          BorderColor = Color.LightGray,
          BackgroundColor = Color.LightGray,
          Margin = new Thickness(20),
          Content = cardGrid
        };
      });
    }

    private Style FindStyle(string key)
    {
      // Returns null when the key is missing in both places or its value is not a Style.
      if (Resources != null && Resources.TryGetValue(key, out var value))
        return value as Style;
      if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
        return value as Style;
      return null;
    }
  }
}
