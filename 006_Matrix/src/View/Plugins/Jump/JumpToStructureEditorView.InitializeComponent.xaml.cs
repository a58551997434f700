/*
 * Builds the jump-to-structure popup in code. A scale animation opens and closes it. The visible
 * part is a DPopupLayout: its header holds the title and a close button, and its body is MainSwap.
 * MainSwap's main content searches and lists FilteredStructureSets. Its branch content previews
 * SelectedStructureSet and offers the jump mode, and the back button returns through MainSwap's
 * SwapContentsCommand. Both contents reuse the DownButtons control template, registered before
 * either is built. OuterGrid, with Proceed and Close buttons bound to the app's
 * PopupNavigationCommand, starts hidden.
 */
using System.Collections.Generic;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SimpleImageButton;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Syncfusion.ListView.XForms;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Interfaces;
using Matrix.View.Controls;
using Matrix.Helpers;
using Matrix.Resources;

namespace Matrix.View.Plugins.Jump
{
    [XamlFilePath("View\\Plugins\\Jump\\JumpToStructureEditorView.xaml")]
    public partial class JumpToStructureEditorView : Rg.Plugins.Popup.Pages.PopupPage, IView
    {
        private JumpToStructureEditorView Page;
        private Grid InnerGrid;
        private Frame CentralFrame;
        private Grid OuterGrid;
        private SwapLayout MainSwap;
        private SearchBar UpSearchBar;
        private DListView StructuresList;
        private DCheckBox DirectCheck;

        /// <summary>
        /// The row under the lists that the "DownButtons" template stands for.
        /// </summary>
        private object CreateDownButtons() => CreateButtonsTemplate().CreateContent();

        private void InitializeComponent()
        {
            Page = this;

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

            Resources.Add(new ResourceDictionary { MergedWith = typeof(GlobalResources) });
            Resources.Add("CheckCurrentConverter", new CheckCurrentConverter());
            var downButtons = new ControlTemplate(CreateDownButtons);
            Resources.Add("DownButtons", downButtons);

            // Legacy centred panel, kept hidden
            var structureSetsList = new SfListView();
            Grid.SetRow(structureSetsList, 0);
            structureSetsList.SetValue(SfListView.OrientationProperty, Syncfusion.ListView.XForms.Orientation.Horizontal);
            structureSetsList.SetBinding(SfListView.ItemsSourceProperty, new Binding("AvailableStructureSets"));
            structureSetsList.SetBinding(SfListView.SelectedItemProperty, new Binding("SelectedStructureSet", BindingMode.TwoWay));
            structureSetsList.SetValue(SfListView.ItemTemplateProperty, CreateNameItemTemplate());

            var proceedButton = new ButtonCommandExtension
            {
                Text = "Proceed",
                Style = GetResource<Style>("DOverChooseUserButtonStyle")
            };
            proceedButton.SetBinding(ButtonCommandExtension.FirstCommandProperty, new Binding("PopupNavigationCommand", source: AppViewModel.App));
            proceedButton.SetValue(ButtonCommandExtension.FirstCommandParameterProperty, new NavigationInfo
            {
                Command = Commands.PopupNavigationPush,
                NavigationTarget = "Matrix.View.Plugins.Jump.StructureJumpQuestionPopup",
                NavigationParent = "Matrix.View.Plugins.Jump.JumpToStructureEditorView",
                Context = new Binding("BindingContext", source: this)
            });

            var closeButton = new ButtonCommandExtension
            {
                Text = "Close",
                Style = GetResource<Style>("DOverChooseUserButtonStyle"),
                Margin = new Thickness(0, 0, 5, 0)
            };
            closeButton.SetBinding(ButtonCommandExtension.LastCommandProperty, new Binding("PopupNavigationCommand", source: AppViewModel.App));
            closeButton.SetValue(ButtonCommandExtension.LastCommandParameterProperty, new NavigationInfo
            {
                Command = Commands.PopupNavigationPop
            });

            var legacyButtons = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(legacyButtons, 2);
            legacyButtons.Children.Add(proceedButton);
            legacyButtons.Children.Add(closeButton);

            InnerGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(30, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(60, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(10, GridUnitType.Star) }
                }
            };
            InnerGrid.Children.Add(structureSetsList);
            InnerGrid.Children.Add(legacyButtons);

            CentralFrame = new Frame
            {
                BackgroundColor = Color.WhiteSmoke,
                CornerRadius = 4f,
                Content = InnerGrid
            };
            Grid.SetColumn(CentralFrame, 1);
            Grid.SetRow(CentralFrame, 1);

            OuterGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                IsVisible = false,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(20, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(60, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(20, GridUnitType.Star) }
                }
            };
            OuterGrid.Children.Add(CentralFrame);

            // Popup header
            var headerTitle = new HeaderLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Title = Translate("JumpToStructure"),
                TitleStyle = GetResource<Style>("SecondaryHeaderText")
            };
            headerTitle.SetValue(HeaderLayout.ImageSourceProperty, "Images\\StructureMini.png");
            Grid.SetColumn(headerTitle, 1);

            var closePopupButton = new ReactiveLayout
            {
                Style = GetResource<Style>("ReactiveUpClosePopupButton")
            };
            Grid.SetColumn(closePopupButton, 2);

            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(50) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(50) }
                }
            };
            headerGrid.Children.Add(headerTitle);
            headerGrid.Children.Add(closePopupButton);

            // Main content: search and structure list
            MainSwap = new SwapLayout
            {
                SwapMode = SwapLayout.SwapModeEnum.BySwapContentsCommand
            };

            UpSearchBar = new SearchBar
            {
                Placeholder = Translate("StructuresSearchBar"),
                Style = GetResource<Style>("SearchBarStyle")
            };
            UpSearchBar.TextChanged += SearchBar_TextChanged;

            var searchInput = new DInputLayout
            {
                WidthRequest = 300d,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            searchInput.SetValue(DInputLayout.ContainerColorProperty, Color.Gray);
            searchInput.SetValue(DInputLayout.BoxTemplateProperty, UpSearchBar);

            var searchRow = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10d,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            searchRow.Children.Add(searchInput);

            StructuresList = new DListView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(-10, 0, -10, 0)
            };
            Grid.SetRow(StructuresList, 1);
            StructuresList.SetBinding(SfListView.ItemsSourceProperty, new Binding("FilteredStructureSets"));
            StructuresList.SetBinding(SfListView.SelectedItemProperty, new Binding("SelectedStructureSet", BindingMode.TwoWay));
            StructuresList.SetValue(SfListView.SelectionBackgroundColorProperty, Color.Transparent);
            StructuresList.SetValue(SfListView.FocusBorderColorProperty, Color.Transparent);
            StructuresList.SetValue(SfListView.ItemSizeProperty, 250d);
            StructuresList.SetValue(SfListView.ItemSpacingProperty, new Thickness(10));
            StructuresList.SetValue(SfListView.ItemTemplateProperty, new DataTemplate(CreateStructureListItem));
            StructuresList.SetValue(SfListView.SelectedItemTemplateProperty, CreateStructureListItemTemplate());

            // Made before the main contents take the "DownButtons" template: each row's Done binds it.
            DirectCheck = new DCheckBox
            {
                Style = GetResource<Style>("CheckSquarish"),
                HorizontalOptions = LayoutOptions.Start
            };

            var mainButtons = new ContentView
            {
                ControlTemplate = downButtons,
                VerticalOptions = LayoutOptions.End
            };
            Grid.SetRow(mainButtons, 2);

            var mainGrid = new Grid
            {
                RowSpacing = 10d,
                Padding = new Thickness(10),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition(),
                    new RowDefinition { Height = new GridLength(40) }
                }
            };
            mainGrid.Children.Add(searchRow);
            mainGrid.Children.Add(StructuresList);
            mainGrid.Children.Add(mainButtons);
            MainSwap.SetValue(SwapLayout.MainContentTemplateProperty, mainGrid);

            // Branch content: selected structure and jump mode
            var backButton = new ReactiveLayout
            {
                Style = GetResource<Style>("ReactiveMiniRoundButton"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            backButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\FrecciaSinistraMini.png"));
            backButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("SwapContentsCommand", source: MainSwap));

            var selectedLabel = new Label
            {
                Text = Translate("SelectedStructure"),
                Style = GetResource<Style>("GrayText"),
                HorizontalOptions = LayoutOptions.Center
            };

            var selectedHeader = new Grid();
            selectedHeader.Children.Add(backButton);
            selectedHeader.Children.Add(selectedLabel);

            var previewImage = new Image { Aspect = Aspect.AspectFill };
            previewImage.SetBinding(Image.SourceProperty, new Binding("SelectedStructureSet.PreviewImage", converter: GetResource<IValueConverter>("DynamicImagePathConverter")));

            var previewShade = new BoxView
            {
                BackgroundColor = Color.Black,
                Opacity = 0.25
            };

            var nameBackground = new BoxView
            {
                BackgroundColor = GetResource<Color>("SecondaryColorLightTheme")
            };

            var nameHeader = new HeaderLayout
            {
                Margin = new Thickness(5),
                TitleStyle = GetResource<Style>("TextStyleDark")
            };
            nameHeader.SetValue(HeaderLayout.ImageSourceProperty, "Images\\StructureMini.png");
            nameHeader.SetValue(HeaderLayout.SpacingProperty, 5d);
            nameHeader.SetBinding(HeaderLayout.TitleProperty, new Binding("SelectedStructureSet.Name"));
            nameHeader.SetValue(HeaderLayout.TitleLineBreakModeProperty, LineBreakMode.TailTruncation);

            var nameGrid = new Grid();
            nameGrid.Children.Add(nameBackground);
            nameGrid.Children.Add(nameHeader);

            var nameFrame = new Frame
            {
                CornerRadius = 6f,
                Padding = new Thickness(0),
                Margin = new Thickness(10),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.End,
                Content = nameGrid
            };

            var previewGrid = new Grid();
            previewGrid.Children.Add(previewImage);
            previewGrid.Children.Add(previewShade);
            previewGrid.Children.Add(nameFrame);

            var previewFrame = new ThicknedFrame
            {
                BorderColor = GetResource<Color>("SecondaryColorLightTheme")
            };
            previewFrame.SetValue(Frame.CornerRadiusProperty, 9f);
            previewFrame.SetValue(ThicknedFrame.BorderWidthProperty, new Thickness(4));
            previewFrame.SetValue(ThicknedFrame.BackgroundColorProperty, Color.White);
            previewFrame.SetValue(ThicknedFrame.ContentTemplateProperty, previewGrid);

            var previewLayout = new AutoresizeLayout { HeightRequest = 300d };
            previewLayout.SetValue(AutoresizeLayout.ContentTemplateProperty, previewFrame);

            var selectedPanel = new StackLayout();
            selectedPanel.Children.Add(selectedHeader);
            selectedPanel.Children.Add(previewLayout);

            var modeTitle = new Label
            {
                Text = Translate("JumpToStructureMode"),
                Style = GetResource<Style>("HeaderTextStyleLight"),
                HorizontalOptions = LayoutOptions.Start
            };

            var modeInfo = new DInfoLabel
            {
                InfoText = Translate("JumpToStructureModeDescription"),
                HorizontalOptions = LayoutOptions.Start
            };

            var directImage = new Image
            {
                Source = ImageSource.FromFile("Images\\StructureN.png"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            var directImageTrigger = new DataTrigger(typeof(Image))
            {
                Binding = new Binding("IsChecked", source: DirectCheck),
                Value = "True"
            };
            directImageTrigger.Setters.Add(new Setter
            {
                Property = Image.SourceProperty,
                Value = ImageSource.FromFile("Images\\Structure.png")
            });
            directImage.Triggers.Add(directImageTrigger);

            var directLabel = new Label
            {
                Text = Translate("DirectJump"),
                Style = GetResource<Style>("TextStyleLight"),
                FontSize = 11,
                HorizontalTextAlignment = TextAlignment.Center
            };
            var directLabelTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("IsChecked", source: DirectCheck),
                Value = "True"
            };
            directLabelTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = Color.White
            });
            directLabel.Triggers.Add(directLabelTrigger);

            var directContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            directContent.Children.Add(directImage);
            directContent.Children.Add(directLabel);

            var directHover = new MouseOverContentView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = directContent
            };
            DirectCheck.SetValue(DCheckBox.CustomContentProperty, directHover);

            var modeGroup = new RadioButtonsGroup
            {
                HorizontalOptions = LayoutOptions.Start
            };
            modeGroup.SetValue(StackLayout.SpacingProperty, 20d);
            ((System.Collections.ObjectModel.Collection<DCheckBox>)modeGroup.GetValue(RadioButtonsGroup.RadioButtonsGroupItemsProperty)).Add(DirectCheck);

            var directDescription = new Label
            {
                Text = Translate("DirectStructureJumpModeDescription"),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var importDescription = new Label
            {
                Text = Translate("ImportStructureGridsModeDescription"),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var descriptions = new StackLayout { HorizontalOptions = LayoutOptions.Start };
            Grid.SetColumn(descriptions, 1);
            descriptions.Children.Add(directDescription);
            descriptions.Children.Add(importDescription);

            var modeGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 10, 0, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition()
                }
            };
            modeGrid.Children.Add(modeGroup);
            modeGrid.Children.Add(descriptions);

            var modePanel = new StackLayout
            {
                WidthRequest = 450d,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            modePanel.Children.Add(modeTitle);
            modePanel.Children.Add(modeInfo);
            modePanel.Children.Add(modeGrid);

            var branchPanel = new StackLayout { Spacing = 20d };
            branchPanel.Children.Add(selectedPanel);
            branchPanel.Children.Add(modePanel);

            var branchButtons = new ContentView { ControlTemplate = downButtons };
            Grid.SetRow(branchButtons, 1);

            var branchGrid = new Grid
            {
                RowSpacing = 20d,
                Padding = new Thickness(10),
                RowDefinitions =
                {
                    new RowDefinition(),
                    new RowDefinition { Height = new GridLength(45) }
                }
            };
            branchGrid.Children.Add(branchPanel);
            branchGrid.Children.Add(branchButtons);

            var branchScroll = new ScrollView { Content = branchGrid };
            MainSwap.SetValue(SwapLayout.BranchContentTemplateProperty, branchScroll);

            var popupLayout = new DPopupLayout
            {
                BackgroundColor = GetResource<Color>("PanelBarColor"),
                Margin = new Thickness(10),
                IsVisible = true,
                WidthRequest = 900d,
                HeightRequest = 950d,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            popupLayout.SetValue(DPopupLayout.HeaderTemplateProperty, headerGrid);
            popupLayout.SetValue(DPopupLayout.ContentTemplateProperty, MainSwap);

            var rootGrid = new Grid();
            rootGrid.Children.Add(OuterGrid);
            rootGrid.Children.Add(popupLayout);

            Content = rootGrid;
        }

        private T GetResource<T>(string key)
        {
            // Looks up the page's own resources first, then the application's, so a page-level key
            // overrides an app-wide one. A value of the wrong type fails at the cast with an
            // InvalidCastException, not a KeyNotFoundException.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            // With no current application, the lookup skips straight to the throw.
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return (T)value;
            throw new KeyNotFoundException($"Resource '{key}' not found.");
        }

        private static string Translate(string key)
        {
            // Passes a null service provider, so this only works while TranslateExtension needs no
            // XAML context.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

    }
}
