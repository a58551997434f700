namespace Matrix.View.Editor;
using System.Collections.Generic;
using Syncfusion.XForms.ComboBox;
using Matrix.Xml.StructureSet;
using Matrix.View.Controls;
using Xamarin.Forms.Shapes;
using Matrix.Xml.Profile;
using Matrix.View.Sets;
using Matrix.Shared.ViewModels;
using Xamarin.Forms;

public partial class StructureSetsView : DisposableContent
{
    private object LoadStructureSetTemplate()
    {
        var previewImage = new Image
        {
            Margin = new Thickness(10),
            Aspect = Aspect.AspectFill
        };
        previewImage.SetBinding(Image.SourceProperty, new Binding("PreviewImage",
            converter: (IValueConverter)FindStaticResource("DynamicImagePathConverter")));

        var previewShadow = new BoxView
        {
            BackgroundColor = Color.Black,
            Opacity = (double)FindStaticResource("EntityPreviewBackgroundShadow")
        };

        var editButton = new ReactiveLayout();
        editButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\Edit.png"));
        editButton.Style = (Style)FindStaticResource("ReactiveRoundButton75");
        // Visibility binds to the application view model, not the card's item, so every card shows
        // or hides its buttons together according to the current user's rights.
        editButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanEdit", source: AppViewModel.App));
        // The card's binding context is the structure set itself, so the command is taken from the
        // named page's binding context instead.
        editButton.SetBinding(ReactiveLayout.TapCommandProperty,
            new Binding("BindingContext.EditSelectedGridCommand", source: FindByName("StructureSetsViewName")));

        var playButton = new ReactiveLayout();
        playButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\PlayFull.png"));
        playButton.Style = (Style)FindStaticResource("ReactiveRoundButton75");
        playButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanPlay", source: AppViewModel.App));
        playButton.SetBinding(ReactiveLayout.TapCommandProperty,
            new Binding("BindingContext.PlaySelectedGridCommand", source: FindByName("StructureSetsViewName")));

        var buttons = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Spacing = 10,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        // Spans both columns so the buttons centre across the whole card rather than only the
        // first column.
        Xamarin.Forms.Grid.SetColumnSpan(buttons, 2);
        buttons.Children.Add(editButton);
        buttons.Children.Add(playButton);

        var header = new HeaderLayout();
        header.SetValue(HeaderLayout.ImageSourceProperty, "Images\\GridMini.png");
        header.SetValue(HeaderLayout.SpacingProperty, 5d);
        header.Margin = new Thickness(5);
        header.SetBinding(HeaderLayout.TitleProperty, new Binding("Name"));
        header.TitleStyle = (Style)FindStaticResource("TextStyleDark");
        // Long names are cut at the end so the header stays within its fixed 35-unit height.
        header.SetValue(HeaderLayout.TitleLineBreakModeProperty, LineBreakMode.TailTruncation);
        header.SetValue(HeaderLayout.TitleFontSizeProperty, 19d);

        var headerFrame = new Frame
        {
            CornerRadius = 3f,
            Padding = new Thickness(0),
            HeightRequest = 35,
            BackgroundColor = (Color)FindStaticResource("SecondaryColorLightTheme"),
            VerticalOptions = LayoutOptions.EndAndExpand,
            HorizontalOptions = LayoutOptions.Start,
            Content = header
        };
        // Row 1 is the auto-sized bottom row, which keeps the header strip under the buttons in
        // the star row above it.
        Xamarin.Forms.Grid.SetRow(headerFrame, 1);

        var contentGrid = new Xamarin.Forms.Grid
        {
            ColumnSpacing = 5,
            Padding = new Thickness(5)
        };
        // Row 0 takes the remaining height for the buttons and row 1 sizes to the header.
        contentGrid.RowDefinitions.Add(new RowDefinition());
        contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        contentGrid.ColumnDefinitions.Add(new ColumnDefinition());
        contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        contentGrid.Children.Add(buttons);
        contentGrid.Children.Add(headerFrame);

        var cardGrid = new Xamarin.Forms.Grid();
        // Children stack in the order added: the picture first, the shadow dimming it, and the
        // buttons and header drawn on top.
        cardGrid.Children.Add(previewImage);
        cardGrid.Children.Add(previewShadow);
        cardGrid.Children.Add(contentGrid);

        var frame = new ThicknedFrame
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            CornerRadius = 6f
        };
        frame.SetValue(ThicknedFrame.BorderWidthProperty, new Thickness(5));
        frame.BorderColor = (Color)FindStaticResource("SecondaryColorLightTheme");
        frame.SetValue(ThicknedFrame.BackgroundColorProperty, Color.White);
        frame.SetValue(ThicknedFrame.ContentTemplateProperty, cardGrid);

        var layout = new AutoresizeLayout
        {
            Margin = new Thickness(5)
        };
        layout.SetValue(AutoresizeLayout.ShadowBorderRadiusProperty, 10f);
        layout.SetValue(AutoresizeLayout.ShadowAreaRateProperty, 3d);
        layout.SetValue(AutoresizeLayout.ShadowOpacityProperty, 0.8);
        layout.SetValue(AutoresizeLayout.ContentTemplateProperty, frame);

        return layout;
    }

    private object FindStaticResource(string key)
    {
        // Looks up the chain of parents first, so a resource defined nearer the view wins over an
        // application-wide one with the same key. Until the view has a parent, only its own and
        // application resources are found.
        for (Element element = this; element != null; element = element.Parent)
        {
            if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out var value))
                return value;
        }

        if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
            return appValue;

        // A missing key fails loudly here rather than leaving a card with a silent default; a
        // value of the wrong type fails at the caller's cast instead.
        throw new KeyNotFoundException($"Static resource '{key}' not found.");
    }
}
