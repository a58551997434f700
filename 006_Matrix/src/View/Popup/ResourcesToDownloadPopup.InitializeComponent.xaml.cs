/*
 * Builds the asset download popup's visual tree in code. A selection frame lists AssetGroups
 * through a SourceableStackLayout and has Close and Download buttons. Over it sits a DPopupView
 * whose download and installation progress views are bound to the page's binding context. Done is
 * enabled once IsInstallationCompleted is true, and it closes that popup.
 */
using System;
using System.Collections.Generic;
using Matrix.Helpers;
using Matrix.View.Controls;
using Matrix.View.Controls.SourceableLayouts;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    public partial class ResourcesToDownloadPopup : PopupPage
    {
        PopupPage Page;
        /// <summary>
        /// These are assigned only at the end of InitializeComponent, so they stay null while the
        /// tree is still being built.
        /// </summary>
        ReactiveLayout CancelReactiveLayout, DoneReactive, AbortDownloadReactive;
        DPopupView DownloadInfoPopup;
        StackLayout DownloadInfoStack, InstallationInfoStack;
        Label DownloadInfoLabel, InstallationInfoLabel;
        DownloadView DownloadInfoView, InstallationInfoView;

        /// <summary>
        /// Builds the selection frame and an overlaid progress popup; the Download button opens the
        /// popup before running the download command, and Cancel aborts before closing it.
        /// </summary>
        void InitializeComponent() {
            var rootGrid = new Grid();

            var checkBoxStyle = new Style(typeof(DCheckBox));
            checkBoxStyle.Setters.Add(new Setter { Property = DCheckBox.CheckBoxWidthProperty, Value = 12.5 });
            checkBoxStyle.Setters.Add(new Setter { Property = DCheckBox.CheckBoxHeightProperty, Value = 12.5 });
            rootGrid.Resources.Add("CheckBoxStyle", checkBoxStyle);

            var downloadInfoPopup = new DPopupView();

            // Asset selection frame
            var selectionFrame = new Frame
            {
                Padding = new Thickness(9),
                BackgroundColor = (Color)FindResource("PageBackgroundColor"),
                CornerRadius = (float)FindResource("PopupCornerRadius"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 350
            };

            var selectionContainer = new StackLayout();
            var selectionScroll = new ScrollView { VerticalOptions = LayoutOptions.Start };
            var selectionStack = new StackLayout { Spacing = 21, VerticalOptions = LayoutOptions.Start };

            var headerStack = new StackLayout();
            var headerLabel = new Label
            {
                Style = (Style)FindResource("HeaderText"),
                Text = Translate("DownloadResources")
            };
            headerStack.Children.Add(headerLabel);
            var directionsLabel = new DInfoLabel
            {
                HorizontalOptions = LayoutOptions.Start,
                InfoText = Translate("AssetsDownloadDirections")
            };
            headerStack.Children.Add(directionsLabel);
            var alertLabel = new DInfoLabel
            {
                HorizontalOptions = LayoutOptions.Start,
                InfoText = Translate("AssetsDownloadAlert"),
                MarkerBackgroundColor = (Color)FindResource("RedColor")
            };
            headerStack.Children.Add(alertLabel);
            selectionStack.Children.Add(headerStack);

            var assetGroupsLayout = new SourceableStackLayout();
            assetGroupsLayout.SetBinding(SourceableStackLayout.ItemsSourceProperty, "AssetGroups");
            assetGroupsLayout.Spacing = 15;
            var assetGroupTemplateLoader = new AssetGroupTemplateLoader();
            var assetGroupTemplate = new DataTemplate(assetGroupTemplateLoader.LoadDataTemplate);
            assetGroupTemplateLoader.parentValues = new object[]
            {
                assetGroupTemplate, assetGroupsLayout, selectionStack, selectionScroll, selectionContainer, selectionFrame, rootGrid, this
            };
            assetGroupTemplateLoader.root = this;
            assetGroupsLayout.SetValue(SourceableStackLayout.ItemTemplateProperty, assetGroupTemplate);
            selectionStack.Children.Add(assetGroupsLayout);

            var selectionButtons = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = 9,
                VerticalOptions = LayoutOptions.End
            };

            var cancelReactiveLayout = new ReactiveLayout();
            cancelReactiveLayout.Style = (Style)FindResource("ReactivePopupDownButton");
            cancelReactiveLayout.Tapped += CancelReactiveLayout_Tapped;
            cancelReactiveLayout.Text = Translate("Close");
            selectionButtons.Children.Add(cancelReactiveLayout);

            var doneReactive = new ReactiveLayout();
            doneReactive.SetBinding(VisualElement.IsEnabledProperty, "CanStartDownload");
            doneReactive.Style = (Style)FindResource("ReactivePopupDownButton");
            doneReactive.Text = Translate("Download");
            var openPopupCommand = new NewCommand();
            openPopupCommand.SetBinding(NewCommand.CommandProperty, new Binding("OpenCommand", source: downloadInfoPopup));
            TapCommands(doneReactive).Add(openPopupCommand);
            var downloadCheckedCommand = new NewCommand();
            downloadCheckedCommand.SetBinding(NewCommand.CommandProperty, new Binding("BindingContext.DownloadCheckedAssetsCommand", source: this));
            TapCommands(doneReactive).Add(downloadCheckedCommand);
            selectionButtons.Children.Add(doneReactive);

            selectionStack.Children.Add(selectionButtons);
            selectionScroll.Content = selectionStack;
            selectionContainer.Children.Add(selectionScroll);
            selectionFrame.Content = selectionContainer;
            rootGrid.Children.Add(selectionFrame);

            // Download progress popup
            downloadInfoPopup.SetValue(DPopupView.AnimationModeProperty, DPopupView.AnimationModeEnum.Fade);
            downloadInfoPopup.SetValue(DPopupView.EnableShadowFieldTapToCloseProperty, false);

            var popupGrid = new Grid();
            var shadowField = new ShadowField
            {
                BackgroundColor = Color.Black,
                Opacity = 0.4
            };
            popupGrid.Children.Add(shadowField);

            var progressFrame = new Frame
            {
                Padding = new Thickness(9),
                BackgroundColor = (Color)FindResource("PageBackgroundColor"),
                BorderColor = Color.Transparent,
                CornerRadius = (float)FindResource("PopupCornerRadius"),
                HeightRequest = 200,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 350
            };

            var progressGrid = new Grid { RowSpacing = 9 };
            progressGrid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = GridLength.Auto }
            };

            var downloadInfoStack = new StackLayout
            {
                Margin = new Thickness(12, 0, 12, 0),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(downloadInfoStack, 1);
            var downloadInfoLabel = new Label { Style = (Style)FindResource("Text") };
            var downloadInfoText = new FormattedString();
            downloadInfoText.Spans.Add(new Span { Text = "Download" });
            downloadInfoText.Spans.Add(new Span { Text = ": " });
            var downloadProgressSpan = new Span();
            downloadProgressSpan.SetBinding(Span.TextProperty, "CurrentDownloadProgress");
            downloadInfoText.Spans.Add(downloadProgressSpan);
            downloadInfoText.Spans.Add(new Span { Text = "%" });
            downloadInfoLabel.FormattedText = downloadInfoText;
            downloadInfoStack.Children.Add(downloadInfoLabel);
            var downloadInfoView = new DownloadView();
            downloadInfoView.SetBinding(DownloadView.TitleProperty, "CurrentDownloadingAssetName");
            downloadInfoView.SetBinding(DownloadView.DownloadedItemsCountProperty, "DownloadedAssetsCount");
            downloadInfoView.SetBinding(DownloadView.HasErrorsProperty, "HasDownloadErrors");
            downloadInfoView.HorizontalOptions = LayoutOptions.Fill;
            downloadInfoView.SetBinding(DownloadView.ProgressPercentageProperty, "CurrentDownloadProgress");
            downloadInfoView.SetBinding(DownloadView.TotalItemsToDownloadCountProperty, "AssetsToDownloadCount");
            downloadInfoStack.Children.Add(downloadInfoView);
            progressGrid.Children.Add(downloadInfoStack);

            var installationInfoStack = new StackLayout
            {
                Margin = new Thickness(12, 0, 12, 0),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(installationInfoStack, 2);
            var installationInfoLabel = new Label { Style = (Style)FindResource("Text") };
            var installationInfoText = new FormattedString();
            installationInfoText.Spans.Add(new Span { Text = Translate("Installation") });
            installationInfoText.Spans.Add(new Span { Text = ": " });
            var installationProgressSpan = new Span();
            installationProgressSpan.SetBinding(Span.TextProperty, "CurrentInstallationProgress");
            installationInfoText.Spans.Add(installationProgressSpan);
            installationInfoText.Spans.Add(new Span { Text = "%" });
            installationInfoLabel.FormattedText = installationInfoText;
            installationInfoStack.Children.Add(installationInfoLabel);
            var installationInfoView = new DownloadView();
            installationInfoView.SetBinding(DownloadView.TitleProperty, "CurrentInstallingAssetName");
            installationInfoView.SetBinding(DownloadView.DownloadedItemsCountProperty, "InstallingAssetsCount");
            installationInfoView.HorizontalOptions = LayoutOptions.Fill;
            installationInfoView.SetBinding(DownloadView.ProgressPercentageProperty, "CurrentInstallationProgress");
            installationInfoView.SetBinding(DownloadView.TotalItemsToDownloadCountProperty, "AssetsToDownloadCount");
            installationInfoStack.Children.Add(installationInfoView);
            progressGrid.Children.Add(installationInfoStack);

            var progressButtons = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Spacing = 9,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(progressButtons, 3);

            var abortDownloadReactive = new ReactiveLayout();
            abortDownloadReactive.Style = (Style)FindResource("ReactivePopupDownButton");
            abortDownloadReactive.Text = Translate("CancelButton");
            var abortDownloadCommand = new NewCommand();
            abortDownloadCommand.SetBinding(NewCommand.CommandProperty, new Binding("BindingContext.AbortDownloadCommand", source: this));
            TapCommands(abortDownloadReactive).Add(abortDownloadCommand);
            var closePopupCommand = new NewCommand();
            closePopupCommand.SetBinding(NewCommand.CommandProperty, new Binding("CloseCommand", source: downloadInfoPopup));
            TapCommands(abortDownloadReactive).Add(closePopupCommand);
            progressButtons.Children.Add(abortDownloadReactive);

            var finishReactive = new ReactiveLayout();
            Grid.SetRow(finishReactive, 2);
            finishReactive.HorizontalOptions = LayoutOptions.Center;
            finishReactive.SetBinding(VisualElement.IsEnabledProperty, "IsInstallationCompleted");
            finishReactive.Style = (Style)FindResource("ReactivePopupDownButton");
            finishReactive.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("CloseCommand", source: downloadInfoPopup));
            finishReactive.Text = Translate("DoneButton");
            progressButtons.Children.Add(finishReactive);

            progressGrid.Children.Add(progressButtons);
            progressFrame.Content = progressGrid;
            popupGrid.Children.Add(progressFrame);
            downloadInfoPopup.Content = popupGrid;
            rootGrid.Children.Add(downloadInfoPopup);

            Content = rootGrid;

            Page = this;
            // The templates reach the page model through the element named "Page".
            var names = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, names);
            ((Xamarin.Forms.Internals.INameScope)names).RegisterName("Page", this);
            CancelReactiveLayout = cancelReactiveLayout;
            DoneReactive = doneReactive;
            DownloadInfoPopup = downloadInfoPopup;
            DownloadInfoStack = downloadInfoStack;
            DownloadInfoLabel = downloadInfoLabel;
            DownloadInfoView = downloadInfoView;
            InstallationInfoStack = installationInfoStack;
            InstallationInfoLabel = installationInfoLabel;
            InstallationInfoView = installationInfoView;
            AbortDownloadReactive = abortDownloadReactive;
        }

        /// <summary>
        /// Throws if the key is absent from application resources.
        /// </summary>
        static object FindResource(string key) {
            // Callers cast the result straight to Color, float or Style, so a resource of another
            // type throws InvalidCastException.
            return Application.Current.Resources[key];
        }

        static string Translate(string key) {
            // The key is resolved once, here, so the label text is fixed when the page is built.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        static ICollection<NewCommand> TapCommands(ReactiveLayout layout) {
            // Returns the list stored in the property itself, so Add on the result attaches the
            // command to that button.
            return (ICollection<NewCommand>)layout.GetValue(ReactiveLayout.TapCommandsListProperty);
        }
    }
}
