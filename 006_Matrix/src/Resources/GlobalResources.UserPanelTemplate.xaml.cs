/*
 * Builds, in code, the control tree for a right-aligned user side panel. The panel is a rounded
 * bar holding a scrollable column: a header (settings button, round profile picture with an edit
 * button, user name, change-user button) sits above a white menu area (settings and info entries
 * over a preview image, plus a version label). LoadDataTemplate creates each control, takes
 * colors, styles and the image converter from application resources through GetResource, and gets
 * localized captions through Translate. Taps are wired by binding command names that resolve
 * against whatever BindingContext the returned panel inherits. Buttons that navigate also carry a
 * NavigationInfo parameter naming the command kind and target view.
 */
using System;

using Matrix.View.Controls;
using Matrix.Helpers;
using Matrix.Shared.ViewModels;

using Syncfusion.XForms.Border;
using Syncfusion.XForms.TextInputLayout;

using Rg.Plugins.Popup.Extensions;
using Matrix.View.Editor;
using Matrix.View.Popup;

using Xamarin.CommunityToolkit.UI.Views.Options;
using SimpleImageButton;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;

namespace Matrix.Resources
{
    public partial class GlobalResources : ResourceDictionary
    {
        public string NavigationText { get; set; }

        private sealed partial class UserPanelTemplate
        {
            /// <summary>
            /// Each call creates a new tree and returns its root SfBorder as object, so every
            /// templated instance gets its own controls. All bindings except the version span have
            /// no explicit source, so they depend on the BindingContext given to the returned
            /// border.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // A width of 425 with HorizontalOptions End keeps the panel at the right edge of
                // its container, and FillAndExpand stretches it to full height.
                var panelBorder = new SfBorder();
                panelBorder.BackgroundColor = (Color)GetResource("PanelBarColor");
                panelBorder.CornerRadius = new Thickness(9, 0, 0, 9);
                panelBorder.BorderWidth = 0;
                panelBorder.WidthRequest = 425;
                panelBorder.VerticalOptions = LayoutOptions.FillAndExpand;
                panelBorder.HorizontalOptions = LayoutOptions.End;

                // The scroll view wraps both the header and the menu, so the whole panel scrolls
                // when it is taller than the available space.
                var scroll = new ScrollView();
                var content = new StackLayout { Spacing = 0 };

                var header = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Start,
                    Spacing = 30,
                    Padding = new Thickness(15)
                };

                var toolbar = new StackLayout { Orientation = StackOrientation.Horizontal };

                // EndAndExpand pushes this button to the far right of the horizontal toolbar. Its
                // parameter sets NavigationParent, which the menu settings entry further down
                // omits, although both bind OpenSettingsCommand.
                var settingsButton = new ReactiveLayout();
                settingsButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\ImpostazioniMini.png"));
                settingsButton.Style = (Style)GetResource("ReactiveMenuButton");
                settingsButton.SetValue(ReactiveLayout.BorderColorProperty, Color.Transparent);
                settingsButton.SetValue(ReactiveLayout.MouseOverBorderColorProperty, Color.White);
                settingsButton.FillingColor = (Color)GetResource("SecondaryColorLightTheme");
                settingsButton.HorizontalOptions = LayoutOptions.EndAndExpand;
                settingsButton.SetBinding(ReactiveLayout.TapCommandProperty, "OpenSettingsCommand");
                settingsButton.SetValue(ReactiveLayout.TapCommandParameterProperty, new NavigationInfo
                {
                    Command = Commands.PopupNavigationPush,
                    NavigationTarget = "Matrix.View.Popup.SettingsPopup",
                    NavigationParent = "Matrix.Resources.GlobalResources"
                });
                toolbar.Children.Add(settingsButton);
                header.Children.Add(toolbar);

                var userBox = new StackLayout { HorizontalOptions = LayoutOptions.Center };

                // Row 1 and column 1 are fixed at 75, and the frame spans all four cells, so the
                // Auto row and column take the rest of its 150 request. The edit button then sits
                // in the bottom-right 75x75 cell and overlaps the lower-right quarter of the
                // picture.
                var userGrid = new Grid();
                userGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                userGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(75) });
                userGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                userGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(75) });

                // A CornerRadius of 75 is half of the 150x150 request, which turns the frame into
                // a circle.
                var profileFrame = new ThicknedFrame
                {
                    HeightRequest = 150,
                    WidthRequest = 150,
                    CornerRadius = 75,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                profileFrame.SetValue(ThicknedFrame.BorderWidthProperty, new Thickness(2));
                profileFrame.SetValue(ThicknedFrame.BorderColorProperty, Color.White);
                Grid.SetColumnSpan(profileFrame, 2);
                Grid.SetRowSpan(profileFrame, 2);

                var profileImage = new Image { Aspect = Aspect.AspectFill };
                // The image path comes from CurrentUserProfileImagePath after it passes through
                // the DynamicImagePathConverter resource. The Image itself is then stored as the
                // frame's ContentTemplateProperty value.
                profileImage.SetBinding(Image.SourceProperty, new Binding("CurrentUserProfileImagePath", converter: (IValueConverter)GetResource("DynamicImagePathConverter")));
                profileFrame.SetValue(ThicknedFrame.ContentTemplateProperty, profileImage);
                userGrid.Children.Add(profileFrame);

                var editUserButton = new ReactiveLayout();
                editUserButton.Style = (Style)GetResource("ReactiveMenuButton");
                editUserButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\EditMini.png"));
                editUserButton.FillingColor = (Color)GetResource("ButtonBackgroundColorOpacity");
                // This is white at about 30% alpha, so the button border shows faintly until the
                // mouse-over color replaces it with solid white.
                editUserButton.SetValue(ReactiveLayout.BorderColorProperty, new Color(1, 1, 1, 0.3019607961177826));
                editUserButton.SetValue(ReactiveLayout.MouseOverBorderColorProperty, Color.White);
                editUserButton.VerticalOptions = LayoutOptions.End;
                editUserButton.HorizontalOptions = LayoutOptions.End;
                Grid.SetColumn(editUserButton, 1);
                Grid.SetRow(editUserButton, 1);
                editUserButton.SetBinding(ReactiveLayout.TapCommandProperty, "EditUserCommand");
                // Context "Edit" travels to EditUserCommand together with the popup target inside
                // the same NavigationInfo.
                editUserButton.SetValue(ReactiveLayout.TapCommandParameterProperty, new NavigationInfo
                {
                    Command = Commands.PopupNavigationPush,
                    Context = "Edit",
                    NavigationTarget = "Matrix.View.Popup.AddEditUserPopup"
                });
                userGrid.Children.Add(editUserButton);
                userBox.Children.Add(userGrid);

                var userNameLabel = new Label();
                userNameLabel.SetBinding(Label.TextProperty, "CurrentUserName");
                userNameLabel.Style = (Style)GetResource("HeaderTextStyleDark");
                userNameLabel.FontSize = 27;
                userNameLabel.HorizontalOptions = LayoutOptions.Center;
                userBox.Children.Add(userNameLabel);
                header.Children.Add(userBox);

                var changeUserButton = new ReactiveLayout();
                changeUserButton.Style = (Style)GetResource("ReactivePopupDownButton");
                changeUserButton.Text = Translate("ChangeUserButton");
                changeUserButton.MouseOverBorderColor = (Color)GetResource("ButtonMouseOverBorderColor");
                changeUserButton.HeightRequest = 40;
                changeUserButton.SetBinding(ReactiveLayout.TapCommandProperty, "ChangeUserCommand");
                // This uses Commands.NavigationPush, not the PopupNavigationPush used by the other
                // buttons, so ChooseUserView is reached through page navigation rather than as a
                // popup.
                changeUserButton.SetValue(ReactiveLayout.TapCommandParameterProperty, new NavigationInfo
                {
                    Command = Commands.NavigationPush,
                    NavigationTarget = "Matrix.View.Editor.ChooseUserView"
                });
                header.Children.Add(changeUserButton);
                content.Children.Add(header);

                var menuBorder = new SfBorder();
                menuBorder.BackgroundColor = Color.White;
                menuBorder.BorderColor = (Color)GetResource("SecondaryColorLightTheme");
                menuBorder.CornerRadius = new Thickness(0);
                menuBorder.BorderWidth = 0;
                menuBorder.VerticalOptions = LayoutOptions.FillAndExpand;

                // Row 0 is star-sized and holds the menu entries, while the Auto row 1 holds the
                // version label. The preview image spans both rows and is added first, so the
                // children added later are drawn over it, and EndAndExpand anchors it to the
                // bottom.
                var menuGrid = new Grid();
                menuGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                menuGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var previewImage = new Image
                {
                    Source = ImageSource.FromFile("Images\\EntityPreview500.png"),
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                Grid.SetRowSpan(previewImage, 2);
                menuGrid.Children.Add(previewImage);

                var menuList = new StackLayout { Padding = new Thickness(15) };
                Grid.SetRow(menuList, 0);

                var menuSettingsButton = new ReactiveLayout();
                menuSettingsButton.Style = (Style)GetResource("ReactiveMenuListButton");
                menuSettingsButton.Text = Translate("SettingsButton");
                menuSettingsButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\ImpostazioniMiniN.png"));
                // The normal and mouse-over images are separate files, so hovering swaps the icon.
                menuSettingsButton.SetValue(ReactiveLayout.MouseOverImageProperty, ImageSource.FromFile("Images\\ImpostazioniMini.png"));
                menuSettingsButton.SetBinding(ReactiveLayout.TapCommandProperty, "OpenSettingsCommand");
                menuSettingsButton.SetValue(ReactiveLayout.TapCommandParameterProperty, new NavigationInfo
                {
                    Command = Commands.PopupNavigationPush,
                    NavigationTarget = "Matrix.View.Popup.SettingsPopup"
                });
                menuList.Children.Add(menuSettingsButton);

                var infoButton = new ReactiveLayout();
                infoButton.Style = (Style)GetResource("ReactiveMenuListButton");
                infoButton.Text = Translate("InfoAndHelp");
                infoButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\SFInfoMiniN.png"));
                infoButton.SetValue(ReactiveLayout.MouseOverImageProperty, ImageSource.FromFile("Images\\SFInfoMini.png"));
                // No TapCommandParameter is set here, unlike the other menu entry, so
                // OpenInfoAndHelp receives none from this layout.
                infoButton.SetBinding(ReactiveLayout.TapCommandProperty, "OpenInfoAndHelp");
                menuList.Children.Add(infoButton);
                menuGrid.Children.Add(menuList);

                var versionLabel = new Label();
                versionLabel.Style = (Style)GetResource("GrayText");
                Grid.SetRow(versionLabel, 1);
                versionLabel.Margin = new Thickness(15);

                // The label is built from a fixed "V: " span followed by a span bound OneWay to
                // SoftwareVersion on AppViewModel.App. For example, a version string "2.1" shows
                // as "V: 2.1" whatever the panel's BindingContext is.
                var versionText = new FormattedString();
                versionText.Spans.Add(new Span { Text = "V: " });
                var versionSpan = new Span();
                versionSpan.SetBinding(Span.TextProperty, new Binding("SoftwareVersion", BindingMode.OneWay, source: AppViewModel.App));
                versionText.Spans.Add(versionSpan);
                versionLabel.FormattedText = versionText;
                menuGrid.Children.Add(versionLabel);

                // Assembly runs inside out: the menu grid goes into its border, that border is
                // appended under the header, the column goes into the scroll view, and the scroll
                // view goes into the outer panel border that is returned.
                menuBorder.Content = menuGrid;
                content.Children.Add(menuBorder);
                scroll.Content = content;
                panelBorder.Content = scroll;
                return panelBorder;
            }

            /// <summary>
            /// Reads Application.Current.Resources by key once, at build time. Later changes to a
            /// resource therefore do not reach controls already built. A missing key, or a value of
            /// another type than the caller's cast, fails while the template is being created.
            /// </summary>
            private static object GetResource(string key)
            {
                return Application.Current.Resources[key];
            }

            private static string Translate(string key)
            {
                // Runs TranslateExtension directly, passing a null service provider, and casts the
                // result to string. Captions are fixed when the tree is built and do not follow a
                // later language change.
                return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
            }
        }
    }

}
