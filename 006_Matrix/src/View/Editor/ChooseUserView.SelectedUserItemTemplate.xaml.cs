/*
 * Builds the visual tree for one selected-user item in code: a centered stack holding a round
 * preview image with a column of edit, settings and delete mini buttons, then the user's name and
 * a login button. The image and name bind to the item's own binding context, through the
 * PreviewImage and Name paths. The four buttons instead bind their tap commands to the binding
 * context of the element named "ChooseUserViewName", found by walking parentValues. Styles, colors
 * and the image converter are looked up in the resources of each element in parentValues, then in
 * the application resources. parentValues must be set before LoadDataTemplate runs, since both
 * lookups iterate it.
 */
using Matrix.Helpers;
using Matrix.Resources;
using Matrix.View.Controls;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    public partial class ChooseUserView : Matrix.View.Controls.DisposableContent
    {
        private sealed partial class SelectedUserItemTemplate
        {
            /// <summary>The template's parent chain, searched for resources.</summary>
            internal object[] parentValues;
            internal ChooseUserView root;

            internal object LoadDataTemplate()
            {
                var root = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent
                };
                // Each call creates a fresh name scope on its own root, so the
                // "UserSettingsButton" name registered below resolves within this item's tree and
                // does not collide with other items built from the same template.
                var nameScope = new NameScope();
                NameScope.SetNameScope(root, nameScope);

                // Three equal star columns and a star row followed by an auto row. The preview
                // spans all three columns of row 1, and the buttons grid sits in row 1, column 2,
                // so the buttons overlay the right third of the preview.
                var headerGrid = new Grid();
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
                headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
                headerGrid.RowDefinitions.Add(new RowDefinition());
                headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var previewBorder = new SfBorder
                {
                    BorderColor = (Color)FindStaticResource("SecondaryColorLightTheme"),
                    HeightRequest = 300,
                    WidthRequest = 300,
                    HorizontalOptions = LayoutOptions.Center
                };
                // A corner radius equal to the 300 by 300 size rounds the border into a circle.
                previewBorder.SetValue(SfBorder.CornerRadiusProperty, new Thickness(300));
                previewBorder.SetValue(SfBorder.BorderWidthProperty, 4d);
                previewBorder.SetValue(SfBorder.BackgroundColorProperty, Color.White);
                Grid.SetRow(previewBorder, 1);
                Grid.SetColumnSpan(previewBorder, 3);

                var previewImage = new Image { Aspect = Aspect.AspectFill };
                previewImage.SetBinding(Image.SourceProperty, new Binding("PreviewImage", converter: (IValueConverter)FindStaticResource("DynamicImagePathConverter")));
                previewBorder.Content = previewImage;
                headerGrid.Children.Add(previewBorder);

                var buttonsGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
                Grid.SetRow(buttonsGrid, 1);
                Grid.SetColumn(buttonsGrid, 2);
                buttonsGrid.RowDefinitions.Add(new RowDefinition());
                buttonsGrid.RowDefinitions.Add(new RowDefinition());
                buttonsGrid.RowDefinitions.Add(new RowDefinition());

                var editButton = new ReactiveLayout
                {
                    Style = (Style)FindStaticResource("ReactiveMiniRoundButton"),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                editButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\EditMini.png"));
                // The source is the named outer view, so the path reads EditCommand from that
                // view's binding context rather than from the item's, and every item shares the
                // same command.
                editButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("BindingContext.EditCommand", source: FindNamedElement("ChooseUserViewName")));
                buttonsGrid.Children.Add(editButton);

                var settingsButton = new ReactiveLayout();
                ((INameScope)nameScope).RegisterName("UserSettingsButton", settingsButton);
                // StyleId takes the registered name only when it has no value yet.
                if (settingsButton.StyleId == null)
                {
                    settingsButton.StyleId = "UserSettingsButton";
                }
                settingsButton.Style = (Style)FindStaticResource("ReactiveMiniRoundButton");
                settingsButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\ImpostazioniMini.png"));
                settingsButton.VerticalOptions = LayoutOptions.Center;
                settingsButton.HorizontalOptions = LayoutOptions.Center;
                Grid.SetRow(settingsButton, 1);
                // Top and bottom buttons align to Start, while this middle one is centered and
                // pulled 25 units left. The three buttons therefore sit at different horizontal
                // offsets in the column.
                settingsButton.Margin = new Thickness(-25, 0, 0, 0);
                settingsButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("BindingContext.GoToSettingsCommand", source: FindNamedElement("ChooseUserViewName")));
                buttonsGrid.Children.Add(settingsButton);

                var deleteButton = new ReactiveLayout
                {
                    Style = (Style)FindStaticResource("ReactiveMiniRoundButton"),
                    FillingColor = (Color)FindStaticResource("RedColor"),
                    MouseOverBorderColor = (Color)FindStaticResource("RedColor"),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                deleteButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\BinMini.png"));
                Grid.SetRow(deleteButton, 2);
                deleteButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("BindingContext.DeleteCommand", source: FindNamedElement("ChooseUserViewName")));
                buttonsGrid.Children.Add(deleteButton);

                headerGrid.Children.Add(buttonsGrid);
                root.Children.Add(headerGrid);

                var nameLabel = new Label
                {
                    Style = (Style)FindStaticResource("HeaderText"),
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 30,
                    HorizontalOptions = LayoutOptions.Center,
                    Margin = new Thickness(20, 5, 20, 0)
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                root.Children.Add(nameLabel);

                var loginButton = new ReactiveLayout
                {
                    Style = (Style)FindStaticResource("ReactiveBasicHorizontalButton"),
                    Text = (string)new TranslateExtension { Text = "Login" }.ProvideValue(null),
                    WidthRequest = 150,
                    HeightRequest = 40,
                    HorizontalOptions = LayoutOptions.Center
                };
                // A radius of 20 on a 40-high button makes fully rounded ends.
                loginButton.SetValue(ReactiveLayout.BorderRadiusProperty, 20f);
                loginButton.SetValue(ReactiveLayout.ItemsSpacingProperty, 0d);
                loginButton.SetValue(ReactiveLayout.TextColorProperty, Color.White);
                loginButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("BindingContext.LoginCommand", source: FindNamedElement("ChooseUserViewName")));
                root.Children.Add(loginButton);

                return root;
            }

            /// <summary>
            /// Returns the first match in parentValues order, so a nearer entry shadows the same
            /// key further along. Entries that are not VisualElements, or that have no resource
            /// dictionary, are skipped. When nothing matches, the application resources are tried,
            /// and null is returned if the key is still missing.
            /// </summary>
            private object FindStaticResource(string key)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                    {
                        return value;
                    }
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                {
                    return appValue;
                }
                return null;
            }

            /// <summary>
            /// Asks each Element in parentValues, in order, to find the name and returns the first
            /// non-null hit. Entries that are not Elements are skipped, and null is returned when
            /// no entry knows the name.
            /// </summary>
            private object FindNamedElement(string name)
            {
                foreach (var parent in parentValues)
                {
                    if (parent is Element element)
                    {
                        var found = element.FindByName<object>(name);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
                return null;
            }
        }
    }
}
