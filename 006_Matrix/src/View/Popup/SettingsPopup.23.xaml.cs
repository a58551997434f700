using System;
using Matrix.Helpers;
using Matrix.Helpers.Table;
using Matrix.Helpers.Table.SearchOptions;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;
using Matrix.View.Controls;
using ExtendedControls.ExtCollectionView.XForms;
using Grid = Xamarin.Forms.Grid;
using SkiaSharp.Views.Forms;
using Matrix.View.Helpers;
using Matrix.ViewModels;
using Matrix.Resources;
using Matrix.View.Plugins.Speak;
using Syncfusion.SfNumericUpDown.XForms;
using Matrix.Shared.Enums;
using Matrix.Shared.ViewModels;
using Syncfusion.XForms.Border;

namespace Matrix.View.Popup
{
   [XamlCompilation(XamlCompilationOptions.Compile)]
   
   public partial class SettingsPopup : Rg.Plugins.Popup.Pages.PopupPage, IView
   {
      public SettingsPopup()
      {
         InitializeComponent();
      }

      /// <summary>
      /// Each call of the factory builds a new view tree, so every list item gets its own controls
      /// and bindings to its own contact.
      /// </summary>
      private DataTemplate CreateContactItemTemplate()
      {
         return new DataTemplate(() =>
         {
            var grid = new Grid
            {
               Margin = new Thickness(10, 0, 0, 0)
            };
            // The first column sizes itself to the picture frame, and the second takes the
            // remaining width for the name.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition());

            var image = new Image
            {
               Aspect = Aspect.AspectFit,
               HorizontalOptions = LayoutOptions.Center,
               VerticalOptions = LayoutOptions.Center
            };
            // If the converter resource is not found, the cast yields null and the binding passes
            // ContactImagePath through unconverted.
            image.SetBinding(Image.SourceProperty, new Binding(
               "ContactImagePath",
               converter: FindTemplateResource("GetProfileImageConverter") as IValueConverter,
               converterParameter: "Contacts"));

            var imageFrame = new Frame
            {
               HorizontalOptions = LayoutOptions.Start,
               Style = FindTemplateResource("ListsWebsiteImageStyle") as Style,
               VerticalOptions = LayoutOptions.Center,
               Content = image
            };
            // The frame has no column set, so it stays in column 0.
            grid.Children.Add(imageFrame);

            var nameSpan = new Span();
            nameSpan.SetBinding(Span.TextProperty, new Binding("ContactName"));
            var formattedName = new FormattedString();
            formattedName.Spans.Add(nameSpan);

            var nameLabel = new Label
            {
               LineBreakMode = LineBreakMode.WordWrap,
               Style = FindTemplateResource("TextStyleLight") as Style,
               VerticalOptions = LayoutOptions.Center,
               FormattedText = formattedName
            };
            Grid.SetColumn(nameLabel, 1);
            grid.Children.Add(nameLabel);

            var mouseOverLayout = new MouseOverLayout();
            // Frame.CornerRadiusProperty holds a float, so the value is written as 0f rather than
            // a double.
            mouseOverLayout.SetValue(Frame.CornerRadiusProperty, 0f);
            mouseOverLayout.SetValue(MouseOverLayout.MouseOverBackgroundColorProperty, Color.LightGray);
            mouseOverLayout.SetValue(MouseOverLayout.ContentTemplateProperty, grid);

            var border = new SfBorder
            {
               BorderWidth = 0,
               CornerRadius = new Thickness(0, 15, 15, 0),
               Content = mouseOverLayout
            };
            return border;
         });
      }

      /// <summary>
      /// Looks in this page's resources first, so page entries override application entries with
      /// the same key. Returns null when neither has the key.
      /// </summary>
      private object FindTemplateResource(string key)
      {
         if (Resources != null && Resources.TryGetValue(key, out var value))
            return value;
         if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
         return null;
      }
}

}
