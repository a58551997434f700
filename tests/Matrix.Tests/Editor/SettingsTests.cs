using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Enums;
using Matrix.Shared.Models;
using Matrix.Shared.Models.DBModels;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Matrix.View.Editor;
using Matrix.View.Popup;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace Matrix.Tests
{
    using PopupPage = Rg.Plugins.Popup.Pages.PopupPage;
    using View = Xamarin.Forms.View;
    using Grid = Xamarin.Forms.Grid;

    /// <summary>
    /// The settings page as a signed-in user opens it from the users page, and the grid-interaction test; the app's console
    /// runs, for the infrared codes.
    /// </summary>
    [Collection("Process environment")]
    public class SettingsTests : IClassFixture<AppWithConsole>
    {
        /// <summary>Waits for what the pages do after a press (popups pushed and popped, settings loaded).</summary>
        static async Task Until(Func<bool> condition)
        {
            for (int i = 0; !condition() && i < 600; i++) await Task.Delay(50);
            Assert.True(condition());
        }

        /// <summary>No popup is being pushed: the app's navigation takes the next one (it drops a popup asked for while one appears).</summary>
        internal static bool Idle
        {
            get
            {
                var navigation = App.Container.Resolve<Matrix.Shared.Interfaces.Services.INavigationService>();
                return !(bool)navigation.GetType().GetProperty("isBusy", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(navigation);
            }
        }

        /// <summary>The page's view tree, the views its templates made included.</summary>
        internal static IEnumerable<Element> Tree(Element element) =>
            new[] { element }.Concat((element is Xamarin.CommunityToolkit.UI.Views.Popup popup ? new Element[] { popup.Content } : ((IElementController)element).LogicalChildren.ToArray()).SelectMany(Tree));

        internal static T Named<T>(Element root, string name) where T : Element =>
            Tree(root).OfType<T>().First(e => e.StyleId == name);

        /// <summary>Taps a control as the platform does: its tap recognizer fires.</summary>
        internal static void Press(View view) =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().First(g => g.NumberOfTapsRequired == 1).SendTapped(view);

        /// <summary>A property of one of the app's internal view-models, as its pages bind it.</summary>
        internal static object Get(object viewModel, string property) => viewModel.GetType().GetProperty(property).GetValue(viewModel);

        static PopupPage Top => PopupNavigation.Instance.PopupStack.LastOrDefault();

        /// <summary>The user's card on the users page.</summary>
        static View Card(ChooseUserView page, User user) =>
            Tree(Tree(page).OfType<DListView>().First()).OfType<View>().First(v => v.BindingContext is User u && u.ID == user.ID && v.Parent is Grid);

        /// <summary>The user of these tests.</summary>
        static readonly Lazy<Task<User>> TheUser = new Lazy<Task<User>>(async () =>
        {
            await HeadTests.SharedApp.Value;
            // The app has been started before: no first-installation downloads.
            typeof(AppViewModel).GetProperty(nameof(AppViewModel.FirstInstallation)).SetValue(AppViewModel.App, false);
            return await App.Container.Resolve<IGenericRepository<User>>().InsertAsync(new User { ID = Guid.NewGuid().ToString(), Name = "Settings" });
        });

        /// <summary>
        /// The user signed in on the users page: the page appears, the user's card is tapped, and what the app does when a
        /// user is chosen has ended.
        /// </summary>
        static async Task<(ChooseUserView page, User user)> SignedIn()
        {
            var user = await TheUser.Value;
            var state = App.Container.Resolve<Matrix.Shared.Interfaces.Services.ICurrentStateService>();
            // Past the sign-in, the app goes to the users page.
            await App.Container.Resolve<Matrix.Shared.Interfaces.Services.INavigationService>().NavigateTo(() => new ChooseUserView());
            var page = (ChooseUserView)((NavigationPage)Application.Current.MainPage).CurrentPage;
            // The page lists the users and chooses again the one already signed in, if it is listed: once it stays so
            // for half a second, what that choice started has ended.
            Func<bool> listed = () => Tree(page).Any(e => e.BindingContext is User u && u.ID == user.ID) && Top == null && Idle;
            for (int steady = 0; steady < 10; steady = listed() ? steady + 1 : 0)
            {
                await Until(listed);
                await Task.Delay(50);
            }
            Press(Card(page, user));
            // The app shows its loading popup while it clears the navigation, then swaps the user's browser data.
            await Until(() => state.CurrentUser?.ID == user.ID && Top == null && Idle && AppViewModel.App.ChangeUserBrowserDataTask.IsCompleted);
            return (page, user);
        }

        /// <summary>The settings popup opened by pressing the settings button of the user's card.</summary>
        static async Task<SettingsPopup> OpenSettingsFromTheCard(ChooseUserView page, User user)
        {
            Press(Named<ReactiveLayout>(Card(page, user), "UserSettingsButton"));
            await Until(() => Top is SettingsPopup settings && Get(settings.BindingContext, "CurrentUserSettings") != null && Idle);
            return (SettingsPopup)Top;
        }

        /// <summary>Chooses a tab in the settings list, as the user taps it, and returns its body.</summary>
        internal static View Tab(SettingsPopup settings, string title)
        {
            var list = Named<ExtendedControls.ExtCollectionView.XForms.Control.ExtendedCollectionView>(settings, "SettingsListView");
            var item = Tree(list).OfType<View>().First(v => v.BindingContext is DrawerMenuItem menu && (string)menu.Title == title && v.GestureRecognizers.Count > 0);
            item.GestureRecognizers.OfType<TapGestureRecognizer>().First().Command.Execute(null);
            var tabs = Named<TabbedView>(settings, "TabList");
            return Tree(tabs).OfType<View>().Last(v => v.Parent is Grid grid && grid.StyleId == "TabsBodiesGrid" && v.IsVisible);
        }

        [Fact]
        public async Task UsersPage_TheChosenUsersCardHasItsButtons_TheOthersNone_AndChoosingTheOtherSwapsThem()
        {
            var other = await App.Container.Resolve<IGenericRepository<User>>().InsertAsync(new User { ID = Guid.NewGuid().ToString(), Name = "Other" });
            var (page, user) = await SignedIn();
            // The card's edit, settings, delete and Login buttons.
            Func<User, bool> buttons = u => new[] { "EditCommand", "GoToSettingsCommand", "DeleteCommand", "LoginCommand" }
                .All(command => Tree(Card(page, u)).OfType<ReactiveLayout>().Any(b => b.TapCommand != null && b.TapCommand == Get(page.BindingContext, command)));
            Func<User, bool> none = u => !Tree(Card(page, u)).OfType<ReactiveLayout>().Any(b => b.TapCommand != null);
            Assert.True(buttons(user) && none(other));

            Press(Card(page, other));
            await Until(() => buttons(other) && none(user));
            // What the app does when a user is chosen ends before the next test chooses its own.
            await Until(() => Top == null && Idle && AppViewModel.App.ChangeUserBrowserDataTask.IsCompleted);
        }

        [Fact]
        public async Task Settings_OpenFromTheUsersCard_AndFromItsEditPopup()
        {
            var (page, user) = await SignedIn();

            var fromCard = await OpenSettingsFromTheCard(page, user);
            Assert.Equal(user.ID, ((User)Get(fromCard.BindingContext, "CurrentUser")).ID);
            Press(Named<ReactiveLayout>(fromCard, "ClosePopupReactiveLayout"));
            await Until(() => Top == null);

            // The card's edit button shows the user in the add/edit popup; its settings button opens the settings.
            var edit = new AddEditUserPopup((User)Get(page.BindingContext, "SelectedUser"));
            Press(Named<ReactiveLayout>(edit, "UserSettingsButton"));
            await Until(() => Top is SettingsPopup && Idle);
            Assert.Equal(user.ID, ((User)Get(Top.BindingContext, "CurrentUser")).ID);
            Press(Named<ReactiveLayout>(Top, "ClosePopupReactiveLayout"));
            await Until(() => Top == null);
        }

        [Fact]
        public async Task Settings_EachTabShowsTheControlsOfItsSettings()
        {
            var (page, user) = await SignedIn();
            var settings = await OpenSettingsFromTheCard(page, user);
            var viewModel = settings.BindingContext;
            var current = (UserSettings)Get(viewModel, "CurrentUserSettings");

            Assert.Contains(Tree(Tab(settings, "User")), e => e is Label label && label.Text == user.Name);
            var accessibility = Tab(settings, "Accessibility");
            Assert.Equal(current.GridInteractionType, Named<Picker>(accessibility, "GridInteractionTypePicker").SelectedItem);
            Assert.Equal(current.ScanTick, Named<Stepper>(accessibility, "ScanTickStepper").Value);
            // The manual scan's sensors, each with its key and a button that configures it.
            var sensorUp = Named<ContentView>(accessibility, "SensorUpButton");
            Assert.Contains(Tree(sensorUp).OfType<Label>(), label => label.Text == current.SensorUpButton.ButtonKeyValue);
            Assert.Same(current.SensorUpButton, Tree(sensorUp).OfType<ReactiveLayout>().First().TapCommandParameter);
            Assert.Equal(current.AIModelLevel, Named<Picker>(Tab(settings, "Matrix AI"), "AIModelLevelPicker").SelectedItem);
            Assert.Equal(current.VoiceSpeed, Named<Stepper>(Tab(settings, "Audio"), "VoiceSpeedStepper").Value);
            var writing = Tab(settings, "Writing");
            Assert.Equal(current.UserPredictionLanguage, Named<Picker>(writing, "PredictionLanguagePicker").SelectedItem);
            Assert.Same(current.UserAliases, Named<CollectionView>(writing, "UserAliasesList").ItemsSource);
            Assert.Same(current.FilteredContactsList, Named<Syncfusion.ListView.XForms.SfListView>(Tab(settings, "Contacts"), "ContactsListView").ItemsSource);
            var web = Tab(settings, "Web");
            Assert.Contains(Tree(web), e => e is Entry entry && entry.Text == current.HomePage);
            Assert.Equal(current.SelectedWebFiltersAccessMode, Named<Picker>(web, "WebFiltersAccessModePicker").SelectedItem);
            var homeAutomation = Tab(settings, "HomeAutomation");
            Assert.Equal(5, Tree(Named<Syncfusion.ListView.XForms.SfListView>(homeAutomation, "HomeDevicesList")).OfType<Label>().Count(l => !string.IsNullOrEmpty(l.Text)));
            Assert.Equal(current.SelectedOutputDevice, Named<Syncfusion.ListView.XForms.SfListView>(homeAutomation, "OutputDevicesList").SelectedItem);
            Assert.Contains(Tree(Tab(settings, "Assets")), e => e is ReactiveLayout button && button.TapCommand == Get(viewModel, "OpenResourcesToDownloadPopupCommand"));

            Press(Named<ReactiveLayout>(settings, "ClosePopupReactiveLayout"));
            await Until(() => Top == null);
        }

        [Fact]
        public async Task Settings_ChangedOnATab_AreSaved_AndShownWhenReopened()
        {
            var (page, user) = await SignedIn();
            var settings = await OpenSettingsFromTheCard(page, user);

            Named<Stepper>(Tab(settings, "Audio"), "VoiceSpeedStepper").Value = 120;
            // The close button saves, then closes.
            Press(Named<ReactiveLayout>(settings, "ClosePopupReactiveLayout"));
            await Until(() => Top == null);

            var stored = App.Container.Resolve<MatrixDBContext>().Users.AsNoTracking().Single(u => u.ID == user.ID);
            Assert.Equal(120, JsonConvert.DeserializeObject<UserSettings>(stored.UserSettings).VoiceSpeed);
            var reopened = await OpenSettingsFromTheCard(page, user);
            Assert.Equal(120, Named<Stepper>(Tab(reopened, "Audio"), "VoiceSpeedStepper").Value);
            Press(Named<ReactiveLayout>(reopened, "ClosePopupReactiveLayout"));
            await Until(() => Top == null);
        }

        [Fact]
        public async Task Infrared_KeyCodeLearnedFromTheRemoteEdit_IsSavedWithTheRemote()
        {
            var (page, user) = await SignedIn();
            var current = App.Container.Resolve<Matrix.Shared.Interfaces.Services.ICurrentStateService>().CurrentUserSettings;
            // The user's TV and its remote, the TV chosen (the tab's device tiles select nothing).
            var power = new GenericDeviceItem { DeviceType = HomeDevicesEnum.Tv, Name = "Power", IsAvailable = true };
            current.UserHomeDevices = new ObservableCollection<HomeDevice> { new HomeDevice { DeviceType = HomeDevicesEnum.Tv, Name = "TV", DeviceRemotesList = new ObservableCollection<RemoteControl>
                { new RemoteControl { Id = "living-room", Name = "Living room", DeviceType = HomeDevicesEnum.Tv, RemoteButtons = new ObservableCollection<GenericDeviceItem> { power } } } } };
            current.CurrentHomeDevice = current.UserHomeDevices[0];
            await Plugins.DevicePluginTests.ConsoleSettled();
            var settings = await OpenSettingsFromTheCard(page, user);

            // No control of the tab shows its remote-editing side: its swap layout's command does.
            var swap = Named<SwapLayout>(Tab(settings, "HomeAutomation"), "HomeAutomationSwap");
            swap.SwapContentsCommand.Execute("SwapToBranch");
            var keys = Tree(swap).OfType<CustomCollectionView>().Single();
            Press(Tree(keys).OfType<View>().First(v => v.BindingContext == power && v.GestureRecognizers.Any()));
            Press(Tree(keys).OfType<ReactiveLayout>().First(b => b.BindingContext == power && b.Text == "Configure"));
            await Until(() => Top is CodeAcquisitionPopup && Idle);
            var acquisition = Top;

            // The remote is pointed at the receiver and pressed until the code comes and the learning has ended (learning again when it
            // ended without one).
            var acquire = Tree(acquisition).OfType<ButtonCommandExtension>().First(b => b.Command == AppViewModel.App.UserDB.AcquireIrCommand);
            for (int i = 0; (current.IsAcquiring || power.Code != Plugins.DevicePluginTests.PowerCode) && i < 50; i++)
            {
                if (acquire.IsEnabled)
                    ((IButtonController)acquire).SendClicked();
                // A press of the remote a fifth of a second (the answer waited for a second at most).
                await Task.WhenAll(Task.WhenAny(Plugins.DevicePluginTests.Ask(new Windows.Foundation.Collections.ValueSet { ["action"] = "transmitUirt", ["code"] = Plugins.DevicePluginTests.PowerCode }), Task.Delay(1000)), Task.Delay(200));
            }
            // The learned code is the key's; the popup is closed (its own Save needs the user view model's current user, which
            // nothing sets).
            Assert.Equal(Plugins.DevicePluginTests.PowerCode, power.Code);
            ((IButtonController)Named<ButtonCommandExtension>(acquisition, "CloseButton")).SendClicked();
            await Until(() => Top == settings && Idle);

            // Save, not Cancel, which runs the same command with "Abort".
            Press(Tree(swap).OfType<ReactiveLayout>().Single(b => b.TapCommand == Get(settings.BindingContext, "SaveCommand") && b.TapCommandParameter == null));
            await Until(() => swap.IsMainContentVisible);
            await Until(() => JsonConvert.DeserializeObject<UserSettings>(App.Container.Resolve<MatrixDBContext>().Users.AsNoTracking().Single(u => u.ID == user.ID).UserSettings)
                .UserHomeDevices.SingleOrDefault()?.DeviceRemotesList.Single().RemoteButtons.Single().Code == Plugins.DevicePluginTests.PowerCode);
            Press(Named<ReactiveLayout>(settings, "ClosePopupReactiveLayout"));
            await Until(() => Top == null);
        }

        [Fact]
        public async Task GridInteractionTest_OpensFromTheAccessibilityTab()
        {
            var (page, user) = await SignedIn();
            var settings = await OpenSettingsFromTheCard(page, user);
            var accessibility = Tab(settings, "Accessibility");

            Named<Picker>(accessibility, "GridInteractionTypePicker").SelectedItem = GridInteractionType.ManualScan;
            Press(Named<ReactiveLayout>(accessibility, "GridInteractionTestButton"));
            await Until(() => Top is GridInteractionTestPopup);

            var test = Top;
            Assert.Equal("ManualScan", test.BindingContext);
            // Its grid and its sensors are the user's.
            Assert.Single(Tree(test).OfType<ScansionableGrid>());
            var current = (UserSettings)Get(settings.BindingContext, "CurrentUserSettings");
            Assert.Same(current.SensorUpButton, Named<ReactiveLayout>(test, "SensorUpButton").BindingContext);
            Press(Tree(test).OfType<ReactiveLayout>().First(b => b.TapCommandParameter is NavigationInfo { Command: Commands.PopupNavigationPop }));
            await Until(() => Top == settings);
            Press(Named<ReactiveLayout>(settings, "ClosePopupReactiveLayout"));
            await Until(() => Top == null);
        }
    }
}
