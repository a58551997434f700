/*
 * Builds the settings popup entirely in code. It first registers converters, enum markers, a frame
 * style and three sensor control templates as page resources. It then composes a header with a
 * close button, a category list beside a header-less tabbed panel, and one color-picker popup, and
 * registers the named controls in the page's name scope. Each of the nine tab bodies is produced
 * by LoadTabBodyTemplate whenever its DataTemplate creates content. Nested item-template classes
 * receive the page as root and a parentValues chain, and use them to build home-automation list
 * items. The resources must be added before the controls, because the controls read them through
 * FindResource.
 */
using ExtendedControls.ExtCollectionView.XForms.Control;
using Matrix.Helpers;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.View.Controls;
using Matrix.View.Plugins.Speak;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Syncfusion.ListView.XForms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    public partial class SettingsPopup : PopupPage, IView
    {
        /// <summary>
        /// Refers to the page itself; it is set first in BuildPage so that bindings such as the
        /// service sensors' BindingContext can use it as a source.
        /// </summary>
        private PopupPage UserSettingsPage;
        private ShadowField PageShadowField;
        private DPopupLayout MainContent;
        private ReactiveLayout ClosePopupReactiveLayout;
        private StackLayout MainContentBody;
        private ExtendedCollectionView SettingsListView;
        /// <summary>
        /// Holds nine tab items whose order matches the indexes handled by LoadTabBodyTemplate.
        /// </summary>
        private TabbedView TabList;
        /// <summary>
        /// Its SenderName value decides which of the five pickers below is visible.
        /// </summary>
        private DPopupView ColorPickerPopup;
        /// <summary>
        /// The five pickers share one grid cell inside ColorPickerPopup, and each is shown only
        /// while SenderName matches its own sender name.
        /// </summary>
        private DSolidColorPicker PreselectionColorsPicker;
        private DSolidColorPicker SelectionColorsPicker;
        private DSolidColorPicker TargetBackgroundColorsPicker;
        private DSolidColorPicker TargetExternalColorsPicker;
        private DSolidColorPicker TargetInternalColorsPicker;

        /// <summary>
        /// Builds the page in code, after the XAML has loaded the templates of its tabs. Resources
        /// are added before the controls because later FindResource calls read them, such as the
        /// page style, which looks up "EmptyImageLightTheme".
        /// </summary>
        private void BuildPage()
        {
            // Assigned before any binding is built, so bindings that use UserSettingsPage as a
            // source never see a null field.
            UserSettingsPage = this;

            // Opening and closing each take 250 ms with a sine ease and an animated background.
            // The popup enters at the center and leaves toward the right.
            Animation = new ScaleAnimation
            {
                DurationIn = 250,
                DurationOut = 250,
                EasingIn = Easing.SinIn,
                EasingOut = Easing.SinIn,
                HasBackgroundAnimation = true,
                PositionIn = MoveAnimationOptions.Center,
                PositionOut = MoveAnimationOptions.Right,
                ScaleIn = 0d,
                ScaleOut = 1d
            };

            // Kept in a local because this one instance is registered as a resource and also
            // passed to all five CreateColorPicker bindings.
            var colorPickerConverter = new ColorPickerConverter();

            // ResourceDictionary.Add throws on a key that is already present, so none of these
            // keys may already exist in the page's resources.
            Resources.Add("GetProfileImageConverter", new GetProfileImageConverter());
            Resources.Add("SelectedLanguageConverter", new SelectedLanguageConverter());
            Resources.Add("EmptyStringConverter", new EmptyStringConverter());
            Resources.Add("EmailValidityConverter", new EmailValidityConverter());
            Resources.Add("InputValidationConverter", new InputValidationConverter());
            Resources.Add("StartingEntityConverter", new StartingEntityConverter());
            Resources.Add("InverseStackOrientationConverter", new InverseStackOrientationConverter());
            Resources.Add("EmbeddedImageConverter", new EmbeddedImageConverter());
            Resources.Add("TranslateConverter", new TranslateConverter());
            Resources.Add("CheckCurrentConverter", new CheckCurrentConverter());
            Resources.Add("EnumToListConverter", new EnumToListConverter());
            Resources.Add("EnumToArrayConverter", new EnumToArrayConverter());
            Resources.Add("CheckSourceConverter", new CheckSourceConverter());
            Resources.Add("ColorPickerConverter", colorPickerConverter);
            Resources.Add("ColorFromHexConverter", new ColorFromHexConverter());
            Resources.Add("MathMultiplierConverter", new MathMultiplierConverter());
            Resources.Add("CheckTextConverter", new CheckTextConverter());
            Resources.Add("CheckTrackerSettingConverter", new CheckTrackerSettingConverter());
            Resources.Add("VoiceImagesConverter", new VoiceImagesConverter());
            Resources.Add("ReverseBoolConverter", new ReverseBoolConverter());
            // Each enum key stores default(T), the member whose value is zero, so looking the key
            // up yields a value of that enum type.
            Resources.Add("TTSBrandsEnum", default(TTSBrandsEnum));
            Resources.Add("MailProviderEnum", default(MailProviderEnum));
            Resources.Add("CellsScanModeEnum", default(CellsScanModeEnum));
            Resources.Add("GridInteractionType", default(GridInteractionType));
            Resources.Add("SearchEngineEnum", default(SearchEngineEnum));
            Resources.Add("SymbolsBrandsEnum", default(SymbolsBrandsEnum));
            Resources.Add("AutoTTSType", default(AutoTTSType));
            Resources.Add("AIModelLevel", default(AIModelLevel));

            // A 65 by 65 frame with a corner radius of 65. Its background is read through
            // FindResource at this moment, so that resource must already be reachable.
            Resources.Add("ListsWebsiteImageStyle", new Style(typeof(Frame))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 65d },
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 65d },
                    new Setter { Property = Frame.CornerRadiusProperty, Value = 65f },
                    new Setter { Property = Frame.BorderColorProperty, Value = Color.Transparent },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = FindResource("EmptyImageLightTheme") },
                    new Setter { Property = Xamarin.Forms.Layout.PaddingProperty, Value = new Thickness(0d) },
                    new Setter { Property = Xamarin.Forms.View.HorizontalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = Xamarin.Forms.View.VerticalOptionsProperty, Value = LayoutOptions.Center }
                }
            });

            // Each ControlTemplate wraps a loader method, so every use calls the loader again and
            // gets fresh content.
            Resources.Add("SensorPreviewTemplate", new ControlTemplate(LoadSensorPreviewTemplate));
            Resources.Add("ManualScanSensorsTemplate", new ControlTemplate(LoadManualScanSensorsTemplate));
            Resources.Add("SensorsOptionsViewTemplate", new ControlTemplate(LoadSensorsOptionsViewTemplate));

            // Header of the main panel
            ClosePopupReactiveLayout = new ReactiveLayout
            {
                Style = (Style)FindResource("ReactiveUpClosePopupButton")
            };
            // Column 2 is the right-hand 50-wide column of headerGrid.
            Grid.SetColumn(ClosePopupReactiveLayout, 2);
            // A tap runs SaveCommand from the inherited context as the main command, and
            // CloseCommand through the extra command list added below.
            ClosePopupReactiveLayout.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("SaveCommand"));
            var closeCommand = new NewCommand();
            // With the page as source, the BindingContext.CloseCommand path resolves against the
            // page's context instead of the command's own.
            closeCommand.SetBinding(NewCommand.CommandProperty, new Binding("BindingContext.CloseCommand", source: this));
            ((ICollection<NewCommand>)ClosePopupReactiveLayout.GetValue(ReactiveLayout.TapCommandsListProperty)).Add(closeCommand);

            // The title is translated once, at build time, by calling the markup extension
            // directly with no service provider.
            var header = new HeaderLayout
            {
                Title = (string)new TranslateExtension { Text = "SettingsButton" }.ProvideValue(null),
                HorizontalOptions = LayoutOptions.Center,
                TitleStyle = (Style)FindResource("HeaderTextStyleDark")
            };
            Grid.SetColumn(header, 1);
            header.SetValue(HeaderLayout.ImageSourceProperty, "Images\\ImpostazioniMini.png");

            // The columns are 50, star and 50. The title sits in the middle column and the close
            // button in the right one, and the empty left column balances the right one so the
            // title stays centered.
            var headerGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 50 },
                    new ColumnDefinition(),
                    new ColumnDefinition { Width = 50 }
                },
                Children = { header, ClosePopupReactiveLayout }
            };

            // Fills the area behind the panel.
            PageShadowField = new ShadowField
            {
                Style = (Style)FindResource("PopupShadowField")
            };
            // Both tap properties mirror the close button, so tapping the shadow saves and closes
            // just as the button does.
            PageShadowField.SetBinding(ShadowField.TapCommandProperty, new Binding("TapCommand", source: ClosePopupReactiveLayout));
            PageShadowField.SetBinding(ShadowField.TapCommandsListProperty, new Binding("TapCommandsList", source: ClosePopupReactiveLayout));

            // ToThickness accepts the corner-radius resource either as a Thickness or as a plain
            // number.
            MainContent = new DPopupLayout
            {
                Margin = new Thickness(10d),
                BackgroundColor = (Color)FindResource("PanelBarColor"),
                CornerRadius = ToThickness(FindResource("PopupCornerRadius")),
                HeightRequest = 1000d,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 1500d
            };

            // Settings categories list and keyboard button
            SettingsListView = new ExtendedCollectionView
            {
                HorizontalOptions = LayoutOptions.Start,
                ItemsSource = (IEnumerable<object>)FindResource("SettingsList"),
                ItemsSpacing = 2d,
                WidthRequest = 300d
            };
            // Row 0 has star height and fills the space, so the keyboard button in the auto-height
            // row 1 sits at the bottom.
            Grid.SetRow(SettingsListView, 0);
            SettingsListView.SetValue(ExtendedCollectionView.ItemsSizeProperty, 75d);
            // Reacts to the chosen settings category.
            SettingsListView.SelectionChanged += SettingsListView_SelectionChanged;
            // Unselected items use a template built in code, while the selected item uses the
            // SelectedSettingsItemTemplate resource.
            SettingsListView.SetValue(ExtendedCollectionView.ItemTemplateProperty, CreateSettingsItemTemplate());
            SettingsListView.SetValue(ExtendedCollectionView.SelectedItemTemplateProperty, FindResource("SelectedSettingsItemTemplate"));

            var keyboardButton = new ReactiveLayout
            {
                Margin = new Thickness(10d),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.End,
                Style = (Style)FindResource("ReactiveBaseButton")
            };
            Grid.SetRow(keyboardButton, 1);
            keyboardButton.SetValue(ReactiveLayout.PaddingProperty, new Thickness(4d));
            keyboardButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\Keyboard_white.png"));
            // Runs the page context's OpenVirtualKeyboardCommand.
            keyboardButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("BindingContext.OpenVirtualKeyboardCommand", source: this));

            var listGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                Children = { SettingsListView, keyboardButton }
            };

            // Tabbed panels for the settings categories
            TabList = new TabbedView();
            // The panel starts on tab 0. The tab headers are given zero height, so the category
            // list on the left acts as the only visible selector.
            TabList.SetValue(TabbedView.SelectedIndexProperty, 0);
            TabList.SetValue(TabbedView.TabHeadersHeightProperty, 0d);
            var tabItems = new ObservableCollection<NewTabItem>();
            // Creates indexes 0 to 8. Index 8 reaches the default branch of LoadTabBodyTemplate,
            // which builds the assets tab.
            for (int index = 0; index < 9; index++)
            {
                // A per-iteration copy is required. If the lambda captured the shared loop
                // variable, every tab would see its final value, 9, and all nine tabs would build
                // the assets body.
                int tabIndex = index;
                var tabItem = new NewTabItem();
                // The factory runs each time the template creates content, so a tab body is not
                // built here.
                tabItem.SetValue(NewTabItem.TabBodyTemplateProperty, new DataTemplate(() => LoadTabBodyTemplate(tabIndex)));
                tabItems.Add(tabItem);
            }
            TabList.SetValue(TabbedView.TabItemsProperty, tabItems);

            var tabFrame = new Frame
            {
                Padding = new Thickness(0d),
                BackgroundColor = (Color)FindResource("PageBackgroundColor"),
                CornerRadius = Convert.ToSingle(FindResource("PopupCornerRadius")),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Content = TabList
            };

            // Places the 300-wide category list on the left; the tab frame takes the remaining
            // width.
            MainContentBody = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0d,
                Children = { listGrid, tabFrame }
            };
            // The body's background follows MainContent's BackgroundColor, which comes from the
            // PanelBarColor resource.
            MainContentBody.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor", source: MainContent));

            // The header and content templates receive view instances that have already been
            // built.
            MainContent.SetValue(DPopupLayout.HeaderTemplateProperty, headerGrid);
            MainContent.SetValue(DPopupLayout.ContentTemplateProperty, MainContentBody);

            // Color pickers popup
            ColorPickerPopup = new DPopupView
            {
                Margin = new Thickness(0d, -10d, 0d, 0d)
            };
            // The picker popup fades in and is positioned to the right.
            ColorPickerPopup.SetValue(DPopupView.AnimationModeProperty, DPopupView.AnimationModeEnum.Fade);
            ColorPickerPopup.SetValue(DPopupView.RelativePositionProperty, DPopupView.RelativePositionEnum.Right);

            // Each picker binds a CurrentUserSettings color path through the shared converter and
            // is paired with the sender name that reveals it.
            PreselectionColorsPicker = CreateColorPicker("CurrentUserSettings.PreselectionColor", "PreselectionColorButton", colorPickerConverter);
            SelectionColorsPicker = CreateColorPicker("CurrentUserSettings.SelectionColor", "SelectionColorButton", colorPickerConverter);
            TargetBackgroundColorsPicker = CreateColorPicker("CurrentUserSettings.OcularParameters.CalibrationBackColor", "EyeTrackingTargetBackgroundColorButton", colorPickerConverter);
            TargetExternalColorsPicker = CreateColorPicker("CurrentUserSettings.OcularParameters.CalibrationTargetExternalColor", "EyeTrackingTargetExternalColorButton", colorPickerConverter);
            TargetInternalColorsPicker = CreateColorPicker("CurrentUserSettings.OcularParameters.CalibrationTargetInternalColor", "EyeTrackingTargetInternalColorButton", colorPickerConverter);

            // The grid has no row or column definitions, so all five pickers stack in cell (0,0).
            // Visibility alone decides which one shows.
            var pickersGrid = new Grid
            {
                Children =
                {
                    PreselectionColorsPicker,
                    SelectionColorsPicker,
                    TargetBackgroundColorsPicker,
                    TargetExternalColorsPicker,
                    TargetInternalColorsPicker
                }
            };

            var pickersFrame = new ThicknedFrame
            {
                Style = (Style)FindResource("PopupThicknedFrameBase")
            };
            pickersFrame.SetValue(ThicknedFrame.ContentTemplateProperty, pickersGrid);
            ColorPickerPopup.SetValue(DPopupView.PopupTemplateProperty, pickersFrame);

            // Children are drawn in order: the shadow behind, then the main panel, and the
            // color-picker popup on top.
            Content = new Grid
            {
                Children = { PageShadowField, MainContent, ColorPickerPopup }
            };

            // Reuses the name scope from the XAML load when it exists, so names declared in XAML
            // stay findable beside the ones registered below.
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            RegisterElementName(nameScope, "UserSettingsPage", this);
            RegisterElementName(nameScope, "PageShadowField", PageShadowField);
            RegisterElementName(nameScope, "MainContent", MainContent);
            RegisterElementName(nameScope, "ClosePopupReactiveLayout", ClosePopupReactiveLayout);
            RegisterElementName(nameScope, "MainContentBody", MainContentBody);
            RegisterElementName(nameScope, "SettingsListView", SettingsListView);
            RegisterElementName(nameScope, "TabList", TabList);
            RegisterElementName(nameScope, "ColorPickerPopup", ColorPickerPopup);
            RegisterElementName(nameScope, "PreselectionColorsPicker", PreselectionColorsPicker);
            RegisterElementName(nameScope, "SelectionColorsPicker", SelectionColorsPicker);
            RegisterElementName(nameScope, "TargetBackgroundColorsPicker", TargetBackgroundColorsPicker);
            RegisterElementName(nameScope, "TargetExternalColorsPicker", TargetExternalColorsPicker);
            RegisterElementName(nameScope, "TargetInternalColorsPicker", TargetInternalColorsPicker);
        }

        /// <summary>
        /// The body of each settings tab, in the order of the settings list: the tabs whose pieces
        /// are XAML come from the page's templates, the others are built in code.
        /// </summary>
        private object LoadTabBodyTemplate(int tabIndex)
        {
            // Maps each tab index to its body. For example, 0 to 3 and the default create XAML
            // templates, while 4 to 7 are assembled in code. An index of 5 returns the contact
            // tab; 8 or any other value returns the assets tab.
            switch (tabIndex)
            {
                case 0:
                    return ((DataTemplate)FindResource("UserSettingsTemplate")).CreateContent();
                case 1:
                    return ((DataTemplate)FindResource("AccessibilitySettingsTemplate")).CreateContent();
                case 2:
                    return ((DataTemplate)FindResource("MatrixAISettingsTemplate")).CreateContent();
                case 3:
                    return ((DataTemplate)FindResource("AudioSettingsTemplate")).CreateContent();
                case 4:
                    return LoadWritingSettingsTemplate();
                case 5:
                    return LoadContactSettingsTemplate();
                case 6:
                    return LoadWebSettingsTemplate();
                case 7:
                    return LoadHomeAutomationSettingsTemplate();
                default:
                    return ((DataTemplate)FindResource("AssetsSettingsTemplate")).CreateContent();
            }
        }

        /// <summary>
        /// The writing tab: its lists show their items through the templates built in code.
        /// </summary>
        private object LoadWritingSettingsTemplate()
        {
            // Cast to View so FindByName can reach the list names inside the template. Those names
            // must exist, because FindByName returns null and the assignment would then throw.
            var writing = (Xamarin.Forms.View)((DataTemplate)FindResource("WritingSettingsTemplate")).CreateContent();
            // The aliases and symbols lists get factory templates that build a view per item,
            // while the phrases list gets a prebuilt DataTemplate.
            writing.FindByName<CollectionView>("UserAliasesList").ItemTemplate = new DataTemplate(CreateAbbreviationItemView);
            writing.FindByName<CollectionView>("UserPhrasesList").ItemTemplate = CreatePhraseHistoryItemTemplate();
            writing.FindByName<CollectionView>("UserSymbolsList").ItemTemplate = new DataTemplate(LoadUserSymbolTemplate);
            return writing;
        }

        /// <summary>
        /// The home-automation tab: the emitters the codes are sent through, then the devices, their
        /// remotes and the remotes' buttons.
        /// </summary>
        private object LoadHomeAutomationSettingsTemplate()
        {
            // The chain starts with TabList and the page, and root gives the template access to
            // the page's resources and builders.
            var homeAutomation = new HomeAutomationTemplate { root = this, parentValues = new object[] { TabList, this } };
            // The result must be a StackLayout with at least two children, because the
            // output-device list is inserted at index 2.
            var layout = (StackLayout)homeAutomation.LoadDataTemplate();

            var outputDevicesList = new SfListView
            {
                HeightRequest = 150d,
                ItemSize = 150d,
                ItemSpacing = new Thickness(10d),
                ItemsSource = (IEnumerable)FindResource("HomeAutomationOutputDevicesList"),
                ItemTemplate = CreateSettingItemTemplate(),
                Orientation = Syncfusion.ListView.XForms.Orientation.Horizontal,
                SelectedItemTemplate = CreateSettingItemTemplate()
            };
            // Two-way, so the stored SelectedOutputDevice preselects a tile and a user's choice
            // writes back to the settings.
            outputDevicesList.SetBinding(SfListView.SelectedItemProperty, new Binding("CurrentUserSettings.SelectedOutputDevice", BindingMode.TwoWay));
            // This handler runs before the selection actually changes.
            outputDevicesList.SelectionChanging += OutputDevicesList_OnSelectionChanging;
            // Registered in the tab layout's own name scope, so it can be found by name within
            // that tab; GetNameScope(layout) must return a scope.
            RegisterTemplateName(NameScope.GetNameScope(layout), "OutputDevicesList", outputDevicesList);
            // Below the title and its fence.
            layout.Children.Insert(2, outputDevicesList);
            return layout;
        }

        private sealed partial class HomeAutomationTemplate
        {
            /// <summary>The template's parent chain, searched for resources.</summary>
            internal object[] parentValues;
            /// <summary>
            /// Gives the item templates access to the page's FindResource and template builders.
            /// </summary>
            internal SettingsPopup root;
        }

        /// <summary>
        /// An item template of the home-automation tab: its parent chain, and the page whose
        /// template pieces build the items.
        /// </summary>
        private abstract class HomeAutomationItemTemplate
        {
            internal object[] parentValues;
            internal SettingsPopup root;
            /// <summary>
            /// Each subclass returns one freshly built item view per call.
            /// </summary>
            internal abstract object LoadDataTemplate();
        }

        /// <summary>
        /// A home device: its image and name, framed alike when it is selected. The list's own
        /// selection is off, so a tapped tile makes its device the list's selected item, which is
        /// bound to the current home device.
        /// </summary>
        private class DeviceItemTemplate : HomeAutomationItemTemplate
        {
            internal override object LoadDataTemplate()
            {
                // Uses the same tile template as the output-device list.
                var tile = (Xamarin.Forms.View)root.CreateSettingItemTemplate().CreateContent();
                var choose = new TapGestureRecognizer();
                // The handler captures the tile and reads its BindingContext at tap time, so a
                // tile that is reused for another device selects the device it currently shows.
                // parentValues[1] must be an SfListView.
                choose.Tapped += (sender, e) => ((SfListView)parentValues[1]).SelectedItem = tile.BindingContext;
                tile.GestureRecognizers.Add(choose);
                return tile;
            }
        }

        /// <summary>
        /// Inherits the tile and tap behavior unchanged, so a selected device looks and responds
        /// like an unselected one.
        /// </summary>
        private sealed class SelectedDeviceItemTemplate : DeviceItemTemplate
        {
        }

        /// <summary>A remote controller of the device: its name.</summary>
        private sealed class RemoteItemTemplate : HomeAutomationItemTemplate
        {
            /// <summary>
            /// Creates a new remote item from the RemoteItemTemplate resource on every call.
            /// </summary>
            internal override object LoadDataTemplate() => ((DataTemplate)root.FindResource("RemoteItemTemplate")).CreateContent();
        }

        /// <summary>
        /// The selected remote controller, with its edit and delete buttons; edit also shows the
        /// tab's remote editor (the swap layout's branch: the remote's name and buttons, Cancel
        /// and Save).
        /// </summary>
        private sealed class SelectedRemoteItemTemplate : HomeAutomationItemTemplate
        {
            internal override object LoadDataTemplate()
            {
                // The remote template's ContentTemplate must be a Grid that contains a child with
                // the RemoteControllerEditButton StyleId. Otherwise the cast or First throws.
                var remote = (ThicknedFrame)root.CreateRemoteControllerTemplate().CreateContent();
                var edit = (ReactiveLayout)((Grid)remote.ContentTemplate).Children.First(c => c.StyleId == "RemoteControllerEditButton");
                var showEditor = new NewCommand();
                // parentValues[6] supplies the SwapContentsCommand, and the fixed parameter
                // SwapToBranch tells it which content to show.
                showEditor.SetBinding(NewCommand.CommandProperty, new Binding("SwapContentsCommand", source: parentValues[6]));
                showEditor.SetValue(NewCommand.CommandParameterProperty, "SwapToBranch");
                // Added to the extra command list, so the edit button's existing commands still
                // run alongside it.
                edit.TapCommandsList.Add(showEditor);
                return remote;
            }
        }

        /// <summary>A button of the remote: its image, its name and whether it has a code.</summary>
        private sealed class ButtonItemTemplate : HomeAutomationItemTemplate
        {
            /// <summary>
            /// Reuses the page's option item template for every button.
            /// </summary>
            internal override object LoadDataTemplate() => root.CreateOptionItemTemplate().CreateContent();
        }

        /// <summary>The selected button, whose code is tested or acquired.</summary>
        private sealed class SelectedButtonItemTemplate : HomeAutomationItemTemplate
        {
            /// <summary>
            /// Creates new content from the SelectedButtonItemTemplate resource on each call.
            /// </summary>
            internal override object LoadDataTemplate() => ((DataTemplate)root.FindResource("SelectedButtonItemTemplate")).CreateContent();
        }

        /// <summary>One sensor: its button, which configures it, and its key.</summary>
        private object LoadSensorPreviewTemplate() => BuildSensorButtonTemplate();

        /// <summary>The five sensors that move through the grid and select.</summary>
        private object LoadManualScanSensorsTemplate() => CreateSensorButtonsTemplate().CreateContent();

        /// <summary>The service sensors, each configured as the others are.</summary>
        private object LoadSensorsOptionsViewTemplate()
        {
            // Holds three service sensors 30 apart, aligned to the start.
            var serviceSensors = new Grid { ColumnSpacing = 30d, HorizontalOptions = LayoutOptions.Start };
            // Takes the page's BindingContext explicitly, so the CurrentUserSettings paths below
            // resolve against the page's data wherever the template is used.
            serviceSensors.SetBinding(BindingContextProperty, new Binding("BindingContext", source: UserSettingsPage));
            // The three calls differ only in sensor name, setting path and last argument (0, 1,
            // 2).
            serviceSensors.Children.Add(CreateSensorPreview("SensorServiceButton1", "CurrentUserSettings.SensorServiceButton1", 0, 0));
            serviceSensors.Children.Add(CreateSensorPreview("SensorServiceButton2", "CurrentUserSettings.SensorServiceButton2", 0, 1));
            serviceSensors.Children.Add(CreateSensorPreview("SensorServiceButton3", "CurrentUserSettings.SensorServiceButton3", 0, 2));
            return serviceSensors;
        }

        /// <summary>A filtered website of the web tab.</summary>
        private object LoadWebFilterTemplate() => ((DataTemplate)FindResource("WebFilterTemplate")).CreateContent();

        /// <summary>A mobile website of the web tab.</summary>
        private object LoadMobileWebsiteTemplate() => ((DataTemplate)FindResource("MobileWebsiteTemplate")).CreateContent();

        /// <summary>
        /// Returns a hidden picker bound to colorPath through converter, which becomes visible only
        /// while ColorPickerPopup.SenderName equals senderName.
        /// </summary>
        private DSolidColorPicker CreateColorPicker(string colorPath, string senderName, IValueConverter converter)
        {
            // Starts hidden; only the trigger below can show it.
            var picker = new DSolidColorPicker { IsVisible = false };
            // The converter translates between the stored setting value and the picker's color.
            picker.SetBinding(DSolidColorPicker.SelectedColorProperty, new Binding(colorPath, converter: converter));
            // Every picker starts hidden, and only the one whose sender name matches
            // ColorPickerPopup.SenderName is shown. So the five pickers can share one grid cell.
            picker.Triggers.Add(new DataTrigger(typeof(DSolidColorPicker))
            {
                Binding = new Binding("SenderName", source: ColorPickerPopup),
                Value = senderName,
                Setters = { new Setter { Property = VisualElement.IsVisibleProperty, Value = true } }
            });
            return picker;
        }

        private static Thickness ToThickness(object value)
        {
            // A plain number becomes a uniform thickness, for example 20 becomes
            // Thickness(20,20,20,20).
            return value is Thickness thickness ? thickness : new Thickness(Convert.ToDouble(value));
        }

        /// <summary>
        /// Makes element findable by name in the given scope, and uses the name as its StyleId when
        /// none is set.
        /// </summary>
        private static void RegisterElementName(INameScope nameScope, string name, Element element)
        {
            nameScope.RegisterName(name, element);
            // Sets StyleId only when it is null, so an existing StyleId is kept.
            if (element.StyleId == null)
                element.StyleId = name;
        }
    }
}
