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
using Matrix.View.Popup.Settings.Views.Email;
using Matrix.View.Popup.Settings.Views.HomeAutomation;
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
    public class SettingsTests : IClassFixture<AppWithConsole>, IClassFixture<Plugins.MailServer>
    {
        readonly Plugins.MailServer mail;

        public SettingsTests(Plugins.MailServer mail) => this.mail = mail;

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
        internal static View Card(ChooseUserView page, User user) =>
            Tree(Tree(page).OfType<DListView>().First()).OfType<View>().First(v => v.BindingContext is User u && u.ID == user.ID && v.Parent is Grid);

        /// <summary>The user of these tests.</summary>
        static readonly Lazy<Task<User>> TheUser = new Lazy<Task<User>>(async () =>
        {
            await HeadTests.SharedApp.Value;
            // The app has been started before: no first-installation downloads.
            typeof(AppViewModel).GetProperty(nameof(AppViewModel.FirstInstallation)).SetValue(AppViewModel.App, false);
            var user = await App.Container.Resolve<IGenericRepository<User>>().InsertAsync(new User { ID = Guid.NewGuid().ToString(), Name = "Settings" });
            await Plugins.PluginJob.MakeFolders(user);
            return user;
        });

        /// <summary>
        /// The user (of these tests, else the one given) signed in on the users page: the page appears, the user's card is
        /// tapped, and what the app does when a user is chosen has ended.
        /// </summary>
        internal static async Task<(ChooseUserView page, User user)> SignedIn(User user = null)
        {
            var theUser = await TheUser.Value;
            user ??= theUser;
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
        internal static async Task<SettingsPopup> OpenSettingsFromTheCard(ChooseUserView page, User user)
        {
            Press(Named<ReactiveLayout>(Card(page, user), "UserSettingsButton"));
            await Until(() => Top is SettingsPopup settings && Get(settings.BindingContext, "CurrentUserSettings") != null && Idle);
            return (SettingsPopup)Top;
        }

        /// <summary>The phone switched on or off in the settings page, where it keeps the contacts; the page closed (saved).</summary>
        internal static async Task PhoneSwitched(User user, bool on)
        {
            var (page, _) = await SignedIn(user);
            var settings = await OpenSettingsFromTheCard(page, user);
            Named<Switch>(Tab(settings, "Contacts"), "UsePhoneSwitch").IsToggled = on;
            Press(Named<ReactiveLayout>(settings, "ClosePopupReactiveLayout"));
            await Until(() => Top == null);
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
        public async Task Contacts_TheDeleteButtonOfAContactsCard_DeletesThatContact()
        {
            var (page, user) = await SignedIn();
            var (anna, bruno) = (new UserContact { ContactName = "Anna" }, new UserContact { ContactName = "Bruno" });
            App.Container.Resolve<Matrix.Shared.Interfaces.Services.ICurrentStateService>().CurrentUserSettings.UserContactsList = new ObservableCollection<UserContact> { anna, bruno };
            var settings = await OpenSettingsFromTheCard(page, user);
            var list = Named<Syncfusion.ListView.XForms.SfListView>(Tab(settings, "Contacts"), "ContactsListView");
            // Anna chosen; the delete button of Bruno's card pressed, and the deletion confirmed.
            Press(Tree(list).OfType<View>().First(v => v.BindingContext == anna && v.GestureRecognizers.Any()));
            Press(Tree(list).OfType<ReactiveLayout>().Last(b => b.BindingContext == bruno && b.TapCommand == Get(settings.BindingContext, "DeleteContactCommand")));
            Press(EditorTests.Handled(await EditorTests.Popup<DeleteEntityPopup>(page), "deleteTapped"));
            await Until(() => Settings(settings).UserContactsList.SequenceEqual(new[] { anna }));
            Press(Named<ReactiveLayout>(settings, "ClosePopupReactiveLayout"));
            await Until(() => Top == null);
        }

        [Fact]
        public async Task Writing_PhrasesList_ShowsTheUsersPhrases_AsViewsOfItsTemplate()
        {
            var phrases = new[] { "Good morning", "See you later" };
            var user = await App.Container.Resolve<IGenericRepository<User>>().InsertAsync(new User { ID = Guid.NewGuid().ToString(), Name = "Phrases",
                UserSettings = JsonConvert.SerializeObject(new UserSettings { UserPhrases = new ObservableCollection<string>(phrases) }) });
            await Plugins.PluginJob.MakeFolders(user);
            var (page, _) = await SignedIn(user);
            var settings = await OpenSettingsFromTheCard(page, user);

            // Each phrase is a view of the list's template (CreatePhraseHistoryItemTemplate), showing its phrase in its normal state.
            var list = Named<CollectionView>(Tab(settings, "Writing"), "UserPhrasesList");
            Func<IEnumerable<View>> views = () => ((IElementController)list).LogicalChildren.Cast<View>();
            await Until(() => views().Select(v => Tree(v).OfType<Label>().FirstOrDefault()?.Text).SequenceEqual(phrases));
            Assert.All(views(), v => Assert.True(v is ContentView { HeightRequest: 75d, Content: MouseOverContentView }));

            Press(Named<ReactiveLayout>(settings, "ClosePopupReactiveLayout"));
            await Until(() => Top == null);
        }

        [Fact]
        public async Task Writing_PredictionLanguageChosen_TheAppGoesOnInIt_RussianOffersItsGrammarActionsOnThePluginPage()
        {
            // What the app's main thread throws and nothing catches, which ends a UWP app.
            var thrown = new List<Exception>();
            Windows.UI.Xaml.UnhandledExceptionEventHandler unhandled = (s, e) => thrown.Add(e.Exception);
            Windows.UI.Xaml.Application.Current.UnhandledException += unhandled;
            try
            {
                foreach (var (language, russian) in new[] { (Language.Русский, true), (Language.Français, false) })
                {
                    var user = await App.Container.Resolve<IGenericRepository<User>>().InsertAsync(new User { ID = Guid.NewGuid().ToString(), Name = language.ToString() });
                    await Plugins.PluginJob.MakeFolders(user);
                    var (page, _) = await SignedIn(user);
                    var settings = await OpenSettingsFromTheCard(page, user);
                    Named<Picker>(Tab(settings, "Writing"), "PredictionLanguagePicker").SelectedItem = language;
                    Press(Named<ReactiveLayout>(settings, "ClosePopupReactiveLayout"));
                    await Until(() => Top == null);
                    Assert.Equal(language, Stored(user).UserPredictionLanguage);

                    // The prediction engine has taken the language's dictionary; the plugin page offers the language's writing actions.
                    await using var job = await Plugins.PluginJob.OnNewCell(user: user);
                    await job.OpenPluginPage();
                    await job.Choose("Writing", "CustomFontColor");
                    Assert.Empty(thrown);
                    Assert.Equal(russian, job.Shown.Contains("Grammar_SetCase") && job.Shown.Contains("DynamicNoun"));
                }
            }
            finally { Windows.UI.Xaml.Application.Current.UnhandledException -= unhandled; }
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

        /// <summary>The settings of the user, as the page shows them.</summary>
        static UserSettings Settings(SettingsPopup settings) => (UserSettings)Get(settings.BindingContext, "CurrentUserSettings");

        /// <summary>The Home automation tab with the TV chosen among its device tiles.</summary>
        static View TvChosen(SettingsPopup settings)
        {
            var tab = Tab(settings, "HomeAutomation");
            Press(Tree(Named<Syncfusion.ListView.XForms.SfListView>(tab, "HomeDevicesList")).OfType<View>()
                .First(v => v.BindingContext is HomeDevice { DeviceType: HomeDevicesEnum.Tv } && v.GestureRecognizers.Any()));
            return tab;
        }

        /// <summary>
        /// A remote of the TV edited: chosen in the tab's list, its edit button pressed (the button tiles' popup it opens cancelled),
        /// the tab's remote editor shown.
        /// </summary>
        static async Task<SwapLayout> RemoteEdited(ChooseUserView page, View tab, string id)
        {
            var remotes = Named<DListView>(tab, "UserRemoteControlsListView");
            Press(Tree(remotes).OfType<View>().First(v => v.BindingContext is RemoteControl r && r.Id == id && v.GestureRecognizers.Any()));
            Press(Tree(remotes).OfType<ReactiveLayout>().First(b => b.StyleId == "RemoteControllerEditButton" && b.BindingContext is RemoteControl r && r.Id == id));
            Press(Named<ReactiveLayout>(await EditorTests.Popup<GetRemoteControllerPopup>(page), "CancelReactiveLayout"));
            var swap = Named<SwapLayout>(tab, "HomeAutomationSwap");
            await Until(() => swap.IsBranchContentVisible);
            return swap;
        }

        /// <summary>
        /// A key's code learned in the remote's popup: the key chosen, its Configure pressed, the user's remote pointed at the
        /// console's receiver and pressed (here the console's emitter sends the code) until the code comes, learning again (Retry)
        /// when it ended without one; then the code's panel closed.
        /// </summary>
        static async Task Learned(GetRemoteControllerPopup popup, string key, string code)
        {
            var keys = Named<Syncfusion.ListView.XForms.SfListView>(popup, "RemoteControllerButtons");
            var item = ((IEnumerable<GenericDeviceItem>)keys.ItemsSource).Single(b => b.Name == key);
            Press(Tree(keys).OfType<View>().First(v => v.BindingContext == item && v.GestureRecognizers.Any()));
            Press(Tree(keys).OfType<ReactiveLayout>().First(b => b.BindingContext == item && b.Text == "Configure"));
            var learning = Named<ContentView>(popup, "IrAcquisitionView");
            for (int i = 0; item.Code != code && i < 50; i++)
            {
                if (learning.ClassId == "Error")
                    Press(Tree(popup).OfType<ReactiveLayout>().First(b => b.Text == "Retry"));
                // A press of the remote a fifth of a second (the answer waited for a second at most).
                await Task.WhenAll(Task.WhenAny(Plugins.DevicePluginTests.Ask(new Windows.Foundation.Collections.ValueSet { ["action"] = "transmitUirt", ["code"] = code }), Task.Delay(1000)), Task.Delay(200));
            }
            Assert.Equal(code, item.Code);
            var panel = Named<DPopupView>(popup, "IrCodeAcquisitionPopup");
            Press(Tree(panel).OfType<ReactiveLayout>().Single(b => b.TapCommand == panel.CloseCommand));
            await Until(() => !panel.IsOpen);
        }

        /// <summary>The user's settings as stored.</summary>
        static UserSettings Stored(User user) =>
            JsonConvert.DeserializeObject<UserSettings>(App.Container.Resolve<MatrixDBContext>().Users.AsNoTracking().Single(u => u.ID == user.ID).UserSettings ?? "{}");

        /// <summary>The user's remotes of the TV as stored.</summary>
        static IEnumerable<RemoteControl> StoredRemotes(User user) =>
            Stored(user).UserHomeDevices?.SingleOrDefault(d => d.DeviceType == HomeDevicesEnum.Tv)?.DeviceRemotesList ?? Enumerable.Empty<RemoteControl>();

        [Fact]
        public async Task HomeAutomation_RemoteAddedWithTwoLearnedKeys_IsSaved_ItsKeysCellSendsItsCode_ItsRenameCancelledOrSaved()
        {
            const string VolumeCode = "0000 006D 0022 0003", MuteCode = "0000 006D 0022 0004";
            var (page, user) = await SignedIn();
            await Plugins.DevicePluginTests.ConsoleSettled();
            var settings = await OpenSettingsFromTheCard(page, user);
            // The user touches the cells in the player.
            Named<Picker>(Tab(settings, "Accessibility"), "GridInteractionTypePicker").SelectedItem = GridInteractionType.TouchAndMouse;
            var tab = TvChosen(settings);

            // Add (enabled now that a device is chosen) shows the new remote's keys.
            var add = Tree(tab).OfType<ReactiveLayout>().Single(b => b.TapCommand == Get(settings.BindingContext, "AddRemoteControllerCommand"));
            Assert.True(add.IsEnabled);
            Press(add);
            var popup = await EditorTests.Popup<GetRemoteControllerPopup>(page);
            var remote = (RemoteControl)popup.BindingContext;
            var name = remote.Name;
            await Learned(popup, "Power", Plugins.DevicePluginTests.PowerCode);
            await Learned(popup, "IncreaseVolume", VolumeCode);
            Press(Named<ReactiveLayout>(popup, "DoneReactiveLayout"));

            // Listed under the TV, and saved when the page closes.
            await Until(() => Tree(Named<DListView>(tab, "UserRemoteControlsListView")).Any(e => e is Label l && l.Text == name && l.BindingContext == remote));
            Press(Named<ReactiveLayout>(settings, "ClosePopupReactiveLayout"));
            await Until(() => Top == null);
            var stored = StoredRemotes(user).Single(r => r.Id == remote.Id);
            Assert.Equal(Plugins.DevicePluginTests.PowerCode, stored.RemoteButtons.Single(b => b.Name == "Power").Code);
            Assert.Equal(VolumeCode, stored.RemoteButtons.Single(b => b.Name == "IncreaseVolume").Code);

            // Renamed in the tab's remote editor and cancelled: the old name stays, shown and stored.
            settings = await OpenSettingsFromTheCard(page, user);
            tab = TvChosen(settings);
            var swap = await RemoteEdited(page, tab, remote.Id);
            Named<Entry>(swap, "RemoteControlNameEntry").Text = "Living room TV";
            Press(Tree(swap).OfType<ReactiveLayout>().Single(b => b.TapCommand == Get(settings.BindingContext, "SaveCommand") && (string)b.TapCommandParameter == "Abort"));
            await Until(() => swap.IsMainContentVisible);
            Assert.Equal(name, Settings(settings).CurrentHomeDevice.DeviceRemotesList.Single(r => r.Id == remote.Id).Name);
            Assert.Contains(Tree(Named<DListView>(tab, "UserRemoteControlsListView")), e => e is Label l && l.Text == name);
            Assert.DoesNotContain(Tree(Named<DListView>(tab, "UserRemoteControlsListView")), e => e is Label l && l.Text == "Living room TV");
            Assert.Equal(name, StoredRemotes(user).Single(r => r.Id == remote.Id).Name);

            // Renamed and saved.
            swap = await RemoteEdited(page, tab, remote.Id);
            Named<Entry>(swap, "RemoteControlNameEntry").Text = "Living room TV";
            Press(Tree(swap).OfType<ReactiveLayout>().Single(b => b.TapCommand == Get(settings.BindingContext, "SaveCommand") && b.TapCommandParameter == null));
            await Until(() => swap.IsMainContentVisible && StoredRemotes(user).Single(r => r.Id == remote.Id).Name == "Living room TV");

            // A second remote with one key learned is saved with its own code only; the first one's keys are as they were.
            Press(Tree(tab).OfType<ReactiveLayout>().Single(b => b.TapCommand == Get(settings.BindingContext, "AddRemoteControllerCommand")));
            popup = await EditorTests.Popup<GetRemoteControllerPopup>(page);
            var second = (RemoteControl)popup.BindingContext;
            await Learned(popup, "Mute", MuteCode);
            Press(Named<ReactiveLayout>(popup, "DoneReactiveLayout"));
            await Until(() => Settings(settings).CurrentHomeDevice.DeviceRemotesList.Contains(second));
            Press(Named<ReactiveLayout>(settings, "ClosePopupReactiveLayout"));
            await Until(() => Top == null);
            Func<string, IEnumerable<(string, string)>> codes = id => StoredRemotes(user).Single(r => r.Id == id).RemoteButtons.Where(b => b.Code != null).Select(b => (b.Name, b.Code));
            Assert.Equal(new[] { ("Mute", MuteCode) }, codes(second.Id));
            Assert.Equal(new[] { ("Power", Plugins.DevicePluginTests.PowerCode), ("IncreaseVolume", VolumeCode) }, codes(remote.Id));

            // A home-automation cell for the remote's Power key, chosen in its editor, sends the code learned for it.
            await using var job = await Plugins.PluginJob.Choosing("HomeAutomation", "TV", "Configure", user: user);
            var editor = Plugins.PluginJob.Top;
            var remotes = Plugins.PluginJob.Tree(editor).OfType<ExtendedControls.ExtCollectionView.XForms.Control.ExtendedCollectionView>().Single();
            remotes.SelectedItem = remotes.ItemsSource.Cast<RemoteControl>().Single(r => r.Id == remote.Id);
            var keys = Plugins.PluginJob.Tree(editor).OfType<DListView>().Single();
            keys.SelectedItem = keys.ItemsSource.Cast<GenericDeviceItem>().Single(b => b.Name == "Power");
            Plugins.PluginJob.Tap(Plugins.PluginJob.EditorButton(editor, "SendConfigurationCommand"));
            Assert.Equal(Plugins.DevicePluginTests.PowerCode, (await job.Configured<Matrix.Shared.Plugins.HomeAutomation.HomeAutomationConfiguration>()).SelectedRemoteButton.Code);
            // A receiver listens while the cell runs.
            var heard = Plugins.DevicePluginTests.Ask(new Windows.Foundation.Collections.ValueSet { ["action"] = "acquireUirt" });
            await job.OpenPlayer();
            for (int i = 0; !heard.IsCompleted && i < 10; i++)
            {
                await job.SelectCell();
                await Task.WhenAny(heard, Task.Delay(1000));
            }
            Assert.Equal(Plugins.DevicePluginTests.PowerCode, (await heard)["code"]);
        }

        [Fact]
        public async Task Infrared_KeyCodeLearnedFromTheRemoteEdit_IsSavedWithTheRemote()
        {
            var (page, user) = await SignedIn();
            var current = App.Container.Resolve<Matrix.Shared.Interfaces.Services.ICurrentStateService>().CurrentUserSettings;
            // The user's TV and its remote.
            var power = new GenericDeviceItem { DeviceType = HomeDevicesEnum.Tv, Name = "Power", IsAvailable = true };
            current.UserHomeDevices = new ObservableCollection<HomeDevice> { new HomeDevice { DeviceType = HomeDevicesEnum.Tv, Name = "TV", DeviceRemotesList = new ObservableCollection<RemoteControl>
                { new RemoteControl { Id = "living-room", Name = "Living room", DeviceType = HomeDevicesEnum.Tv, RemoteButtons = new ObservableCollection<GenericDeviceItem> { power } } } } };
            await Plugins.DevicePluginTests.ConsoleSettled();
            var settings = await OpenSettingsFromTheCard(page, user);

            var swap = await RemoteEdited(page, TvChosen(settings), "living-room");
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
            // The learned code is the key's; the popup is closed.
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
        public async Task Infrared_KeyWithNoCode_ChosenAfterAKeyWithOne_KeepsNoCode()
        {
            var (page, user) = await SignedIn();
            var current = App.Container.Resolve<Matrix.Shared.Interfaces.Services.ICurrentStateService>().CurrentUserSettings;
            var power = new GenericDeviceItem { DeviceType = HomeDevicesEnum.Tv, Name = "Power", IsAvailable = true, Code = Plugins.DevicePluginTests.PowerCode };
            var mute = new GenericDeviceItem { DeviceType = HomeDevicesEnum.Tv, Name = "Mute", IsAvailable = true };
            current.UserHomeDevices = new ObservableCollection<HomeDevice> { new HomeDevice { DeviceType = HomeDevicesEnum.Tv, Name = "TV", DeviceRemotesList = new ObservableCollection<RemoteControl>
                { new RemoteControl { Id = "living-room", Name = "Living room", DeviceType = HomeDevicesEnum.Tv, RemoteButtons = new ObservableCollection<GenericDeviceItem> { power, mute } } } } };
            var settings = await OpenSettingsFromTheCard(page, user);

            var keys = Tree(await RemoteEdited(page, TvChosen(settings), "living-room")).OfType<CustomCollectionView>().Single();
            foreach (var key in new[] { power, mute })
                Press(Tree(keys).OfType<View>().First(v => v.BindingContext == key && v.GestureRecognizers.Any()));
            // The text shown for a key with no code is not taken for its code.
            await Until(() => current.SelectedDeviceButton == mute && Idle);
            Assert.Null(mute.Code);
            Press(Named<ReactiveLayout>(settings, "ClosePopupReactiveLayout"));
            await Until(() => Top == null);
        }

        [Fact]
        public async Task EmailAccount_AddedAfterChoosingAProvider_IsSavedWhenTheServerTakesItsPassword_BackAndCancelSaveNothing()
        {
            var (page, user) = await SignedIn();
            var settings = await OpenSettingsFromTheCard(page, user);
            var current = (UserSettings)Get(settings.BindingContext, "CurrentUserSettings");
            // The account popup opened by Add, once a provider is chosen.
            async Task<EmailAccountConfigurationPopup> Account(string provider)
            {
                Press(Named<ReactiveLayout>(Tab(settings, "User"), "AddEmailAccountButton"));
                Press(Named<ReactiveLayout>(await EditorTests.Popup<EmailProvidersPopup>(page), provider));
                return await EditorTests.Popup<EmailAccountConfigurationPopup>(page);
            }
            var account = await Account("OtherReactiveLayout");
            foreach (var (entry, text) in new[] { ("ServerEntry", "127.0.0.1"), ("PortEntry", mail.Port), ("SMTPServerEntry", "127.0.0.1"), ("SMTPPortEntry", "25"),
                ("UserEmailEntry", Plugins.MailServer.Address), ("UserPasswordEntry", "wrong") })
                Named<Entry>(account, entry).Text = text;
            Press(Named<ReactiveLayout>(account, "ConnectAccountReactive"));
            await Until(() => Named<StackLayout>(account, "ConnectionFailedView").IsVisible && Top == settings && Idle);
            Assert.False(account.Result.IsCompleted);
            Assert.Null(current.EmailSettings);

            Named<Entry>(account, "UserPasswordEntry").Text = Plugins.MailServer.Password;
            Press(Named<ReactiveLayout>(account, "ConnectAccountReactive"));
            await Until(() => current.EmailSettings != null && Top == settings && Idle);
            Assert.Equal(("127.0.0.1", int.Parse(mail.Port), Plugins.MailServer.Address, true), (current.EmailSettings.Server, current.EmailSettings.Port, current.EmailSettings.UserEmail, current.EmailSettings.IMAP));

            // Back shows the providers again; an account of another provider cancelled leaves the one there.
            var google = await Account("GoogleReactiveLayout");
            Assert.Equal("imap.gmail.com", Named<Entry>(google, "ServerEntry").Text);
            Press(Named<ReactiveLayout>(google, "BackReactiveLayout"));
            Press(Named<ReactiveLayout>(await EditorTests.Popup<EmailProvidersPopup>(page), "GoogleReactiveLayout"));
            var cancelled = await EditorTests.Popup<EmailAccountConfigurationPopup>(page);
            Named<Entry>(cancelled, "UserEmailEntry").Text = "other@gmail.com";
            Press(Named<ReactiveLayout>(cancelled, "CancelReactiveLayout"));
            await Until(() => cancelled.Result.IsCompleted);
            Assert.Equal(Plugins.MailServer.Address, current.EmailSettings.UserEmail);

            // The close button saves the account in the user's settings.
            Press(Named<ReactiveLayout>(settings, "ClosePopupReactiveLayout"));
            await Until(() => Top == null);
            var stored = JsonConvert.DeserializeObject<UserSettings>(App.Container.Resolve<MatrixDBContext>().Users.AsNoTracking().Single(u => u.ID == user.ID).UserSettings).EmailSettings;
            Assert.Equal(("127.0.0.1", int.Parse(mail.Port), Plugins.MailServer.Address, Plugins.MailServer.Password), (stored.Server, stored.Port, stored.UserEmail, stored.UserPassword));
        }

        [Fact]
        public async Task GridInteractionTest_OpensFromTheAccessibilityTab_ItsSensorsPopupFromIt()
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

            // Its configure-sensors button opens the user's sensors; the one tapped is shown to be configured; Cancel closes it.
            Press(Tree(test).OfType<ReactiveLayout>().Single(b => b.TapCommandParameter is NavigationInfo { NavigationTarget: "Matrix.View.Popup.ConfigureSensorsPopup" }));
            await Until(() => Top is ConfigureSensorsPopup && Idle);
            var sensors = Top;
            Assert.Same(current.SensorUpButton, Named<ReactiveLayout>(sensors, "SensorUpButton").BindingContext);
            Press(Named<ReactiveLayout>(sensors, "SensorUpButton"));
            Assert.Same(current.SensorUpButton, Named<ReactiveLayout>(sensors, "SelectedSensor").BindingContext);
            // A key pressed on the keyboard is the sensor's, stored at once.
            async Task KeyStored(Windows.System.VirtualKey key)
            {
                foreach (var type in new[] { Windows.UI.Core.CoreAcceleratorKeyEventType.KeyDown, Windows.UI.Core.CoreAcceleratorKeyEventType.KeyUp })
                    Windows.UI.Core.CoreWindow.GetForCurrentThread().Dispatcher.RaiseAcceleratorKey(new Windows.UI.Core.AcceleratorKeyEventArgs(type, key, new Windows.UI.Core.CorePhysicalKeyStatus()));
                await Until(() => Stored(user).SensorUpButton.ButtonKeyValue == key.ToString());
            }
            await KeyStored(Windows.System.VirtualKey.A);
            // A second key, then Cancel: the stored key stays the sensor's.
            await KeyStored(Windows.System.VirtualKey.B);
            Press(Tree(sensors).OfType<ReactiveLayout>().Single(b => (string)b.TapCommandParameter == "Abort"));
            await Until(() => Top == test && Idle);
            Assert.Equal(("B", "B"), (current.SensorUpButton.ButtonKeyValue, Stored(user).SensorUpButton.ButtonKeyValue));
            // A third key, then Save.
            Press(Tree(test).OfType<ReactiveLayout>().Single(b => b.TapCommandParameter is NavigationInfo { NavigationTarget: "Matrix.View.Popup.ConfigureSensorsPopup" }));
            await Until(() => Top is ConfigureSensorsPopup && Top != sensors && Idle);
            sensors = Top;
            Press(Named<ReactiveLayout>(sensors, "SensorUpButton"));
            await KeyStored(Windows.System.VirtualKey.C);
            Press(Tree(sensors).OfType<ReactiveLayout>().Single(b => b.TapCommandParameter == null && b.Text == "Save"));
            await Until(() => Top == test && Idle);
            Assert.Equal("C", Stored(user).SensorUpButton.ButtonKeyValue);

            Press(Tree(test).OfType<ReactiveLayout>().First(b => b.TapCommandParameter is NavigationInfo { Command: Commands.PopupNavigationPop }));
            await Until(() => Top == settings);
            Press(Named<ReactiveLayout>(settings, "ClosePopupReactiveLayout"));
            await Until(() => Top == null);
        }
    }
}
