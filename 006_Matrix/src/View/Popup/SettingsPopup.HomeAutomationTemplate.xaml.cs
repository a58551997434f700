/*
 * Builds in code the home-automation page of a settings popup and returns its root StackLayout.
 * LoadDataTemplate creates every control first and gives six of them names in a new name scope. It
 * then nests them: a header with a fence under it, then a SwapLayout. The SwapLayout's main
 * content is a scrollable grid with directions, a device list and a remote list. Its branch
 * content is an editor for the current remote's name and buttons. Bindings without a source
 * resolve against the inherited binding context. The item templates get the shared root and a
 * parentValues chain from WithParents, and all resources are looked up through FindResource.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.ViewModels;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
    using Matrix.Helpers;
    using Matrix.Resources;
    using Matrix.View.Controls;
    using System.Collections.ObjectModel;

    public partial class SettingsPopup
    {
        private sealed partial class HomeAutomationTemplate
        {
            /// <summary>
            /// Each call builds a new tree and a new name scope and caches nothing, so repeated
            /// calls give separate controls. The result is typed object so the method fits the
            /// DataTemplate load delegate, the same way the item templates below are used.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Every control is created before any wiring, so a later binding can use a sibling
                // as its source before that sibling is placed in the tree. The fence uses the
                // title, the add button uses the device list and Save uses the name input.
                var layout = new StackLayout();
                var homeAutomationTitle = new HeaderLayout();
                var fence = new BoxView();
                var homeAutomationSwap = new SwapLayout();
                var mainScroll = new ScrollView();
                var mainGrid = new Grid();
                var directionsInfo = new InfoView();
                var directionsLabel = new Label();
                var devicesLayout = new StackLayout();
                var devicesLabel = new Label();
                var homeDevicesList = new Syncfusion.ListView.XForms.SfListView();
                var remotesGrid = new Grid();
                var remotesHeader = new HeaderLayout();
                var addRemoteButton = new ReactiveLayout();
                var remotesListGrid = new Grid();
                var userRemoteControlsListView = new DListView();
                var noRemotesInfo = new InfoView();
                var noRemotesLabel = new Label();
                var branchGrid = new Grid();
                var remoteControlNameInput = new DInputLayout();
                var remoteControlNameEntry = new Entry();
                var buttonsView = new CustomCollectionView();
                var buttonsLayout = new StackLayout();
                var cancelButton = new ReactiveLayout();
                var saveButton = new ReactiveLayout();

                // The scope is attached to the returned layout, so the six registered names can be
                // found from anywhere in this tree.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(layout, nameScope);
                Register(nameScope, "HomeAutomationTitle", homeAutomationTitle);
                Register(nameScope, "HomeAutomationSwap", homeAutomationSwap);
                Register(nameScope, "HomeDevicesList", homeDevicesList);
                Register(nameScope, "UserRemoteControlsListView", userRemoteControlsListView);
                Register(nameScope, "RemoteControlNameInput", remoteControlNameInput);
                Register(nameScope, "RemoteControlNameEntry", remoteControlNameEntry);

                layout.Spacing = 20d;

                homeAutomationTitle.Title = Translate("HomeAutomation");
                homeAutomationTitle.Margin = new Thickness(0d, 20d, 0d, 0d);
                homeAutomationTitle.HorizontalOptions = LayoutOptions.Center;
                homeAutomationTitle.SetValue(HeaderLayout.ImageSourceProperty, "Images\\HomeN.png");
                homeAutomationTitle.TitleStyle = (Style)FindResource("TitleTextStyleLight");
                layout.Children.Add(homeAutomationTitle);

                fence.Margin = new Thickness(0d, 0d, 0d, 20d);
                fence.HorizontalOptions = LayoutOptions.Center;
                fence.Style = (Style)FindResource("HorizontalFence");
                fence.VerticalOptions = LayoutOptions.Start;
                // The fence's WidthRequest follows the header's laid-out Width, so the rule stays
                // as wide as the title. Before layout that Width is -1, which WidthRequest treats
                // as unset.
                fence.SetBinding(VisualElement.WidthRequestProperty, new Binding("Width", source: homeAutomationTitle));
                layout.Children.Add(fence);

                // With this mode, switching between main and branch content happens through
                // SwapContentsCommand, which Cancel and Save invoke below with "SwapToMain".
                homeAutomationSwap.SwapMode = SwapLayout.SwapModeEnum.BySwapContentsCommand;

                mainGrid.Padding = new Thickness(20d);
                mainGrid.RowSpacing = 40d;
                // Rows 0 and 1 (directions and devices) size to content, and row 2 (remotes) takes
                // the remaining height.
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                mainGrid.RowDefinitions.Add(new RowDefinition());

                directionsLabel.Style = (Style)FindResource("MediumInfoText");
                directionsLabel.Text = Translate("HomeDevicesDirections");
                directionsInfo.Children.Add(directionsLabel);
                // directionsInfo gets no Grid.Row, so it sits in the default row 0.
                mainGrid.Children.Add(directionsInfo);

                Grid.SetRow(devicesLayout, 1);
                devicesLayout.Spacing = 6d;
                devicesLabel.Style = (Style)FindResource("GrayHeaderText");
                devicesLabel.Text = Translate("Devices");
                devicesLayout.Children.Add(devicesLabel);

                // The -10 margin cancels the 10-unit ItemSpacing at the outer edges, so the first
                // device lines up with the "Devices" label.
                homeDevicesList.Margin = new Thickness(-10d);
                homeDevicesList.HeightRequest = 150d;
                homeDevicesList.ItemSize = 150d;
                homeDevicesList.ItemSpacing = new Thickness(10d);
                // The device items come from a resource, not a binding, so they are fixed once the
                // tree is built. A missing key makes FindResource throw and stops the whole build.
                homeDevicesList.ItemsSource = (System.Collections.IEnumerable)FindResource("HomeAutomationDevices");
                homeDevicesList.Orientation = Syncfusion.ListView.XForms.Orientation.Horizontal;
                // The two-way binding writes the chosen device into
                // CurrentUserSettings.CurrentHomeDevice. The remote list's ItemsSource and both
                // no-remotes triggers read their paths from that value.
                homeDevicesList.SetBinding(Syncfusion.ListView.XForms.SfListView.SelectedItemProperty,
                    new Binding("CurrentUserSettings.CurrentHomeDevice", BindingMode.TwoWay));
                // SelectionMode None turns off the list's own tap selection. SelectedItem and
                // SelectedItemTemplate still follow whatever value the binding supplies.
                homeDevicesList.SelectionMode = Syncfusion.ListView.XForms.SelectionMode.None;
                homeDevicesList.VerticalOptions = LayoutOptions.Start;

                // Each template object shares root, so its resource lookups see the same
                // dictionaries. Its parentValues holds the template followed by its ancestors out
                // to layout, then this object's own parentValues.
                var deviceContent = new DeviceItemTemplate { root = root };
                var deviceTemplate = new DataTemplate(deviceContent.LoadDataTemplate);
                // For example, the device template's chain starts with deviceTemplate,
                // homeDevicesList, devicesLayout, mainGrid, mainScroll, homeAutomationSwap and
                // layout, in that order, and this object's existing parentValues follow.
                deviceContent.parentValues = WithParents(deviceTemplate, homeDevicesList, devicesLayout, mainGrid, mainScroll, homeAutomationSwap, layout);
                homeDevicesList.ItemTemplate = deviceTemplate;

                var selectedDeviceContent = new SelectedDeviceItemTemplate { root = root };
                var selectedDeviceTemplate = new DataTemplate(selectedDeviceContent.LoadDataTemplate);
                selectedDeviceContent.parentValues = WithParents(selectedDeviceTemplate, homeDevicesList, devicesLayout, mainGrid, mainScroll, homeAutomationSwap, layout);
                homeDevicesList.SelectedItemTemplate = selectedDeviceTemplate;

                devicesLayout.Children.Add(homeDevicesList);
                mainGrid.Children.Add(devicesLayout);

                Grid.SetRow(remotesGrid, 2);
                remotesGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
                remotesGrid.VerticalOptions = LayoutOptions.FillAndExpand;
                remotesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                remotesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                remotesHeader.Title = Translate("RemoteControllers");
                remotesHeader.Margin = new Thickness(-10d, 0d, 0d, 0d);
                remotesHeader.HeightRequest = 50d;
                remotesHeader.TitleStyle = (Style)FindResource("GrayHeaderText");

                addRemoteButton.HorizontalOptions = LayoutOptions.Start;
                addRemoteButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\AddMini.png"));
                // The add button's IsEnabled comes from the device list's SelectedItem passed
                // through the CheckCurrentConverter resource. This ties adding a remote to the
                // device selection.
                addRemoteButton.SetBinding(VisualElement.IsEnabledProperty,
                    new Binding("SelectedItem", converter: (IValueConverter)FindResource("CheckCurrentConverter"), source: homeDevicesList));
                addRemoteButton.Style = (Style)FindResource("ReactivePopupDownButton");
                addRemoteButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("AddRemoteControllerCommand"));
                addRemoteButton.Text = Translate("Add");
                addRemoteButton.VerticalOptions = LayoutOptions.Center;
                // The button is placed as the header's additional content rather than as a grid
                // child, so it lays out inside the header next to the title.
                remotesHeader.SetValue(HeaderLayout.AdditionalContentTemplateProperty, addRemoteButton);
                remotesGrid.Children.Add(remotesHeader);

                // Neither userRemoteControlsListView nor noRemotesInfo is given a row, so both
                // share the single cell of remotesListGrid. The info view, added later, draws over
                // the list when it becomes visible.
                Grid.SetRow(remotesListGrid, 1);

                userRemoteControlsListView.Margin = new Thickness(-10d);
                userRemoteControlsListView.AutoFitMode = Syncfusion.ListView.XForms.AutoFitMode.Height;
                userRemoteControlsListView.ItemSize = 300d;
                userRemoteControlsListView.ItemSpacing = new Thickness(10d);
                userRemoteControlsListView.SetBinding(Syncfusion.ListView.XForms.SfListView.ItemsSourceProperty,
                    new Binding("CurrentUserSettings.CurrentHomeDevice.DeviceRemotesList"));
                userRemoteControlsListView.Orientation = Syncfusion.ListView.XForms.Orientation.Vertical;
                // The remote chosen in the list is the current one, which the branch edits.
                userRemoteControlsListView.SetBinding(Syncfusion.ListView.XForms.SfListView.SelectedItemProperty,
                    new Binding("CurrentUserSettings.CurrentRemoteControl", BindingMode.TwoWay));

                var remoteContent = new RemoteItemTemplate { root = root };
                var remoteTemplate = new DataTemplate(remoteContent.LoadDataTemplate);
                // The remote templates have a longer chain than the device templates because the
                // list sits in two extra grids: remotesListGrid and remotesGrid.
                remoteContent.parentValues = WithParents(remoteTemplate, userRemoteControlsListView, remotesListGrid, remotesGrid, mainGrid, mainScroll, homeAutomationSwap, layout);
                userRemoteControlsListView.ItemTemplate = remoteTemplate;

                var selectedRemoteContent = new SelectedRemoteItemTemplate { root = root };
                var selectedRemoteTemplate = new DataTemplate(selectedRemoteContent.LoadDataTemplate);
                selectedRemoteContent.parentValues = WithParents(selectedRemoteTemplate, userRemoteControlsListView, remotesListGrid, remotesGrid, mainGrid, mainScroll, homeAutomationSwap, layout);
                userRemoteControlsListView.SelectedItemTemplate = selectedRemoteTemplate;

                remotesListGrid.Children.Add(userRemoteControlsListView);

                // The info view starts hidden and only a matching trigger shows it. When neither
                // trigger matches, IsVisible falls back to this false.
                noRemotesInfo.IsVisible = false;
                noRemotesInfo.MarkerColor = (Color)FindResource("RedColor");
                noRemotesInfo.VerticalOptions = LayoutOptions.Start;

                // The null case needs its own trigger because when DeviceRemotesList is null, the
                // Count path in the second trigger has no object to read.
                var noListTrigger = new DataTrigger(typeof(InfoView))
                {
                    Binding = new Binding("CurrentUserSettings.CurrentHomeDevice.DeviceRemotesList"),
                    Value = null
                };
                noListTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                noRemotesInfo.Triggers.Add(noListTrigger);

                // This trigger covers a list that exists but is empty. Its Value is written as the
                // string "0" rather than an integer.
                var emptyListTrigger = new DataTrigger(typeof(InfoView))
                {
                    Binding = new Binding("CurrentUserSettings.CurrentHomeDevice.DeviceRemotesList.Count"),
                    Value = "0"
                };
                emptyListTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = true });
                noRemotesInfo.Triggers.Add(emptyListTrigger);

                noRemotesLabel.Style = (Style)FindResource("InfoText");
                noRemotesLabel.Text = Translate("NoRemotesAlert");
                noRemotesInfo.Children.Add(noRemotesLabel);
                remotesListGrid.Children.Add(noRemotesInfo);

                remotesGrid.Children.Add(remotesListGrid);
                mainGrid.Children.Add(remotesGrid);
                mainScroll.Content = mainGrid;
                // The scroll view, holding the directions, devices and remotes, becomes the swap
                // layout's main content.
                homeAutomationSwap.SetValue(SwapLayout.MainContentTemplateProperty, mainScroll);

                branchGrid.Padding = new Thickness(20d);
                branchGrid.RowSpacing = 20d;
                // The branch grid has three rows: the name input sizes to content, the button
                // collection takes the remaining height, and the Cancel/Save row sizes to content.
                branchGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                branchGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                branchGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                remoteControlNameInput.Title = Translate("Name");
                remoteControlNameInput.ErrorText = Translate("EmptyFieldErrorText");
                remoteControlNameInput.HorizontalOptions = LayoutOptions.Start;
                // A minimum length of 1 makes an empty name an error, shown with the
                // EmptyFieldErrorText text. The resulting HasErrors is what enables or disables
                // Save below.
                remoteControlNameInput.SetValue(DInputLayout.MinLenghtProperty, 1);
                remoteControlNameInput.WidthRequest = 300d;

                remoteControlNameEntry.Placeholder = Translate("Name");
                remoteControlNameEntry.SetBinding(Entry.TextProperty,
                    new Binding("CurrentUserSettings.CurrentRemoteControl.Name", BindingMode.TwoWay));
                remoteControlNameInput.SetValue(DInputLayout.BoxTemplateProperty, remoteControlNameEntry);
                branchGrid.Children.Add(remoteControlNameInput);

                Grid.SetRow(buttonsView, 1);
                // The -20 side margins cancel branchGrid's 20 padding so the collection spans the
                // full width. Its own 20 padding then brings the items back in line with the name
                // input.
                buttonsView.Margin = new Thickness(-20d, 0d, -20d, -10d);
                buttonsView.SetValue(CustomCollectionView.PaddingProperty, new Thickness(20d));
                buttonsView.SetValue(CustomCollectionView.ItemSizeProperty, 200d);
                buttonsView.SetValue(CustomCollectionView.ItemSpacingProperty, 20d);
                buttonsView.SetBinding(CustomCollectionView.ItemsSourceProperty,
                    new Binding("CurrentUserSettings.CurrentRemoteControl.RemoteButtons"));
                buttonsView.SetValue(CustomCollectionView.LayoutTypeProperty, LayoutType.Grid);
                // No mode is given here, so the direction of SelectedDeviceButton updates depends
                // on the default mode of CustomCollectionView.SelectedItemProperty.
                buttonsView.SetBinding(CustomCollectionView.SelectedItemProperty,
                    new Binding("CurrentUserSettings.SelectedDeviceButton"));
                // The grid layout uses four columns of 200-unit items with 20 spacing between
                // them.
                buttonsView.SetValue(CustomCollectionView.SpanCountProperty, 4);
                buttonsView.VerticalOptions = LayoutOptions.Start;

                var buttonContent = new ButtonItemTemplate { root = root };
                var buttonTemplate = new DataTemplate(buttonContent.LoadDataTemplate);
                // The button templates have a shorter chain with no mainScroll or mainGrid,
                // because the branch grid sits directly in the swap layout.
                buttonContent.parentValues = WithParents(buttonTemplate, buttonsView, branchGrid, homeAutomationSwap, layout);
                buttonsView.SetValue(CustomCollectionView.ItemTemplateProperty, buttonTemplate);

                var selectedButtonContent = new SelectedButtonItemTemplate { root = root };
                var selectedButtonTemplate = new DataTemplate(selectedButtonContent.LoadDataTemplate);
                selectedButtonContent.parentValues = WithParents(selectedButtonTemplate, buttonsView, branchGrid, homeAutomationSwap, layout);
                buttonsView.SetValue(CustomCollectionView.SelectedItemTemplateProperty, selectedButtonTemplate);

                branchGrid.Children.Add(buttonsView);

                Grid.SetRow(buttonsLayout, 2);
                buttonsLayout.Margin = new Thickness(0d, 0d, 0d, -10d);
                buttonsLayout.HorizontalOptions = LayoutOptions.Center;
                buttonsLayout.Orientation = StackOrientation.Horizontal;
                buttonsLayout.Spacing = 10d;

                cancelButton.Style = (Style)FindResource("ReactivePopupDownButton");
                // Cancel runs the same SaveCommand as Save, but with the parameter "Abort". What
                // that parameter does is decided by the command's handler.
                cancelButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("SaveCommand"));
                cancelButton.SetValue(ReactiveLayout.TapCommandParameterProperty, "Abort");
                cancelButton.Text = Translate("CancelButton");
                cancelButton.VerticalOptions = LayoutOptions.Center;
                var cancelSwap = new NewCommand();
                cancelSwap.SetBinding(NewCommand.CommandProperty, new Binding("SwapContentsCommand", source: homeAutomationSwap));
                cancelSwap.SetValue(NewCommand.CommandParameterProperty, "SwapToMain");
                ((Collection<NewCommand>)cancelButton.GetValue(ReactiveLayout.TapCommandsListProperty)).Add(cancelSwap);
                buttonsLayout.Children.Add(cancelButton);

                // Save stays disabled while the name input reports errors, because
                // InverseBooleanConverter turns HasErrors true into IsEnabled false.
                saveButton.SetBinding(VisualElement.IsEnabledProperty,
                    new Binding("HasErrors", converter: (IValueConverter)FindResource("InverseBooleanConverter"), source: remoteControlNameInput));
                saveButton.Style = (Style)FindResource("ReactivePopupDownButton");
                // Save binds SaveCommand without a parameter, which is how it differs from
                // Cancel's "Abort".
                saveButton.SetBinding(ReactiveLayout.TapCommandProperty, new Binding("SaveCommand"));
                saveButton.Text = Translate("Save");
                saveButton.VerticalOptions = LayoutOptions.Center;
                var saveSwap = new NewCommand();
                saveSwap.SetBinding(NewCommand.CommandProperty, new Binding("SwapContentsCommand", source: homeAutomationSwap));
                saveSwap.SetValue(NewCommand.CommandParameterProperty, "SwapToMain");
                ((Collection<NewCommand>)saveButton.GetValue(ReactiveLayout.TapCommandsListProperty)).Add(saveSwap);
                buttonsLayout.Children.Add(saveButton);

                branchGrid.Children.Add(buttonsLayout);
                homeAutomationSwap.SetValue(SwapLayout.BranchContentTemplateProperty, branchGrid);
                // The swap layout is added last, so it sits below the title and fence in the outer
                // StackLayout with 20-unit spacing.
                layout.Children.Add(homeAutomationSwap);
                return layout;
            }

            /// <summary>
            /// Registers the element under its name in the given scope. It sets StyleId to the same
            /// name only when StyleId is still null, so any StyleId already set is kept.
            /// </summary>
            private static void Register(INameScope nameScope, string name, Element element)
            {
                nameScope.RegisterName(name, element);
                if (element.StyleId == null)
                {
                    element.StyleId = name;
                }
            }

            /// <summary>
            /// Resolves the key through TranslateExtension with a null service provider and returns
            /// a plain string. The text is fixed when the tree is built and does not follow later
            /// language changes.
            /// </summary>
            private static string Translate(string key)
            {
                return (string)new TranslateExtension { Text = key }.ProvideValue(null);
            }

            /// <summary>
            /// Looks up root's resources first and the application's resources second, so a key in
            /// root overrides the application value. The Application.Current check lets lookup work
            /// without a running app. A key found in neither place throws KeyNotFoundException,
            /// which stops LoadDataTemplate.
            /// </summary>
            private object FindResource(string key)
            {
                if (root.Resources.TryGetValue(key, out object value))
                {
                    return value;
                }
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                {
                    return value;
                }
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }

            /// <summary>
            /// Concatenates the given elements and this object's parentValues, with the elements
            /// first. For example, two elements plus three parent values give [e0, e1, p0, p1, p2].
            /// parentValues must be set before the call, because its Length is read.
            /// </summary>
            private object[] WithParents(params object[] elements)
            {
                var values = new object[elements.Length + parentValues.Length];
                elements.CopyTo(values, 0);
                parentValues.CopyTo(values, elements.Length);
                return values;
            }
        }
    }
}
