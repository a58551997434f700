/*
 * Builds the user-selection screen in code: a window bar, a header, a toolbar with update, add,
 * import, download and search, and a three-column list of users. FirstAdd is created first because
 * other elements bind to it. Its DataTrigger shows it when Users.Count is 0. That hides
 * AddUserReactive, then SearchUser through its binding to AddUserReactive, and the users stack
 * through an inverse binding. Named elements are registered in the view's name scope, and Content
 * is set last.
 */
using Matrix.Helpers;
using Matrix.Resources;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.ViewModels;
using Matrix.View.Controls;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Border;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.BehaviorsPack;
using Xamarin.Forms.Xaml;
using TapGestureRecognizer = Xamarin.Forms.TapGestureRecognizer;
using Grid = Xamarin.Forms.Grid;
using Style = Xamarin.Forms.Style;

namespace Matrix.View.Editor
{
    public partial class ChooseUserView : DisposableContent
    {
        private ChooseUserViewModel viewModel;

        private ChooseUserView ChooseUserViewName;
        private ReactiveLayout ManageWindowSizeReactiveLayout;
        private ReactiveLayout CloseWindowReactiveLayout;
        private ReactiveLayout AddUserReactive;
        private ReactiveLayout ImportButton;
        private DInputLayout SearchUser;
        private SearchBar SearchedText;
        private DListView UsersList;
        private DStack FirstAdd;
        private DInfoLabel FirstAddMessage;

        private void InitializeComponent()
        {
            ChooseUserViewName = this;

            Resources.Add("ErrorVisibilityConverter", new ErrorVisibilityConverter());
            Resources.Add("ErrorColorConverter", new ErrorColorConverter());
            Resources.Add("PasswordValidityConverter", new PasswordValidityConverter());
            Resources.Add("RetrieveImageConverter", new RetrieveImageConverter());
            Resources.Add("GetProfileImageConverter", new GetProfileImageConverter());
            Resources.Add("ResourcesHelper", new ResourcesHelper());
            Resources.Add("SelectedLanguageConverter", new SelectedLanguageConverter());
            Resources.Add("DynamicImagePathConverter", new DynamicImagePathConverter());
            Resources.Add("ItemsToVisibilityConverter", new ItemsToVisibilityConverter());
            Resources.Add("Gender", default(Gender));
            Resources.Add(new ResourceDictionary { MergedWith = typeof(GlobalResources) });

            FirstAdd = new DStack();

            var rootGrid = new Grid
            {
                BackgroundColor = (Color)FindStaticResource("BarColor"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            var contentGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition()
                }
            };

            // Window control bar
            var windowBarGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                HeightRequest = 30,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            windowBarGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsWindowControlBarVisible", BindingMode.OneWay));
            Grid.SetRow(windowBarGrid, 0);

            var appNameLabel = new Label
            {
                Text = "Matrix",
                Style = (Style)FindStaticResource("ReverseMiniText"),
                Margin = new Thickness(10, 0, 0, 0),
                LineBreakMode = LineBreakMode.TailTruncation
            };
            windowBarGrid.Children.Add(appNameLabel);

            var windowButtonsGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                ColumnSpacing = 0
            };
            Grid.SetColumn(windowButtonsGrid, 1);

            ManageWindowSizeReactiveLayout = new ReactiveLayout();
            Grid.SetColumn(ManageWindowSizeReactiveLayout, 0);
            ManageWindowSizeReactiveLayout.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\ResizeWindow_White_10x10.png"));
            ManageWindowSizeReactiveLayout.Style = (Style)FindStaticResource("ReactiveWindowsManagementButton");
            ManageWindowSizeReactiveLayout.SetBinding(ReactiveLayout.TapCommandProperty, "ResizeWindowCommand");
            windowButtonsGrid.Children.Add(ManageWindowSizeReactiveLayout);

            CloseWindowReactiveLayout = new ReactiveLayout();
            Grid.SetColumn(CloseWindowReactiveLayout, 1);
            CloseWindowReactiveLayout.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\CloseWindow_White_10x10.png"));
            CloseWindowReactiveLayout.Style = (Style)FindStaticResource("ReactiveWindowsManagementButton");
            CloseWindowReactiveLayout.MouseOverBorderColor = (Color)FindStaticResource("RedColor");
            CloseWindowReactiveLayout.SetBinding(ReactiveLayout.TapCommandProperty, "CloseMatrixCommand");
            windowButtonsGrid.Children.Add(CloseWindowReactiveLayout);

            windowBarGrid.Children.Add(windowButtonsGrid);
            contentGrid.Children.Add(windowBarGrid);

            // Header
            var headerGrid = new Grid
            {
                ColumnSpacing = 10,
                Padding = new Thickness(5),
                HeightRequest = 45,
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition()
                }
            };
            Grid.SetRow(headerGrid, 1);

            var logoStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 5
            };
            logoStack.Children.Add(new Image
            {
                Source = ImageSource.FromFile("Images\\MatrixLogoName.png"),
                HeightRequest = 45
            });
            headerGrid.Children.Add(logoStack);

            var titleLabel = new Label
            {
                Text = Translate("ChooseUserViewTitle"),
                Style = (Style)FindStaticResource("HeaderText"),
                TextColor = (Color)FindStaticResource("SecondaryLabelTextColor"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(titleLabel, 1);
            headerGrid.Children.Add(titleLabel);

            var headerRightStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(headerRightStack, 2);
            headerGrid.Children.Add(headerRightStack);

            contentGrid.Children.Add(headerGrid);

            // Toolbar
            var toolbarGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition()
                },
                Padding = new Thickness(10, 0, 10, 0),
                ColumnSpacing = 10,
                HeightRequest = 110
            };
            Grid.SetRow(toolbarGrid, 2);

            var updateStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(updateStack, 0);

            var checkUpdatesButton = new ReactiveLayout
            {
                Text = Translate("CheckUpdatesButton"),
                WidthRequest = 100
            };
            checkUpdatesButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\Update.png"));
            checkUpdatesButton.SetValue(ReactiveLayout.ItemsSpacingProperty, 2d);
            checkUpdatesButton.Style = (Style)FindStaticResource("ReactiveSquaredButton");
            checkUpdatesButton.SetBinding(ReactiveLayout.TapCommandProperty, "CheckUpdatesCommand");
            checkUpdatesButton.SetValue(ReactiveLayout.ImageStyleProperty, new Style(typeof(Image))
            {
                Setters =
                {
                    new Setter { Property = VisualElement.WidthRequestProperty, Value = 40d },
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 40d }
                }
            });
            updateStack.Children.Add(checkUpdatesButton);
            toolbarGrid.Children.Add(updateStack);

            var actionsStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(actionsStack, 1);

            AddUserReactive = new ReactiveLayout
            {
                Text = Translate("New"),
                HorizontalOptions = LayoutOptions.Center
            };
            AddUserReactive.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\Add.png"));
            AddUserReactive.Style = (Style)FindStaticResource("ReactiveSquaredButton");
            AddTapCommand(AddUserReactive, "BindingContext.AddCommand");
            AddUserReactive.Triggers.Add(new MultiTrigger(typeof(ReactiveLayout))
            {
                Conditions =
                {
                    new BindingCondition { Binding = new Binding("IsVisible", source: FirstAdd), Value = true }
                },
                Setters =
                {
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = false }
                }
            });
            actionsStack.Children.Add(AddUserReactive);

            ImportButton = new ReactiveLayout
            {
                Text = Translate("Import")
            };
            ImportButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\Import.png"));
            ImportButton.Style = (Style)FindStaticResource("ReactiveSquaredButton");
            ImportButton.SetBinding(ReactiveLayout.TapCommandProperty, "ImportUserCommand");
            actionsStack.Children.Add(ImportButton);

            var downloadButton = new ReactiveLayout
            {
                Text = Translate("Download")
            };
            downloadButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\FileDownloadWhite35.png"));
            downloadButton.Style = (Style)FindStaticResource("ReactiveSquaredButton");
            downloadButton.SetBinding(ReactiveLayout.TapCommandProperty, "DownloadUserCommand");
            actionsStack.Children.Add(downloadButton);

            toolbarGrid.Children.Add(actionsStack);

            SearchUser = new DInputLayout
            {
                WidthRequest = 450,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            SearchUser.SetValue(DInputLayout.ContainerColorProperty, Color.White);
            Grid.SetColumn(SearchUser, 2);
            SearchUser.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible", source: AddUserReactive));

            SearchedText = new SearchBar
            {
                Style = (Style)FindStaticResource("SearchBarStyle"),
                Placeholder = Translate("UsersSearchBar")
            };
            SearchedText.SetBinding(SearchBar.SearchCommandProperty, "SearchCommand");
            SearchedText.SetBinding(SearchBar.SearchCommandParameterProperty, new Binding("Text", source: SearchedText));

            var searchTextChangedBehavior = new EventToCommandBehavior { EventName = "TextChanged" };
            searchTextChangedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "SearchCommand");
            searchTextChangedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding("SearchCommandParameter", source: SearchedText));
            SearchedText.Behaviors.Add(searchTextChangedBehavior);

            SearchUser.SetValue(DInputLayout.BoxTemplateProperty, SearchedText);
            toolbarGrid.Children.Add(SearchUser);

            contentGrid.Children.Add(toolbarGrid);

            // Users area
            var usersBorder = new SfBorder
            {
                CornerRadius = new Thickness(9, 9, 0, 0),
                BorderWidth = 0,
                BackgroundColor = (Color)FindStaticResource("PageBackgroundColor"),
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(usersBorder, 3);

            var usersGrid = new Grid();

            var usersStack = new StackLayout();
            usersStack.SetBinding(VisualElement.IsVisibleProperty, new Binding(
                "IsVisible",
                converter: (IValueConverter)FindStaticResource("InverseBooleanConverter"),
                source: FirstAdd));

            UsersList = new DListView();
            UsersList.SetValue(SfListView.OrientationProperty, Syncfusion.ListView.XForms.Orientation.Vertical);
            UsersList.SetBinding(SfListView.ItemsSourceProperty, "Users");
            UsersList.SetBinding(SfListView.SelectedItemProperty, new Binding("SelectedUser", BindingMode.TwoWay));
            UsersList.SetBinding(VisualElement.HeightRequestProperty, new Binding("ItemSize", source: UsersList));
            UsersList.SetValue(SfListView.ItemSizeProperty, 475d);
            UsersList.VerticalOptions = LayoutOptions.FillAndExpand;
            UsersList.SetValue(DListView.SpanCountProperty, 3);
            UsersList.SetValue(SfListView.FocusBorderColorProperty, Color.Transparent);
            UsersList.SetValue(SfListView.SelectionBackgroundColorProperty, Color.Transparent);

            var loginBehavior = new EventToCommandBehavior { EventName = "ItemDoubleTapped" };
            loginBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "LoginCommand");
            UsersList.Behaviors.Add(loginBehavior);

            UsersList.SetValue(SfListView.ItemTemplateProperty, CreateUserItemTemplate());

            var selectedItemTemplateLoader = new SelectedUserItemTemplate { root = this };
            var selectedItemTemplate = new Xamarin.Forms.DataTemplate(selectedItemTemplateLoader.LoadDataTemplate);
            selectedItemTemplateLoader.parentValues = new object[] { selectedItemTemplate, UsersList, usersStack, usersGrid, usersBorder, contentGrid, rootGrid, this };
            UsersList.SetValue(SfListView.SelectedItemTemplateProperty, selectedItemTemplate);

            usersStack.Children.Add(UsersList);
            usersGrid.Children.Add(usersStack);

            // First user prompt
            FirstAdd.Orientation = StackOrientation.Horizontal;
            FirstAdd.VerticalOptions = LayoutOptions.Center;
            FirstAdd.HorizontalOptions = LayoutOptions.Center;
            FirstAdd.Spacing = 30;
            FirstAdd.SetValue(DStack.SwitchElementsWidthProperty, 950d);
            FirstAdd.Padding = new Thickness(20);
            FirstAdd.IsVisible = false;
            FirstAdd.Triggers.Add(new DataTrigger(typeof(DStack))
            {
                Binding = new Binding("Users.Count"),
                Value = 0,
                Setters =
                {
                    new Setter { Property = VisualElement.IsVisibleProperty, Value = true }
                }
            });
            FirstAdd.Triggers.Add(new Trigger(typeof(DStack))
            {
                Property = StackLayout.OrientationProperty,
                Value = StackOrientation.Vertical,
                Setters =
                {
                    new Setter { Property = StackLayout.SpacingProperty, Value = 50d }
                }
            });

            var firstAddLayout = new AutoresizeLayout
            {
                HeightRequest = 325,
                WidthRequest = 325,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            firstAddLayout.SetValue(AutoresizeLayout.ProportionWidthProperty, 1d);
            firstAddLayout.SetValue(AutoresizeLayout.ProportionHeightProperty, 1d);

            var newUserButton = new ReactiveLayout();
            newUserButton.SetValue(ReactiveLayout.BorderRadiusProperty, 325f);
            newUserButton.SetValue(ReactiveLayout.BorderWidthProperty, new Thickness(10));
            newUserButton.BorderColor = (Color)FindStaticResource("SecondaryColorLightTheme");
            newUserButton.SetValue(ReactiveLayout.FillingColorProperty, Color.White);
            newUserButton.MouseOverFillingColor = (Color)FindStaticResource("SecondaryColorLightTheme");
            newUserButton.SetValue(ReactiveLayout.ImagePositionProperty, ReactiveLayout.PositionEnum.Top);
            newUserButton.SetValue(ReactiveLayout.ItemsSpacingProperty, 20d);
            newUserButton.SetValue(ReactiveLayout.FontSizeProperty, 40d);
            newUserButton.SetValue(ReactiveLayout.TextColorProperty, Color.Black);
            newUserButton.SetValue(ReactiveLayout.MouseOverTextColorProperty, Color.White);
            newUserButton.SetValue(ReactiveLayout.ImageProperty, ImageSource.FromFile("Images\\AddN75.png"));
            newUserButton.SetValue(ReactiveLayout.MouseOverImageProperty, ImageSource.FromFile("Images\\Add75.png"));
            newUserButton.Text = Translate("NewUser");
            AddTapCommand(newUserButton, "BindingContext.AddCommand");

            firstAddLayout.SetValue(AutoresizeLayout.ContentTemplateProperty, newUserButton);
            FirstAdd.Children.Add(firstAddLayout);

            FirstAddMessage = new DInfoLabel
            {
                HeightRequest = 75,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                InfoText = Translate("UserFirstAddMessage")
            };
            FirstAddMessage.SetValue(DInfoLabel.MarkerWidthProperty, 5d);
            FirstAddMessage.SetValue(DInfoLabel.InfoTextStyleProperty, new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontSizeProperty, Value = 25d }
                }
            });
            FirstAddMessage.Triggers.Add(new DataTrigger(typeof(DInfoLabel))
            {
                Binding = new Binding("Orientation", source: FirstAdd),
                Value = StackOrientation.Vertical,
                Setters =
                {
                    new Setter { Property = VisualElement.HeightRequestProperty, Value = 100d }
                }
            });
            FirstAdd.Children.Add(FirstAddMessage);

            usersGrid.Children.Add(FirstAdd);
            usersBorder.Content = usersGrid;
            contentGrid.Children.Add(usersBorder);

            rootGrid.Children.Add(contentGrid);

            var nameScope = Xamarin.Forms.Internals.NameScope.GetNameScope(this) ?? new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("ChooseUserViewName", ChooseUserViewName);
            nameScope.RegisterName("ManageWindowSizeReactiveLayout", ManageWindowSizeReactiveLayout);
            nameScope.RegisterName("CloseWindowReactiveLayout", CloseWindowReactiveLayout);
            nameScope.RegisterName("AddUserReactive", AddUserReactive);
            nameScope.RegisterName("ImportButton", ImportButton);
            nameScope.RegisterName("SearchUser", SearchUser);
            nameScope.RegisterName("SearchedText", SearchedText);
            nameScope.RegisterName("UsersList", UsersList);
            nameScope.RegisterName("FirstAdd", FirstAdd);
            nameScope.RegisterName("FirstAddMessage", FirstAddMessage);

            Content = rootGrid;
        }

        /// <summary>
        /// Appends to the layout's TapCommandsList collection rather than replacing TapCommand, so
        /// each call adds one more command.
        /// </summary>
        private void AddTapCommand(ReactiveLayout layout, string commandPath)
        {
            var command = new NewCommand();
            // The binding source is this view, so commandPath must start with "BindingContext." to
            // reach the view model.
            command.SetBinding(NewCommand.CommandProperty, new Binding(commandPath, source: ChooseUserViewName));
            ((ICollection<NewCommand>)layout.GetValue(ReactiveLayout.TapCommandsListProperty)).Add(command);
        }

        /// <summary>
        /// Checks the view's own resources first, so a key added there overrides the application's.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;

            // Throws when the key is found neither in the view's resources nor in the
            // application's resources.
            return Application.Current?.Resources[key];
        }

        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }
    }
}
