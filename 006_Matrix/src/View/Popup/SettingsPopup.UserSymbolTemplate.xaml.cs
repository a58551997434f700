/*
 * Builds, in code, the item view for a list of user symbols: a fixed-height ContentView whose
 * content is swapped by a "CommonStates" visual state group. In the Normal state it shows the
 * bound Word, an arrow and the symbol image inside a MouseOverLayout. In the Selected state it
 * shows the same row on a SelectionColor grid, with a red delete button bound to a command on the
 * element named "UserSettingsPage". Styles, colors and the image converter are looked up through
 * FindStaticResource while the view is being built.
 */
using Xamarin.Forms;

using Matrix.View.Controls;

using Rg.Plugins.Popup.Pages;

namespace Matrix.View.Popup
{
    public partial class SettingsPopup : PopupPage, Matrix.Shared.Interfaces.IView
    {
        /// <summary>
        /// The caller receives the finished ContentView. The "Word" and "ImagePath" bindings
        /// resolve against each item's BindingContext.
        /// </summary>
        private object LoadUserSymbolTemplate()
        {
            var normalLabel = new Label
            {
                LineBreakMode = LineBreakMode.MiddleTruncation,
                Style = (Style)FindStaticResource("TextStyleLight")
            };
            normalLabel.SetBinding(Label.TextProperty, "Word");

            var normalArrowImage = new Image { Source = ImageSource.FromFile("Images\\FrecciaDestraMiniN.png") };

            var symbolImage = new Image { StyleId = "SymbolImage" };
            // The converter's output becomes the image Source, so whatever
            // DynamicImagePathConverter returns for ImagePath decides which picture appears.
            symbolImage.SetBinding(Image.SourceProperty, new Binding("ImagePath", converter: (IValueConverter)FindStaticResource("DynamicImagePathConverter")));

            var normalStack = new StackLayout
            {
                Padding = new Thickness(5),
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };
            normalStack.Children.Add(normalLabel);
            normalStack.Children.Add(normalArrowImage);
            normalStack.Children.Add(symbolImage);

            var normalLayout = new MouseOverLayout();
            // The stack is given as the layout's ContentTemplateProperty value, not as its
            // Content.
            normalLayout.SetValue(MouseOverLayout.ContentTemplateProperty, normalStack);

            var normalState = new VisualState { Name = "Normal" };
            normalState.Setters.Add(new Setter { Property = ContentView.ContentProperty, Value = normalLayout });

            // The Selected state builds its own label and images because a view instance can have
            // only one parent, so the Normal controls cannot also sit in the selected grid.
            var selectedLabel = new Label
            {
                LineBreakMode = LineBreakMode.MiddleTruncation,
                Style = (Style)FindStaticResource("TextStyleLight")
            };
            selectedLabel.SetBinding(Label.TextProperty, "Word");

            var selectedArrowImage = new Image { Source = ImageSource.FromFile("Images\\FrecciaDestraMiniN.png") };

            var selectedSymbolImage = new Image { StyleId = "SelectedSymbolImage" };
            selectedSymbolImage.SetBinding(Image.SourceProperty, new Binding("ImagePath", converter: (IValueConverter)FindStaticResource("DynamicImagePathConverter")));

            // This stack has no padding of its own; the 5-unit padding sits on selectedGrid, which
            // wraps both the stack and the delete button.
            var selectedStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10
            };
            selectedStack.Children.Add(selectedLabel);
            selectedStack.Children.Add(selectedArrowImage);
            selectedStack.Children.Add(selectedSymbolImage);

            var deleteButton = new ReactiveLayout
            {
                StyleId = "DeleteCustomSymbolButton",
                AutomationId = "DeleteSymbol",
                FillingColor = (Color)FindStaticResource("RedColor"),
                Image = ImageSource.FromFile("Images\\BinMini.png"),
                MouseOverBorderColor = (Color)FindStaticResource("RedColor"),
                Style = (Style)FindStaticResource("ReactiveMiniRoundButton"),
                VerticalOptions = LayoutOptions.Center
            };
            // Column 1 is the Auto-width column added below, so the button takes only its own
            // width and the stack fills the star-sized column 0.
            Grid.SetColumn(deleteButton, 1);
            // The source is the named page element, so the command comes from that page's
            // BindingContext rather than from the symbol item.
            deleteButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("BindingContext.DeleteCustomSymbolCommand", source: this.FindByName<object>("UserSettingsPage")));

            var selectedGrid = new Grid
            {
                Padding = new Thickness(5),
                BackgroundColor = (Color)FindStaticResource("SelectionColor"),
                ColumnSpacing = 10
            };
            selectedGrid.ColumnDefinitions.Add(new ColumnDefinition());
            selectedGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            selectedGrid.Children.Add(selectedStack);
            selectedGrid.Children.Add(deleteButton);

            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter { Property = ContentView.ContentProperty, Value = selectedGrid });

            var commonStates = new VisualStateGroup { Name = "CommonStates" };
            commonStates.States.Add(normalState);
            commonStates.States.Add(selectedState);

            var itemView = new ContentView { HeightRequest = 75 };
            // Content comes only from the state setters, so the view shows nothing until the
            // Normal or Selected state is applied to it.
            VisualStateManager.GetVisualStateGroups(itemView).Add(commonStates);
            return itemView;
        }
    }
}
