/*
 * Builds, in code, the panel that shows the execution plugin selected in the grid's working area.
 * It has a header with a coloured icon, the plugin name and a follow-jump button, then a row with
 * edit and delete buttons. The root's BindingContext is bound to GridWorkingArea's
 * SelectedCellExecutionPlugin, so each "." binding below reads that plugin through
 * PluginWorkItemDataRetrieverConverter, and the converter parameter picks what comes back.
 * Commands and follow-jump data are bound straight to GridWorkingArea's context instead, and
 * LateralPanelsPopups supplies the close command.
 */
using Autofac;
using Matrix.Helpers;
using Matrix.View.Controls;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Editor
{
    public partial class GridEditorView : Matrix.View.Controls.DisposableContent
    {
        /// <summary>
        /// Assembles the whole view tree and returns its root StackLayout as object.
        /// </summary>
        private object LoadPluginDetailsTemplate()
        {
            var pluginDetailsView = new StackLayout
            {
                Margin = new Thickness(10),
                Spacing = 10
            };
            // Gives the root its own name scope and registers it as PluginDetailsView, so name
            // lookups against this tree resolve the root by that name.
            var nameScope = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(pluginDetailsView, nameScope);
            ((Xamarin.Forms.Internals.INameScope)nameScope).RegisterName("PluginDetailsView", pluginDetailsView);
            pluginDetailsView.StyleId = "PluginDetailsView";
            // Child elements inherit this context, so it must be set before the plugin bindings
            // below can resolve against the selected plugin.
            pluginDetailsView.SetBinding(BindableObject.BindingContextProperty,
                new Binding("BindingContext.SelectedCellExecutionPlugin", source: GridWorkingArea));

            // The same converter instance is shared by the icon, name, edit and delete bindings;
            // only the parameter string differs.
            var pluginConverter = (IValueConverter)FindStaticResource("PluginWorkItemDataRetrieverConverter");
            var buttonStyle = (Style)FindStaticResource("ReactivePopupDownButton");

            // The auto-width column holds the icon and the star column takes the remaining width
            // for the name. Row 0 is the icon and name, and row 1 is the follow-jump button.
            var headerGrid = new Grid { VerticalOptions = LayoutOptions.Center };
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition());
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var iconFrame = new Frame
            {
                Padding = new Thickness(10),
                CornerRadius = 6,
                HeightRequest = 50,
                WidthRequest = 50,
                VerticalOptions = LayoutOptions.Center
            };
            // Row is left at its default of 0, beside the name label in column 1.
            Grid.SetColumn(iconFrame, 0);
            iconFrame.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding(".", converter: pluginConverter, converterParameter: "Color"));

            var icon = new EmbeddedImage
            {
                HeightRequest = 35,
                WidthRequest = 35,
                VerticalOptions = LayoutOptions.Center
            };
            icon.SetBinding(EmbeddedImage.EmbeddedImageSourceProperty,
                new Binding(".", converter: pluginConverter, converterParameter: "Image"));
            iconFrame.Content = icon;
            headerGrid.Children.Add(iconFrame);

            var nameLabel = new TranslatedLabel
            {
                LineBreakMode = LineBreakMode.WordWrap,
                Style = (Style)FindStaticResource("HeaderTextStyleLight"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(nameLabel, 1);
            nameLabel.SetBinding(TranslatedLabel.TranslatedTextProperty,
                new Binding(".", converter: pluginConverter, converterParameter: "Name"));
            headerGrid.Children.Add(nameLabel);

            var followJumpButton = new ReactiveLayout
            {
                HeightRequest = 150,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.Center,
                Style = buttonStyle
            };
            // Placed in the second row and spanning both columns, so it sits centred under the
            // icon and name.
            Grid.SetRow(followJumpButton, 1);
            Grid.SetColumn(followJumpButton, 0);
            Grid.SetColumnSpan(followJumpButton, 2);
            followJumpButton.SetBinding(ReactiveLayout.ImageProperty,
                new Binding("BindingContext.FollowJumpGrid.PreviewImage", BindingMode.OneWay,
                    (IValueConverter)FindStaticResource("DynamicImagePathConverter"), source: GridWorkingArea));
            // Puts the preview image above the button text.
            followJumpButton.SetValue(ReactiveLayout.ImagePositionProperty, ReactiveLayout.PositionEnum.Top);
            // ItemsToVisibilityConverter turns the FollowJumpGrid value into the visibility flag,
            // so the button is hidden according to that converter's result.
            followJumpButton.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("BindingContext.FollowJumpGrid", BindingMode.OneWay,
                    (IValueConverter)FindStaticResource("ItemsToVisibilityConverter"), source: GridWorkingArea));
            // The primary tap command is the lateral popup's CloseCommand, not a follow-jump
            // command.
            followJumpButton.SetBinding(ReactiveLayout.TapCommandProperty,
                new Binding("CloseCommand", source: LateralPanelsPopups));
            followJumpButton.SetBinding(ReactiveLayout.TextProperty,
                new Binding("BindingContext.FollowJumpGrid.Name", BindingMode.OneWay, source: GridWorkingArea));

            // FollowJumpCommand is added as an extra entry in the button's TapCommandsList, next
            // to the close command. The cast assumes that property already holds a
            // Collection<NewCommand>; if it held null, the Add call would throw.
            var followJumpCommand = new NewCommand();
            followJumpCommand.SetBinding(NewCommand.CommandProperty,
                new Binding("BindingContext.FollowJumpCommand", source: GridWorkingArea));
            ((Collection<NewCommand>)followJumpButton.GetValue(ReactiveLayout.TapCommandsListProperty)).Add(followJumpCommand);
            headerGrid.Children.Add(followJumpButton);

            pluginDetailsView.Children.Add(headerGrid);

            // Holds the edit and delete buttons side by side below the header.
            var actionsLayout = new StackLayout { Orientation = StackOrientation.Horizontal };

            var editButton = new ReactiveLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Style = buttonStyle,
                Text = Translate("EditButton")
            };
            editButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\EditMini.png"));
            // Converter parameter MatchActionTypeConfig controls whether editing is offered for
            // this plugin.
            editButton.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(".", converter: pluginConverter, converterParameter: "MatchActionTypeConfig"));
            editButton.SetBinding(ReactiveLayout.TapCommandProperty,
                new Binding("BindingContext.ShowExecutionPluginConfigInfoCommand", source: GridWorkingArea));
            // The command parameter is the selected cell, not the plugin that is the view's own
            // context. The delete button below does the same.
            editButton.SetBinding(ReactiveLayout.TapCommandParameterProperty,
                new Binding("BindingContext.SelectedCell", source: GridWorkingArea));
            actionsLayout.Children.Add(editButton);

            // Fill and both hover colours use the same RedColor, so the delete button's colour
            // does not change on mouse-over.
            var redColor = (Color)FindStaticResource("RedColor");
            var deleteButton = new ReactiveLayout
            {
                FillingColor = redColor,
                MouseOverBorderColor = redColor,
                MouseOverFillingColor = redColor,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Style = buttonStyle,
                Text = Translate("DeleteButton")
            };
            deleteButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\BinMini.png"));
            // Converter parameter Erasable decides whether the delete button is shown.
            deleteButton.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(".", converter: pluginConverter, converterParameter: "Erasable"));
            deleteButton.SetBinding(ReactiveLayout.TapCommandProperty,
                new Binding("BindingContext.DeleteExecutionPluginCommand", source: GridWorkingArea));
            deleteButton.SetBinding(ReactiveLayout.TapCommandParameterProperty,
                new Binding("BindingContext.SelectedCell", source: GridWorkingArea));
            actionsLayout.Children.Add(deleteButton);

            pluginDetailsView.Children.Add(actionsLayout);

            return pluginDetailsView;
        }
    }
}
