 /*
  * Builds the item template for the remote controller list in the settings popup. Each item
  * becomes a bordered frame holding a three-column grid: the bound Name in the first column, then
  * an edit and a delete round button. The buttons do not use the item's own context for their
  * commands. They bind to commands on the binding context of the element named "UserSettingsPage"
  * and pass the row's item as the command parameter.
  */
 using Autofac;
 using Newtonsoft.Json;
 using Newtonsoft.Json.Linq;
 using Rg.Plugins.Popup.Pages;
 using Rg.Plugins.Popup.Services;
 using Xamarin.CommunityToolkit.ObjectModel;
 using Xamarin.Forms;
 using Xamarin.Forms.Xaml;
 using Matrix.Helpers;
 using Matrix.Resources;
 using Matrix.Shared;
 using Matrix.Shared.Enums;
 using Matrix.Shared.Interfaces;
 using Matrix.Shared.ViewModels;
 using Matrix.ViewModels;
 using Matrix.View.Controls;

 namespace Matrix.View.Popup
 {
     public partial class SettingsPopup : PopupPage, IView
     {
         private DataTemplate CreateRemoteControllerTemplate()
         {
             // The factory lambda runs each time the template is instantiated, so every row gets
             // its own frame, grid, label and buttons.
             return new DataTemplate(() =>
             {
                 var frame = new ThicknedFrame
                 {
                     BorderColor = (Color)FindResource("SecondaryColorLightTheme"),
                     CornerRadius = 6f,
                     HeightRequest = 75d,
                     VerticalOptions = LayoutOptions.Center
                 };

                 var grid = new Grid
                 {
                     Padding = new Thickness(10d),
                     ColumnSpacing = 10d
                 };
                 // The default star column takes whatever width remains after the two Auto
                 // columns, which size themselves to the buttons.
                 grid.ColumnDefinitions.Add(new ColumnDefinition());
                 grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                 grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                 var nameLabel = new Label
                 {
                     FontAttributes = FontAttributes.Bold,
                     HorizontalOptions = LayoutOptions.Center,
                     Style = (Style)FindResource("TextStyleLight"),
                     VerticalOptions = LayoutOptions.Center
                 };
                 // The binding resolves against the item the row is created for, so the item must
                 // expose a Name property.
                 nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                 grid.Children.Add(nameLabel);

                 // A row's BindingContext is the controller item, not the page view model, so
                 // command bindings need this element as an explicit source; it is looked up again
                 // for every instantiated row.
                 var settingsPage = this.FindByName<object>("UserSettingsPage");

                 var editButton = new ReactiveLayout
                 {
                     StyleId = "RemoteControllerEditButton"
                 };
                 Grid.SetColumn(editButton, 1);
                 editButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile(@"Images\EditMini.png"));
                 editButton.Style = (Style)FindResource("ReactiveMiniRoundButton");
                 // The "." parameter binding hands the whole row item to the command, so the
                 // command knows which controller to edit.
                 editButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("BindingContext.EditRemoteControllerCommand", source: settingsPage));
                 editButton.SetBinding(ReactiveLayout.TapCommandParameterProperty, new Binding("."));
                 editButton.VerticalOptions = LayoutOptions.Center;
                 grid.Children.Add(editButton);

                 var deleteButton = new ReactiveLayout
                 {
                     StyleId = "RemoteControllerDeleteButton",
                     AutomationId = "DeleteRemoteController"
                 };
                 Grid.SetColumn(deleteButton, 2);
                 deleteButton.FillingColor = (Color)FindResource("RedColor");
                 deleteButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile(@"Images\BinMini.png"));
                 deleteButton.MouseOverBorderColor = (Color)FindResource("RedColor");
                 deleteButton.Style = (Style)FindResource("ReactiveMiniRoundButton");
                 // Uses the same source and parameter pattern as the edit button, here targeting
                 // the delete command.
                 deleteButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("BindingContext.DeleteRemoteControllerCommand", source: settingsPage));
                 deleteButton.SetBinding(ReactiveLayout.TapCommandParameterProperty, new Binding("."));
                 deleteButton.VerticalOptions = LayoutOptions.Center;
                 grid.Children.Add(deleteButton);

                 // The grid is set through ContentTemplateProperty instead of a Content property.
                 frame.SetValue(ThicknedFrame.ContentTemplateProperty, grid);
                 return frame;
             });
         }
     }
 }
