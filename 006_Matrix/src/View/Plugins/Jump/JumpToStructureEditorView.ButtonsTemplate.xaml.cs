/*
 * Builds the popup's bottom button row as a DataTemplate, tied to the page's view model, the
 * MainSwap content switcher, StructuresList and DirectCheck. Cancel calls the view model's
 * CloseCommand. Forward and Done share one grid, and MainSwap's visibility flags decide which of
 * the two shows. Forward moves from the main content to the branch content. Done is enabled only
 * while DirectCheck is checked, and it then sets the jump type and closes the popup.
 */
using Matrix.View;
using Matrix.View.Controls;
using Matrix.Helpers;
using Matrix.Shared.ViewModels;
using Rg.Plugins.Popup.Pages;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Jump {
    public partial class JumpToStructureEditorView : PopupPage, Matrix.Shared.Interfaces.IView {

        private DataTemplate CreateButtonsTemplate() {
            // The lambda runs each time the template is instantiated, and it captures
            // StructuresList, MainSwap and DirectCheck as binding sources at that moment, so those
            // elements must already exist.
            return new DataTemplate(() => {
                var buttons = new StackLayout {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 10d,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.End
                };

                var cancelButton = new ReactiveLayout {
                    Text = Translate("CancelButton"),
                    Style = (Style)FindResource("ReactivePopupDownButton")
                };
                // Using source: this resolves the path against the page's BindingContext rather
                // than the template's own data context.
                cancelButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("BindingContext.CloseCommand", source: this));
                buttons.Children.Add(cancelButton);

                // Forward and Done both go into this grid's default cell, so they overlap, and
                // only their IsVisible bindings keep one of them hidden.
                var grid = new Grid {
                    VerticalOptions = LayoutOptions.End
                };

                var forwardButton = new ReactiveLayout {
                    Style = (Style)FindResource("ReactivePopupDownButton"),
                    Text = Translate("Forward")
                };
                forwardButton.SetValue(ReactiveLayout.ImagePositionProperty, ReactiveLayout.PositionEnum.Right);
                forwardButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\FrecciaDestraMini.png"));
                // Forward's enabled state follows StructuresList.SelectedItem through the
                // CheckCurrentConverter resource.
                forwardButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("SelectedItem", converter: (IValueConverter)FindResource("CheckCurrentConverter"), source: StructuresList));
                forwardButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsMainContentVisible", source: MainSwap));
                // Tapping Forward runs MainSwap's own swap command, which moves the popup to the
                // branch content where Done appears.
                forwardButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("SwapContentsCommand", source: MainSwap));
                grid.Children.Add(forwardButton);

                var doneButton = new ReactiveLayout {
                    Style = (Style)FindResource("ReactivePopupDownButton"),
                    Text = Translate("DoneButton")
                };
                // Done fires the view model's SetStructureJumpTypeCommand first, then the pop
                // command added to TapCommandsList, so the jump type is set before the popup
                // closes; a jump to copies of the set's grids is stored once they are copied.
                doneButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("BindingContext.SetStructureJumpTypeCommand", source: this));
                doneButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBranchContentVisible", source: MainSwap));

                // A second command for Done calls the app-level PopupNavigationCommand with a pop
                // instruction.
                var popCommand = new NewCommand();
                popCommand.SetBinding(NewCommand.CommandProperty, new Binding("PopupNavigationCommand", source: AppViewModel.App));
                popCommand.SetValue(NewCommand.CommandParameterProperty, new NavigationInfo { Command = Commands.PopupNavigationPop });
                ((Collection<NewCommand>)doneButton.GetValue(ReactiveLayout.TapCommandsListProperty)).Add(popCommand);

                // While DirectCheck is unchecked, this trigger disables Done, so no jump type can
                // be confirmed.
                var notDirectTrigger = new MultiTrigger(typeof(ReactiveLayout));
                notDirectTrigger.Conditions.Add(new BindingCondition {
                    Binding = new Binding("IsChecked", source: DirectCheck),
                    Value = "False"
                });
                notDirectTrigger.Setters.Add(new Setter {
                    Property = VisualElement.IsEnabledProperty,
                    Value = false
                });
                doneButton.Triggers.Add(notDirectTrigger);

                // While DirectCheck is checked, Done's tap parameter becomes "Direct".
                var directTrigger = new DataTrigger(typeof(ReactiveLayout)) {
                    Binding = new Binding("IsChecked", source: DirectCheck),
                    Value = "True"
                };
                directTrigger.Setters.Add(new Setter {
                    Property = ReactiveLayout.TapCommandParameterProperty,
                    Value = "Direct"
                });
                doneButton.Triggers.Add(directTrigger);

                grid.Children.Add(doneButton);
                buttons.Children.Add(grid);
                // The row holds Cancel on the left and the Forward/Done grid beside it, centred at
                // the bottom.
                return buttons;
            });
        }
    }
}
