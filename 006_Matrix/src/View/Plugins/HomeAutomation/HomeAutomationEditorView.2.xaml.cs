using ExtendedControls.ExtCollectionView.XForms.Control;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.HomeAutomation
{
    public partial class HomeAutomationEditorView : PopupPage, IView
	{
        /// <summary>
        /// Holds this instance; set first in InitializeComponent so the item template loaders can
        /// reach the page as their root.
        /// </summary>
        private HomeAutomationEditorView Page;
        private ExtendedCollectionView RemoteControlsListView;
        private DListView RemoteButtonsListView;
        private Grid EmptyView;
        private ReactiveLayout DoneButton;

        private static object StaticResource(string key)
        {
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Evaluates the translation markup extension by hand with no service provider, returning
        /// the localized text for the key.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)((IMarkupExtension)new Matrix.Helpers.TranslateExtension { Text = key }).ProvideValue(null);
        }

        private void InitializeComponent()
        {
            var popupLayout = new DPopupLayout();
            var headerGrid = new Grid();
            var titleGrid = new Grid();
            var pluginImage = new EmbeddedImage();
            var pluginNameLabel = new Label();
            var closeButton = new ReactiveLayout();
            var contentGrid = new Grid();
            var editorGrid = new Grid();
            var remoteControlsGrid = new Grid();
            var remoteControllersLabel = new Label();
            var remoteButtonsGrid = new Grid();
            var buttonsLabel = new Label();
            var selectRemoteInfoView = new InfoView();
            var selectRemoteLabel = new Label();
            var noRemoteControlsInfoView = new InfoView();
            var noRemoteControlsLabel = new Label();
            var configNewRemoteInfoView = new InfoView();
            var configNewRemoteLabel = new Label();
            var settingsButton = new ReactiveLayout();
            var buttonsStack = new StackLayout();
            var cancelButton = new ReactiveLayout();

            Page = this;
            RemoteControlsListView = new ExtendedCollectionView();
            RemoteButtonsListView = new DListView();
            EmptyView = new Grid();
            DoneButton = new ReactiveLayout();

            CloseWhenBackgroundIsClicked = false;
            Animation = new ScaleAnimation
            {
                PositionIn = MoveAnimationOptions.Center,
                PositionOut = MoveAnimationOptions.Center,
                ScaleIn = 0d,
                ScaleOut = 0d,
                DurationIn = 250,
                DurationOut = 250,
                EasingIn = Easing.SinOut,
                EasingOut = Easing.SinIn,
                HasBackgroundAnimation = true
            };

            popupLayout.BackgroundColor = (Color)StaticResource("PanelBarColor");
            popupLayout.Margin = new Thickness(10);
            popupLayout.WidthRequest = 750;
            popupLayout.VerticalOptions = LayoutOptions.Center;
            popupLayout.HorizontalOptions = LayoutOptions.Center;

            // Header
            headerGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = 50 },
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = 50 }
            };

            titleGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Auto }
            };
            titleGrid.ColumnSpacing = 10;
            titleGrid.HorizontalOptions = LayoutOptions.Center;
            Grid.SetColumn(titleGrid, 1);
            titleGrid.SetBinding(BindingContextProperty, new Binding("StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.Current", source: AppViewModel.App));

            pluginImage.SetBinding(EmbeddedImage.EmbeddedImageSourceProperty, new Binding(".", converter: (IValueConverter)StaticResource("PluginWorkItemDataRetrieverConverter"), converterParameter: "Image"));
            pluginImage.HeightRequest = 25;
            pluginImage.WidthRequest = 25;
            pluginImage.VerticalOptions = LayoutOptions.Center;
            titleGrid.Children.Add(pluginImage);

            pluginNameLabel.SetBinding(Label.TextProperty, new Binding(".", converter: (IValueConverter)StaticResource("PluginWorkItemDataRetrieverConverter"), converterParameter: "Name"));
            pluginNameLabel.Style = (Style)StaticResource("HeaderTextStyleDark");
            pluginNameLabel.VerticalOptions = LayoutOptions.Center;
            Grid.SetColumn(pluginNameLabel, 1);
            titleGrid.Children.Add(pluginNameLabel);

            headerGrid.Children.Add(titleGrid);

            closeButton.Style = (Style)StaticResource("ReactiveUpClosePopupButton");
            Grid.SetColumn(closeButton, 2);
            closeButton.SetBinding(ReactiveLayout.TapCommandProperty, "ClosePluginEditorViewCommand");
            headerGrid.Children.Add(closeButton);

            popupLayout.SetValue(DPopupLayout.HeaderTemplateProperty, headerGrid);

            // Content
            contentGrid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = GridLength.Auto }
            };
            contentGrid.RowSpacing = 10;
            contentGrid.Padding = new Thickness(6);

            editorGrid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto }
            };
            editorGrid.RowSpacing = 6;
            editorGrid.SetBinding(IsVisibleProperty, new Binding("IsVisible", converter: (IValueConverter)StaticResource("InverseBooleanConverter"), source: EmptyView));

            remoteControlsGrid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto }
            };

            remoteControllersLabel.Text = Translate("RemoteControllers");
            remoteControllersLabel.VerticalOptions = LayoutOptions.Start;
            remoteControllersLabel.Style = (Style)StaticResource("GrayHeaderText");
            remoteControllersLabel.Margin = new Thickness(10, 10, 10, 0);
            remoteControlsGrid.Children.Add(remoteControllersLabel);

            RemoteControlsListView.OrientationMode = ExtendedCollectionView.OrientationModeEnum.Horizontal;
            RemoteControlsListView.SetBinding(ExtendedCollectionView.ItemsSourceProperty, "RemoteControlsCollection");
            RemoteControlsListView.SetBinding(ExtendedCollectionView.SelectedItemProperty, new Binding("SelectedRemoteCtrl", BindingMode.TwoWay));
            RemoteControlsListView.SetValue(ExtendedCollectionView.ItemsSizeProperty, 150d);
            RemoteControlsListView.ItemsSpacing = 10;
            RemoteControlsListView.HeightRequest = 100;
            RemoteControlsListView.VerticalOptions = LayoutOptions.Start;
            Grid.SetRow(RemoteControlsListView, 1);

            var remoteControlItemLoader = new RemoteControlItemTemplate { root = this };
            var remoteControlItemTemplate = new DataTemplate(remoteControlItemLoader.LoadDataTemplate);
            remoteControlItemLoader.parentValues = new object[] { remoteControlItemTemplate, RemoteControlsListView, remoteControlsGrid, editorGrid, contentGrid, popupLayout, this };
            RemoteControlsListView.SetValue(ExtendedCollectionView.ItemTemplateProperty, remoteControlItemTemplate);

            var remoteControlSelectedLoader = new RemoteControlSelectedItemTemplate { root = this };
            var remoteControlSelectedTemplate = new DataTemplate(remoteControlSelectedLoader.LoadDataTemplate);
            remoteControlSelectedLoader.parentValues = new object[] { remoteControlSelectedTemplate, RemoteControlsListView, remoteControlsGrid, editorGrid, contentGrid, popupLayout, this };
            RemoteControlsListView.SetValue(ExtendedCollectionView.SelectedItemTemplateProperty, remoteControlSelectedTemplate);

            remoteControlsGrid.Children.Add(RemoteControlsListView);
            editorGrid.Children.Add(remoteControlsGrid);

            remoteButtonsGrid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Star }
            };
            Grid.SetRow(remoteButtonsGrid, 2);
            remoteButtonsGrid.RowSpacing = 0;

            buttonsLabel.Text = Translate("Buttons");
            buttonsLabel.VerticalOptions = LayoutOptions.Start;
            buttonsLabel.Style = (Style)StaticResource("GrayHeaderText");
            buttonsLabel.Margin = new Thickness(10, 0, 10, 10);
            remoteButtonsGrid.Children.Add(buttonsLabel);

            selectRemoteInfoView.VerticalOptions = LayoutOptions.Center;
            Grid.SetRow(selectRemoteInfoView, 1);
            selectRemoteInfoView.Margin = new Thickness(10, 0, 10, 10);
            selectRemoteInfoView.SetBinding(IsVisibleProperty, new Binding("IsVisible", converter: (IValueConverter)StaticResource("InverseBooleanConverter"), source: RemoteButtonsListView));

            selectRemoteLabel.Text = Translate("SelectRemoteDirections");
            selectRemoteLabel.Style = (Style)StaticResource("MediumInfoText");
            selectRemoteInfoView.Children.Add(selectRemoteLabel);
            remoteButtonsGrid.Children.Add(selectRemoteInfoView);

            RemoteButtonsListView.SetValue(Syncfusion.ListView.XForms.SfListView.OrientationProperty, Syncfusion.ListView.XForms.Orientation.Vertical);
            RemoteButtonsListView.SetValue(DListView.SpanCountProperty, 5);
            RemoteButtonsListView.SetValue(Syncfusion.ListView.XForms.SfListView.ItemSizeProperty, 150d);
            Grid.SetRow(RemoteButtonsListView, 2);
            RemoteButtonsListView.SetBinding(Syncfusion.ListView.XForms.SfListView.ItemsSourceProperty, "SelectedRemoteCtrl.RemoteButtons");
            RemoteButtonsListView.SetBinding(Syncfusion.ListView.XForms.SfListView.SelectedItemProperty, new Binding("CurrentValue.SelectedRemoteButton", BindingMode.TwoWay));
            RemoteButtonsListView.SetBinding(IsVisibleProperty, new Binding("SelectedItem", converter: (IValueConverter)StaticResource("CheckCurrentConverter"), source: RemoteControlsListView));

            var remoteButtonItemLoader = new RemoteButtonItemTemplate { root = this };
            var remoteButtonItemTemplate = new DataTemplate(remoteButtonItemLoader.LoadDataTemplate);
            remoteButtonItemLoader.parentValues = new object[] { remoteButtonItemTemplate, RemoteButtonsListView, remoteButtonsGrid, editorGrid, contentGrid, popupLayout, this };
            RemoteButtonsListView.SetValue(Syncfusion.ListView.XForms.SfListView.ItemTemplateProperty, remoteButtonItemTemplate);

            var remoteButtonSelectedLoader = new RemoteButtonSelectedItemTemplate { root = this };
            var remoteButtonSelectedTemplate = new DataTemplate(remoteButtonSelectedLoader.LoadDataTemplate);
            remoteButtonSelectedLoader.parentValues = new object[] { remoteButtonSelectedTemplate, RemoteButtonsListView, remoteButtonsGrid, editorGrid, contentGrid, popupLayout, this };
            RemoteButtonsListView.SetValue(Syncfusion.ListView.XForms.SfListView.SelectedItemTemplateProperty, remoteButtonSelectedTemplate);

            remoteButtonsGrid.Children.Add(RemoteButtonsListView);
            editorGrid.Children.Add(remoteButtonsGrid);
            contentGrid.Children.Add(editorGrid);

            // Empty view
            EmptyView.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto }
            };
            EmptyView.RowSpacing = 20;
            EmptyView.Padding = new Thickness(6);
            EmptyView.VerticalOptions = LayoutOptions.Center;
            EmptyView.HorizontalOptions = LayoutOptions.Fill;
            EmptyView.BackgroundColor = Color.White;
            EmptyView.SetBinding(IsVisibleProperty, new Binding("ItemsSource", converter: (IValueConverter)StaticResource("CheckSourceConverter"), converterParameter: "Inverse", source: RemoteControlsListView));

            noRemoteControlsInfoView.MarkerColor = (Color)StaticResource("RedColor");
            noRemoteControlsInfoView.VerticalOptions = LayoutOptions.Center;
            noRemoteControlsLabel.Text = Translate("NoRemoteControlsAlert");
            noRemoteControlsLabel.Style = (Style)StaticResource("BigInfoText");
            noRemoteControlsInfoView.Children.Add(noRemoteControlsLabel);
            EmptyView.Children.Add(noRemoteControlsInfoView);

            configNewRemoteInfoView.VerticalOptions = LayoutOptions.Center;
            Grid.SetRow(configNewRemoteInfoView, 1);
            configNewRemoteLabel.Text = Translate("ConfigNewRemoteDirections");
            configNewRemoteLabel.Style = (Style)StaticResource("BigInfoText");
            configNewRemoteInfoView.Children.Add(configNewRemoteLabel);
            EmptyView.Children.Add(configNewRemoteInfoView);

            settingsButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\ImpostazioniMiniN.png"));
            settingsButton.SetValue(ReactiveLayout.MouseOverImageProperty, ImageSource.FromFile("Images\\ImpostazioniMini.png"));
            settingsButton.Text = Translate("UserSettings");
            settingsButton.SetValue(ReactiveLayout.HorizontalItemsAligmentProperty, ReactiveLayout.AligmentEnum.Center);
            Grid.SetRow(settingsButton, 2);
            settingsButton.Style = (Style)StaticResource("ReactiveOptionButton");
            settingsButton.BorderColor = (Color)StaticResource("Navy");
            settingsButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            settingsButton.VerticalOptions = LayoutOptions.EndAndExpand;
            settingsButton.SetValue(ReactiveLayout.FillingColorProperty, Color.White);
            settingsButton.SetBinding(ReactiveLayout.TapCommandProperty, "NavigateToSettingsPopupCommand");
            EmptyView.Children.Add(settingsButton);

            contentGrid.Children.Add(EmptyView);

            // Footer buttons
            buttonsStack.Orientation = StackOrientation.Horizontal;
            buttonsStack.Spacing = 10;
            buttonsStack.VerticalOptions = LayoutOptions.End;
            buttonsStack.HorizontalOptions = LayoutOptions.Center;
            Grid.SetRow(buttonsStack, 1);

            cancelButton.Text = Translate("CancelButton");
            cancelButton.Style = (Style)StaticResource("ReactivePopupDownButton");
            cancelButton.SetBinding(ReactiveLayout.TapCommandProperty, "ClosePluginEditorViewCommand");
            buttonsStack.Children.Add(cancelButton);

            DoneButton.Text = Translate("DoneButton");
            DoneButton.Style = (Style)StaticResource("ReactivePopupDownButton");
            DoneButton.SetBinding(IsEnabledProperty, new Binding("SelectedItem", converter: (IValueConverter)StaticResource("CheckCurrentConverter"), source: RemoteButtonsListView));
            DoneButton.SetBinding(ReactiveLayout.TapCommandProperty, "SendConfigurationCommand");
            buttonsStack.Children.Add(DoneButton);

            contentGrid.Children.Add(buttonsStack);

            popupLayout.SetValue(DPopupLayout.ContentTemplateProperty, contentGrid);
            Content = popupLayout;
        }
	}
}
