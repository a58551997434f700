/*
 * Builds in code the item template for the plugin list in the plugin management popup. Each item
 * becomes a rounded tile in the selection color, with an inner frame colored by the item's
 * ItemColor that holds the item's image and translated name. Resources are looked up on the page
 * first, then on the application. Three double-tap recognizers on the tile bind to the item's
 * editor command, the execution-plugin command and the app-wide popup navigation command, which
 * pops the popup.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    public partial class PluginManagementView : Rg.Plugins.Popup.Pages.PopupPage
    {

        /// <summary>
        /// Entries in the page's own Resources shadow application entries with the same key.
        /// Application.Current.Resources is used only when the page has no entry for the key.
        /// </summary>
        object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// The factory lambda runs once for each item view that is created, so every tile gets
        /// fresh controls and its own name scope.
        /// </summary>
        DataTemplate LoadDataTemplate() {
            return new DataTemplate(() => {
                var tile = new global::Xamarin.Forms.Frame();
                var borderItemColor = new global::Xamarin.Forms.Frame();
                var nameScope = new NameScope();
                // The name scope is per tile, so each item's "BorderItemColor2" is registered
                // separately and the names do not clash between items.
                NameScope.SetNameScope(tile, nameScope);
                ((INameScope)nameScope).RegisterName("BorderItemColor2", borderItemColor);
                if (borderItemColor.StyleId == null)
                    borderItemColor.StyleId = "BorderItemColor2";
                tile.Padding = new Thickness(0);
                tile.CornerRadius = 9f;
                // The cast throws if the resource is not a Color.
                tile.BorderColor = (Color)GetStaticResource("SelectionColor");
                tile.BackgroundColor = (Color)GetStaticResource("SelectionColor");
                var showEditorTap = new global::Xamarin.Forms.TapGestureRecognizer();
                showEditorTap.NumberOfTapsRequired = 2;
                // With no Source set, this binding resolves against the tile's binding context,
                // which is the list item.
                showEditorTap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandProperty, new Binding{Path = "ShowPluginEditorCommand"});
                tile.GestureRecognizers.Add(showEditorTap);
                var setExecutionPluginTap = new global::Xamarin.Forms.TapGestureRecognizer();
                setExecutionPluginTap.NumberOfTapsRequired = 2;
                setExecutionPluginTap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandProperty, new Binding{Path = "SetExecutionPluginCommand"});
                // The parameter is the BindingContext of the page element named
                // PluginManagementPopupView, not the item. That element is looked up when each
                // tile is built.
                setExecutionPluginTap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandParameterProperty, new Binding{Source = this.FindByName<object>("PluginManagementPopupView"), Path = "BindingContext"});
                tile.GestureRecognizers.Add(setExecutionPluginTap);
                var closePopupTap = new global::Xamarin.Forms.TapGestureRecognizer();
                closePopupTap.NumberOfTapsRequired = 2;
                // The source is the static AppViewModel.App, so this binding does not depend on
                // the item's context.
                closePopupTap.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandProperty, new Binding{Source = global::Matrix.Shared.ViewModels.AppViewModel.App, Path = "PopupNavigationCommand"});
                // The parameter is a fixed value rather than a binding. Each tile gets its own
                // NavigationInfo asking for a popup pop.
                closePopupTap.CommandParameter = new global::Matrix.Shared.ViewModels.NavigationInfo {
                    Command = Matrix.Shared.ViewModels.Commands.PopupNavigationPop
                };
                tile.GestureRecognizers.Add(closePopupTap);
                borderItemColor.Padding = new Thickness(10);
                // The background and border both bind to ItemColor, so the inner frame shows as
                // one solid block of that color.
                borderItemColor.SetBinding(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, new Binding{Path = "ItemColor"});
                borderItemColor.SetBinding(global::Xamarin.Forms.Frame.BorderColorProperty, new Binding{Path = "ItemColor"});
                borderItemColor.CornerRadius = 6f;
                borderItemColor.Margin = new Thickness(20);
                var content = new global::Xamarin.Forms.StackLayout();
                content.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                content.Margin = new Thickness(10);
                content.Spacing = 10.0000000;
                var image = new global::Matrix.View.Controls.EmbeddedImage();
                image.SetBinding(global::Matrix.View.Controls.EmbeddedImage.EmbeddedImageSourceProperty, new Binding{Path = "ImagePath"});
                image.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand;
                image.VerticalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand;
                content.Children.Add(image);
                var nameLabel = new global::Xamarin.Forms.Label();
                nameLabel.SetBinding(global::Xamarin.Forms.Label.TextProperty, new Binding{Converter = (IValueConverter)GetStaticResource("TranslateConverter"), Path = "Name"});
                nameLabel.Style = (Style)GetStaticResource("TextStyleDark");
                nameLabel.LineBreakMode = global::Xamarin.Forms.LineBreakMode.WordWrap;
                // The string "Center" goes through TextAlignmentConverter to get
                // TextAlignment.Center.
                nameLabel.HorizontalTextAlignment = (Xamarin.Forms.TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
                nameLabel.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                nameLabel.Margin = new Thickness(0, 5, 0, 0);
                // The trigger watches the inner frame's BackgroundColor. When it matches "White",
                // the setter overrides the text color from TextStyleDark with a dark blue.
                var whiteTileTrigger = new global::Xamarin.Forms.DataTrigger(typeof(global::Xamarin.Forms.Label)) {
                    Binding = new Binding{Source = borderItemColor, Path = "BackgroundColor"},
                    Value = "White"
                };
                whiteTileTrigger.Setters.Add(new Setter {
                    Property = global::Xamarin.Forms.Label.TextColorProperty,
                    Value = (Color.FromRgba(27, 46, 64, 255))//"#1b2e40"
                });
                nameLabel.Triggers.Add(whiteTileTrigger);
                content.Children.Add(nameLabel);
                borderItemColor.Content = content;
                // The outer frame has zero padding and the inner frame has a margin of 20, so a
                // 20-unit band of the selection color surrounds the item-colored frame.
                tile.Content = borderItemColor;
                return tile;
            });
        }
    }
}
