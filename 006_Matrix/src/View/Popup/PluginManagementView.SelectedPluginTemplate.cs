using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    public partial class PluginManagementView : Rg.Plugins.Popup.Pages.PopupPage
    {

        /// <summary>
        /// Looks in the page's own resources first and falls back to the application dictionary, so
        /// a page-level key overrides an app-wide one. A key found in neither throws from the
        /// application indexer.
        /// </summary>
        object GetStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }

        DataTemplate LoadDataTemplate() {
            // Builds a new element tree on every call, one per item shown.
            return new DataTemplate(() => {
                var __frameBorder0 = new global::Xamarin.Forms.Frame();
                var __frameBorder1 = new global::Xamarin.Forms.Frame();
                var __ns0 = new NameScope();
                // Each templated tile gets its own name scope, so every tile can register
                // BorderItemColor2 without clashing with other tiles.
                NameScope.SetNameScope(__frameBorder0, __ns0);
                ((INameScope)__ns0).RegisterName("BorderItemColor2", __frameBorder1);
                if (__frameBorder1.StyleId == null)
                    __frameBorder1.StyleId = "BorderItemColor2";
                __frameBorder0.Padding = new Thickness(0);
                __frameBorder0.CornerRadius = 9f;
                __frameBorder0.BorderColor = (Color)GetStaticResource("SelectionColor");
                __frameBorder0.BackgroundColor = (Color)GetStaticResource("SelectionColor");
                // All three recognizers need a double tap and share one gesture, so a single
                // double tap opens the editor, sets the execution plugin and pops the popup.
                var __gestureTap0 = new global::Xamarin.Forms.TapGestureRecognizer();
                __gestureTap0.NumberOfTapsRequired = 2;
                __gestureTap0.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandProperty, new Binding{Path = "ShowPluginEditorCommand"});
                __frameBorder0.GestureRecognizers.Add(__gestureTap0);
                var __gestureTap1 = new global::Xamarin.Forms.TapGestureRecognizer();
                __gestureTap1.NumberOfTapsRequired = 2;
                __gestureTap1.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandProperty, new Binding{Path = "SetExecutionPluginCommand"});
                // The parameter is taken from the element named PluginManagementPopupView, looked
                // up when each tile is built; if that name is not registered yet, the source is
                // null and the command gets no page context.
                __gestureTap1.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandParameterProperty, new Binding{Source = this.FindByName<object>("PluginManagementPopupView"), Path = "BindingContext"});
                __frameBorder0.GestureRecognizers.Add(__gestureTap1);
                var __gestureTap2 = new global::Xamarin.Forms.TapGestureRecognizer();
                __gestureTap2.NumberOfTapsRequired = 2;
                // Bound to the shared AppViewModel rather than the tile's context, because the
                // tile's binding context is the plugin item, which has no navigation command.
                __gestureTap2.SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandProperty, new Binding{Source = global::Matrix.Shared.ViewModels.AppViewModel.App, Path = "PopupNavigationCommand"});
                __gestureTap2.CommandParameter = new global::Matrix.Shared.ViewModels.NavigationInfo {
                    Command = Matrix.Shared.ViewModels.Commands.PopupNavigationPop
                };
                __frameBorder0.GestureRecognizers.Add(__gestureTap2);
                __frameBorder1.Padding = new Thickness(10);
                // Background and border both follow ItemColor, so the inner frame shows as one
                // flat coloured tile inside the outer selection-coloured frame.
                __frameBorder1.SetBinding(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, new Binding{Path = "ItemColor"});
                __frameBorder1.SetBinding(global::Xamarin.Forms.Frame.BorderColorProperty, new Binding{Path = "ItemColor"});
                __frameBorder1.CornerRadius = 6f;
                __frameBorder1.Margin = new Thickness(20);
                var __stackLayout0 = new global::Xamarin.Forms.StackLayout();
                __stackLayout0.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                __stackLayout0.Margin = new Thickness(10);
                __stackLayout0.Spacing = 10.0000000;
                var __embeddedImage0 = new global::Matrix.View.Controls.EmbeddedImage();
                __embeddedImage0.SetBinding(global::Matrix.View.Controls.EmbeddedImage.EmbeddedImageSourceProperty, new Binding{Path = "ImagePath"});
                __embeddedImage0.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand;
                __embeddedImage0.VerticalOptions = global::Xamarin.Forms.LayoutOptions.CenterAndExpand;
                __stackLayout0.Children.Add(__embeddedImage0);
                var __label0 = new global::Xamarin.Forms.Label();
                __label0.SetBinding(global::Xamarin.Forms.Label.TextProperty, new Binding{Converter = (IValueConverter)GetStaticResource("TranslateConverter"), Path = "Name"});
                __label0.Style = (Style)GetStaticResource("TextStyleDark");
                __label0.LineBreakMode = global::Xamarin.Forms.LineBreakMode.WordWrap;
                __label0.HorizontalTextAlignment = (Xamarin.Forms.TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
                __label0.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.Center;
                __label0.Margin = new Thickness(0, 5, 0, 0);
                var __databinding0 = new global::Xamarin.Forms.DataTrigger(typeof(global::Xamarin.Forms.Label)) {
                    // The trigger watches the inner frame's colour, which follows ItemColor; only
                    // an exact White switches the name to the dark text colour, and any other
                    // colour keeps the TextStyleDark colour.
                    Binding = new Binding{Source = __frameBorder1, Path = "BackgroundColor"},
                    Value = "White"
                };
                __databinding0.Setters.Add(new Setter {
                    Property = global::Xamarin.Forms.Label.TextColorProperty,
                    Value = (Color.FromRgba(27, 46, 64, 255))//"#1b2e40"
                });
                __label0.Triggers.Add(__databinding0);
                __stackLayout0.Children.Add(__label0);
                __frameBorder1.Content = __stackLayout0;
                __frameBorder0.Content = __frameBorder1;
                return __frameBorder0;
            });
        }
    }
}
