/*
 * Builds the row template for the settings popup's phrase history list. Each row is a fixed-height
 * ContentView whose whole content the visual state manager swaps: a plain label in the Normal
 * state, and a highlighted grid with a delete button in the Selected state. Both views bind to the
 * list item itself. Styles and colours are looked up in the popup's resources first, then in the
 * application's.
 */
using Matrix.Helpers;
using Matrix.Shared.Interfaces;
using Matrix.View.Controls;
using Matrix.ViewModels;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    public partial class SettingsPopup : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
        private DataTemplate CreatePhraseHistoryItemTemplate()
        {
            // The factory runs once for each realized row, so every row gets its own label, grid
            // and button instances; one view instance cannot sit in several rows' visual trees at
            // once.
            return new DataTemplate(() =>
            {
                var itemView = new ContentView
                {
                    HeightRequest = 75d
                };

                // The group and state names must be exactly "CommonStates", "Normal" and
                // "Selected", because those are the names the list applies when an item's
                // selection changes.
                var commonStates = new VisualStateGroup { Name = "CommonStates" };

                // Normal state: the phrase only.
                var normalLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = GetStaticResource<Style>("TextStyleLight")
                };
                // Path "." binds the Text to the item object itself, so each history entry is
                // shown as the phrase.
                normalLabel.SetBinding(Label.TextProperty, ".");

                var normalContent = new MouseOverContentView
                {
                    Padding = new Thickness(5d)
                };
                normalContent.SetValue(MouseOverContentView.MouseOverBackgroundColorProperty, Color.LightGray);
                normalContent.Content = normalLabel;

                var normalState = new VisualState { Name = "Normal" };
                // Because the setter targets ContentProperty, changing state replaces the row's
                // entire view rather than restyling it.
                normalState.Setters.Add(new Setter
                {
                    Property = ContentView.ContentProperty,
                    Value = normalContent
                });
                commonStates.States.Add(normalState);

                // Selected state: highlighted phrase with a delete button.
                var selectedGrid = new Grid
                {
                    Padding = new Thickness(5d),
                    BackgroundColor = GetStaticResource<Color>("SelectionColor"),
                    ColumnSpacing = 10d
                };
                selectedGrid.ColumnDefinitions.Add(new ColumnDefinition());
                // The first, star-sized column takes the remaining width so the label truncates,
                // and the Auto column fits the button.
                selectedGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var selectedLabel = new Label
                {
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Style = GetStaticResource<Style>("TextStyleLight")
                };
                selectedLabel.SetBinding(Label.TextProperty, ".");
                selectedGrid.Children.Add(selectedLabel);

                var deletePhraseButton = new ReactiveLayout
                {
                    StyleId = "DeletePhraseButton",
                    AutomationId = "DeletePhrase"
                };
                Grid.SetColumn(deletePhraseButton, 1);
                deletePhraseButton.FillingColor = GetStaticResource<Color>("RedColor");
                deletePhraseButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\BinMini.png"));
                deletePhraseButton.MouseOverBorderColor = GetStaticResource<Color>("RedColor");
                deletePhraseButton.Style = GetStaticResource<Style>("ReactiveMiniRoundButton");
                // The row's BindingContext is the phrase, so the command is read from
                // UserSettingsPage's BindingContext, and the parameter passes the phrase to
                // remove.
                deletePhraseButton.SetBinding(ReactiveLayout.TapCommandProperty,
                    new Binding("BindingContext.DeletePhraseFromHistoryCommand", source: UserSettingsPage));
                deletePhraseButton.SetBinding(ReactiveLayout.TapCommandParameterProperty, ".");
                deletePhraseButton.VerticalOptions = LayoutOptions.Center;
                selectedGrid.Children.Add(deletePhraseButton);

                var selectedState = new VisualState { Name = "Selected" };
                selectedState.Setters.Add(new Setter
                {
                    Property = ContentView.ContentProperty,
                    Value = selectedGrid
                });
                commonStates.States.Add(selectedState);

                VisualStateManager.GetVisualStateGroups(itemView).Add(commonStates);
                return itemView;
            });
        }

        private T GetStaticResource<T>(string key)
        {
            // The cast to T fails if the stored value is of another type. The application
            // dictionary is indexed without a check, so each key must exist in one of the two
            // dictionaries.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            return (T)Application.Current.Resources[key];
        }
    }
}
