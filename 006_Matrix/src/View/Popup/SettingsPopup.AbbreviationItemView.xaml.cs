/*
 * Builds in code the fixed-height view for one abbreviation row of a list in the settings popup.
 * The outer ContentView has no content of its own; its "Normal" and "Selected" visual states each
 * swap in a prebuilt content. The normal content shows the word, an arrow and the alias, with a
 * gray hover color. The selected content adds a selection background and a delete button wired to
 * a command on the element named "UserSettingsPage". Both contents use CreateArrowImage to hide
 * the arrow when there is no alias, and FindStaticResource to look up styles and colors.
 */
using Matrix.Resources;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Animations;
using Syncfusion.ListView.XForms;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    public partial class SettingsPopup : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
        private ContentView CreateAbbreviationItemView()
        {
            var root = new ContentView
            {
                HeightRequest = 75d
            };

            // The group and state names must match the states the owning list applies, because
            // only these setters ever assign the root's Content.
            var commonStates = new VisualStateGroup { Name = "CommonStates" };

            var normalState = new VisualState { Name = "Normal" };
            // Each content instance is built once per item view and reused on every state switch,
            // so switching state does not rebuild the controls.
            normalState.Setters.Add(new Setter
            {
                Property = ContentView.ContentProperty,
                Value = CreateNormalAbbreviationContent()
            });
            commonStates.States.Add(normalState);

            var selectedState = new VisualState { Name = "Selected" };
            selectedState.Setters.Add(new Setter
            {
                Property = ContentView.ContentProperty,
                Value = CreateSelectedAbbreviationContent()
            });
            commonStates.States.Add(selectedState);

            VisualStateManager.GetVisualStateGroups(root).Add(commonStates);

            return root;
        }

        private MouseOverContentView CreateNormalAbbreviationContent()
        {
            var mouseOverView = new MouseOverContentView();
            mouseOverView.SetValue(MouseOverContentView.MouseOverBackgroundColorProperty, Color.LightGray);

            var stack = new StackLayout
            {
                Padding = new Thickness(5d),
                Orientation = StackOrientation.Horizontal,
                Spacing = 10d
            };

            var wordLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = (Style)FindStaticResource("TextStyleLight")
            };
            // The "Word" and "Alias" paths resolve against the row's BindingContext, which must
            // expose both properties.
            wordLabel.SetBinding(Label.TextProperty, new Binding("Word"));
            stack.Children.Add(wordLabel);

            var suggestionLabel = new Label
            {
                StyleId = "Suggestion",
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = (Style)FindStaticResource("TextStyleLight")
            };
            suggestionLabel.SetBinding(Label.TextProperty, new Binding("Alias"));

            // The arrow is created with the alias label so its trigger can watch that label, and
            // it sits between the word and the alias.
            stack.Children.Add(CreateArrowImage(suggestionLabel));
            stack.Children.Add(suggestionLabel);

            mouseOverView.Content = stack;
            return mouseOverView;
        }

        private Grid CreateSelectedAbbreviationContent()
        {
            var grid = new Grid
            {
                Padding = new Thickness(5d),
                BackgroundColor = (Color)FindStaticResource("SelectionColor"),
                ColumnSpacing = 10d
            };
            // The first column takes the remaining width and the auto column fits the delete
            // button, so long text truncates instead of pushing the button off the row.
            grid.ColumnDefinitions.Add(new ColumnDefinition());
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10d
            };

            var wordLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = (Style)FindStaticResource("TextStyleLight")
            };
            wordLabel.SetBinding(Label.TextProperty, new Binding("Word"));
            stack.Children.Add(wordLabel);

            var selectedSuggestionLabel = new Label
            {
                StyleId = "SelectedSuggestion",
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = (Style)FindStaticResource("TextStyleLight")
            };
            selectedSuggestionLabel.SetBinding(Label.TextProperty, new Binding("Alias"));

            stack.Children.Add(CreateArrowImage(selectedSuggestionLabel));
            stack.Children.Add(selectedSuggestionLabel);
            grid.Children.Add(stack);

            var deleteButton = new ReactiveLayout
            {
                StyleId = "AbbreviationDeleteButton",
                AutomationId = "DeleteAbbreviation",
                FillingColor = (Color)FindStaticResource("RedColor"),
                MouseOverBorderColor = (Color)FindStaticResource("RedColor"),
                Style = (Style)FindStaticResource("ReactiveMiniRoundButton"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(deleteButton, 1);
            deleteButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\BinMini.png"));
            // The binding source is looked up by name once, at build time, so the button uses a
            // command on that element's BindingContext rather than one on the row item.
            deleteButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding
            {
                Source = this.FindByName<Element>("UserSettingsPage"),
                Path = "BindingContext.DeleteAbbreviationCommand"
            });
            grid.Children.Add(deleteButton);

            return grid;
        }

        private Image CreateArrowImage(Label suggestionLabel)
        {
            var arrow = new Image
            {
                Source = ImageSource.FromFile("Images\\FrecciaDestraMiniN.png")
            };

            // The trigger compares the alias label's Text with the empty string, so an item with
            // Alias "" shows only its word, without a dangling arrow.
            var hideWhenEmpty = new DataTrigger(typeof(Image))
            {
                Binding = new Binding
                {
                    Source = suggestionLabel,
                    Path = "Text"
                },
                Value = ""
            };
            hideWhenEmpty.Setters.Add(new Setter
            {
                Property = VisualElement.IsVisibleProperty,
                Value = false
            });
            arrow.Triggers.Add(hideWhenEmpty);

            return arrow;
        }

        private object FindStaticResource(string key)
        {
            // The popup's own resources are checked first, so a key defined there overrides the
            // application-wide value with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            // If the key is in neither dictionary, the application dictionary's indexer throws
            // instead of returning null.
            return Application.Current.Resources[key];
        }
    }
}
