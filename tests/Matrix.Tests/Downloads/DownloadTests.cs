/*
 * Exercises the app's resource downloads, user downloads, first-installation fetch and version
 * update end to end, against a local file server that serves packs built in memory. Pack zips
 * entries; Dictionary and Symbols build SQLite files through Database; Sound builds WAV bytes;
 * UserFile exports a user through the app. ServeFiles lays these out in a temporary folder and
 * points the app at the server through MATRIX_FILE_SERVER. ChooseUser signs a user in before the
 * tests that read per-user folders, and Download works the resources popup through Tree, Tap and
 * Tick as a user would. Dispose clears the environment variables the tests set and closes leftover
 * popups, because the app and process environment are shared between tests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Models.PredictionDbTables;
using Matrix.Shared.Plugins.Alarm;
using Matrix.Shared.ViewModels;
using Matrix.Shared.ViewModels.Views;
using Matrix.View.Controls;
using Matrix.View.Popup;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using Cell = Matrix.Shared.Models.Cell;
using Grid = Matrix.Shared.Models.Grid;

namespace Matrix.Tests
{
    /// <summary>
    /// The app's downloads from the file server stand-in (serving packs made here), the symbol suggestions of the downloaded
    /// symbols database and the web image search against its stand-in, through the pages' own controls, behind the sign-in.
    /// </summary>
    [Collection("Process environment")]
    public class DownloadTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of this class for each test and disposes it afterwards, so
        /// this cleanup runs after every test here, whether it passed or failed.
        /// </summary>
        public void Dispose()
        {
            // The variables are process-wide: left set, a later test would fetch from a server
            // that its own using block has already disposed.
            Environment.SetEnvironmentVariable("MATRIX_FILE_SERVER", null);
            Environment.SetEnvironmentVariable("MATRIX_IMAGE_SEARCH", null);
            // Popups left open, such as the resources popup Download returns, would stay on the
            // shared app's stack, where ChooseUser's wait and Download's lookup would find them.
            if (PopupNavigation.Instance.PopupStack.Any())
                PopupNavigation.Instance.PopAllAsync(false).Wait();
        }

        /// <summary>A new user, or the one given, chosen in the test app (its profile folder made, prediction in English).</summary>
        static async Task<User> ChooseUser(User chosen = null)
        {
            // The app is created once for the test run; awaiting it makes sure its container and
            // data folder exist before they are used below.
            await HeadTests.SharedApp.Value;
            // A fresh ID ("U" plus 32 hex digits) on each call keeps the profile folders of
            // different tests apart; a given user is signed in again with its own ID.
            var user = chosen ?? new User { ID = "U" + Guid.NewGuid().ToString("N") };
            // The profile folder is made before the sign-in because per-user downloads, such as
            // the dictionary the first test reads back, are written into Profiles/<ID>.
            Directory.CreateDirectory(Path.Combine(AppViewModel.Folder, "Profiles", user.ID));
            var state = App.Container.Resolve<ICurrentStateService>();
            // The prediction language is then set on the settings of the user now current, so it
            // has to come after SetCurrentUser.
            await state.SetCurrentUser(user);
            state.CurrentUserSettings.UserPredictionLanguage = Shared.Enums.Language.English;
            // The app changes user under a loading popup.
            for (int i = 0; i < 100 && PopupNavigation.Instance.PopupStack.Any(); i++)
                await Task.Delay(100);
            // The wait above is bounded at 100 × 100 ms = 10 s; the user is returned even if a
            // popup is still shown.
            return user;
        }

        /// <summary>The file server stand-in on a folder of the files given (paths under their container), the app pointed at it.</summary>
        internal static FileServer.FileServer ServeFiles(params (string Path, byte[] Content)[] files)
        {
            // Each server gets its own temporary folder, so files served in one test are never
            // served in another.
            var folder = Directory.CreateTempSubdirectory().FullName;
            foreach (var (path, content) in files)
            {
                // Paths carry folders such as aac-files/Resources; those folders are created first
                // because WriteAllBytes creates none.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, path)));
                File.WriteAllBytes(Path.Combine(folder, path), content);
            }
            // The caller owns the server and disposes it through its using declaration; the
            // address stays in the variable until Dispose clears it.
            var server = new FileServer.FileServer(folder);
            // The app reads the server's address from this variable when it downloads.
            Environment.SetEnvironmentVariable("MATRIX_FILE_SERVER", server.Address);
            return server;
        }

        /// <summary>A pack: the files given, zipped.</summary>
        internal static byte[] Pack(params (string Entry, byte[] Content)[] files)
        {
            // The archive is opened with leaveOpen true, so the MemoryStream outlives it.
            // Disposing the archive writes the zip's central directory, which is why the bytes are
            // taken only after the using block.
            var zip = new MemoryStream();
            using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
                foreach (var (entry, content) in files)
                    using (var stream = archive.CreateEntry(entry).Open())
                        stream.Write(content);
            // Entries keep the relative names given, such as "Alarms/beep.mp3", and so unpack into
            // subfolders.
            return zip.ToArray();
        }

        /// <summary>WAV audio of silence, 8 kHz, 8-bit mono, of the length given.</summary>
        static byte[] Sound(double seconds)
        {
            // One byte per sample at 8000 samples a second: Sound(0.5) gives 4000 data bytes, and
            // the cast truncates any fraction.
            int length = (int)(8000 * seconds);
            var wav = new MemoryStream();
            using (var writer = new BinaryWriter(wav))
            {
                // The header fields are written little-endian by BinaryWriter, as the RIFF format
                // expects.
                writer.Write("RIFF"u8);
                // The RIFF size counts everything after this field: "WAVE" (4), the fmt chunk (24)
                // and the data chunk's header (8) make 36, plus the data; for 0.5 s that is 4036,
                // in a file of 4044 bytes.
                writer.Write(36 + length);
                writer.Write("WAVEfmt "u8);
                writer.Write(new byte[] { 16, 0, 0, 0, 1, 0, 1, 0 });
                // Sample rate, then bytes per second; the two are equal because each mono sample
                // is a single byte.
                writer.Write(8000);
                writer.Write(8000);
                writer.Write(new byte[] { 1, 0, 8, 0 });
                writer.Write("data"u8);
                writer.Write(length);
                // Every sample is 128, the midpoint of unsigned 8-bit PCM, so the sound is silence
                // of the exact length; the alarm test checks only that length.
                writer.Write(Enumerable.Repeat((byte)128, length).ToArray());
            }
            // Disposing the writer closed the MemoryStream, but ToArray still returns its
            // contents.
            return wav.ToArray();
        }

        /// <summary>An SQLite database file made by the action given.</summary>
        static byte[] Database(Action<string> make)
        {
            // Each database gets its own temporary folder and is read back whole, so its bytes can
            // be packed as a zip entry.
            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "made.db");
            // The action must have closed the file by the time it returns, since the bytes are
            // read right after.
            make(file);
            return File.ReadAllBytes(file);
        }

        /// <summary>A prediction dictionary of the words given.</summary>
        static byte[] Dictionary(params string[] words) => Database(file =>
        {
            // The using declaration disposes the context at the end of the lambda, before Database
            // reads the file.
            using var dictionary = new PredictionDbContext(file);
            dictionary.Database.EnsureCreated();
            // Every word gets a UseStats of 1.
            dictionary.HWords.AddRange(words.Select(word => new HTable { Word = word, UseStats = 1 }));
            dictionary.SaveChanges();
        });

        /// <summary>A symbols database: each word names its image, of the brand given, in US English.</summary>
        static byte[] Symbols(string brand, params string[] words) => Database(file =>
        {
            // Pooling is off, so disposing the connection really closes the file instead of
            // keeping it open in a pool while Database reads it.
            using var symbols = new SqliteConnection("Data Source=" + file + ";Pooling=False");
            symbols.Open();
            var command = symbols.CreateCommand();
            // Five tables are created; only names, images and word_image get rows, so tags and
            // image_tag stay empty.
            command.CommandText = "CREATE TABLE names (id INTEGER PRIMARY KEY, text TEXT, language TEXT);" +
                "CREATE TABLE images (id INTEGER PRIMARY KEY, image_path TEXT, brand TEXT);" +
                "CREATE TABLE word_image (name_id INTEGER, image_id INTEGER, AddedByUser INTEGER);" +
                "CREATE TABLE tags (id INTEGER PRIMARY KEY, type INTEGER, name_en_US TEXT);" +
                "CREATE TABLE image_tag (image_id INTEGER, tag_id INTEGER);";
            command.ExecuteNonQuery();
            // The same three inserts run once per word. Word i gets ID i + 1 in names and images,
            // and word_image links that name to that image, so each word names exactly one image;
            // for example "apricot" at index 1 gets ID 2 and "symbols/apricot.png".
            command.CommandText = "INSERT INTO names VALUES ($id, $word, 'en-US'); INSERT INTO images VALUES ($id, $image, $brand); INSERT INTO word_image VALUES ($id, $id, 0);";
            for (int i = 0; i < words.Length; i++)
            {
                // The parameters are cleared on each pass; otherwise AddWithValue would add a
                // second parameter of each name.
                command.Parameters.Clear();
                command.Parameters.AddWithValue("$id", i + 1);
                command.Parameters.AddWithValue("$word", words[i]);
                // The image path is relative. The editor test expects the picture at the data
                // folder's SS/symbols/apricot.png, where the brand pack's entry unpacks.
                command.Parameters.AddWithValue("$image", "symbols/" + words[i] + ".png");
                command.Parameters.AddWithValue("$brand", brand);
                // A word list that is empty leaves the three tables without rows.
                command.ExecuteNonQuery();
            }
        });

        /// <summary>A user's file as the app exports it (Documents/Matrix/Exports), of a new user of the name given, removed again.</summary>
        static async Task<byte[]> UserFile(string name)
        {
            // The user is made in the shared app's database, because the export goes through the
            // app's own service.
            await HeadTests.SharedApp.Value;
            var users = App.Container.Resolve<DataAccess.IGenericRepository<User>>();
            // The user has default settings serialized as JSON and the preview image the app gives
            // new users.
            var user = await users.InsertAsync(new User { ID = Guid.NewGuid().ToString(), Name = name, PreviewImage = "AutoUserPreview.png", UserSettings = JsonConvert.SerializeObject(new UserSettings()) });
            // The profile folder is made before the export, as ChooseUser does for a user being
            // signed in.
            Directory.CreateDirectory(Path.Combine(AppViewModel.Folder, "Profiles", user.ID));
            // The export service is looked up by its type name and resolved from the container.
            var export = typeof(App).Assembly.GetType("Matrix.Shared.Interfaces.Services.IEntityExportService");
            // Invoke returns the method's Task, which is awaited so the file is written before it
            // is read.
            await (Task)export.GetMethod("ExportUser").Invoke(App.Container.Resolve(export), new object[] { user });
            // The user is deleted from the app's database, so the exported file is the only place
            // it remains; the users page test then sees it come back only through an import.
            await users.DeleteAsync(user.ID);
            // The export lands in Documents/Matrix/Exports under the user's name with the .umtx
            // extension.
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Matrix", "Exports", name + ".umtx");
            // The file is deleted once read, so exports of later calls never meet it.
            try { return File.ReadAllBytes(file); }
            finally { File.Delete(file); }
        }

        /// <summary>The element and every element under it.</summary>
        static IEnumerable<Element> Tree(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        /// <summary>A tap on the view, as the platform raises it on its single-tap recognizer.</summary>
        static void Tap(Xamarin.Forms.View view) =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().First(tap => tap.NumberOfTapsRequired == 1).SendTapped(view);

        /// <summary>A tap on the box of a check box.</summary>
        static void Tick(DCheckBox checkBox) => Tap(checkBox.FindByName<Xamarin.Forms.View>("CheckBox"));

        /// <summary>
        /// Opens the resources popup with the settings' command, ticks the whole groups and the single resources named (opening
        /// their group), presses Download and waits until the installation is done or the download has errors.
        /// </summary>
        internal static async Task<ResourcesToDownloadPopup> Download(string[] groups, params string[] resources)
        {
            // The user settings view model is resolved by type name, and its command opens the
            // popup as the settings page does.
            var settings = App.Container.Resolve(typeof(App).Assembly.GetType("Matrix.ViewModels.UserSettingsViewModel"));
            ((ICommand)settings.GetType().GetProperty("OpenResourcesToDownloadPopupCommand").GetValue(settings)).Execute(null);
            ResourcesToDownloadPopup popup = null;
            // The popup is awaited for up to 10 s; LastOrDefault takes the topmost one if several
            // are open.
            for (int i = 0; i < 100 && (popup = PopupNavigation.Instance.PopupStack.OfType<ResourcesToDownloadPopup>().LastOrDefault()) == null; i++)
                await Task.Delay(100);
            // The groups appear only once the popup has loaded them, so the tree is searched again
            // on each pass of the loop below, for up to 10 s.
            var accordions = Tree(popup).OfType<AccordionLayout>().ToList();
            for (int i = 0; i < 100 && accordions.Count == 0; i++, accordions = Tree(popup).OfType<AccordionLayout>().ToList())
                await Task.Delay(100);
            foreach (var group in accordions)
            {
                // The named resources are matched by their check boxes' text, such as "English
                // (US)".
                var items = Tree(group.Content).OfType<DCheckBox>().Where(item => resources.Contains(item.Text)).ToList();
                // A group named in groups is ticked through its header check box as a whole;
                // otherwise a group holding a named resource is only tapped open so its items can
                // be ticked.
                if (groups.Contains(((AssetGroup)group.BindingContext).Name))
                    Tick((DCheckBox)group.HeaderContent);
                else if (items.Any())
                    Tap(group.HeaderContent);
                // The named items are ticked in either case, and a group with no match is left as
                // it was.
                items.ForEach(Tick);
            }

            var model = (ResourcesToDownloadViewModel)popup.BindingContext;
            // Single throws unless exactly one tappable layout carries the download command.
            var download = Tree(popup).OfType<ReactiveLayout>().Single(button => button.TapCommandsList.Any(c => c.Command == model.DownloadCheckedAssetsCommand));
            // A disabled button fails the test here, not after the minute-long wait below.
            Assert.True(download.IsEnabled);
            Tap(download);
            // The wait ends on completion or on errors, for up to 600 × 100 ms = 60 s; the caller
            // checks which one happened.
            for (int i = 0; i < 600 && !model.IsInstallationCompleted && !model.HasDownloadErrors; i++)
                await Task.Delay(100);
            return popup;
        }

        [Fact]
        public async Task ResourcesPopup_DictionaryAndAlarmGroup_AreInstalled_AndTheAlarmCellPlaysItsSound()
        {
            // A new user is chosen first, so the dictionary lands in that user's profile folder.
            var user = await ChooseUser();
            using var server = ServeFiles(
                ("aac-files/Resources/Dictionary_ENU.zip", Pack(("Dictionary_ENU.db", Dictionary("hello", "help")))),
                ("aac-files/Resources/Alarms.zip", Pack(("Alarms/beep.mp3", Sound(0.5)), ("Alarms/bell.mp3", Sound(1)))));

            // The whole Alarms group and the single English dictionary are ticked.
            await Download(new[] { "Alarms" }, "English (US)");
            // As the player starts: its service, then its cells.
            AppViewModel.App.PlayerService = App.Container.Resolve<IPlayerService>();

            // The dictionary read back is the served database, unpacked into the user's profile
            // folder.
            using (var words = new PredictionDbContext(Path.Combine(AppViewModel.Folder, "Profiles", user.ID, "Dictionary_ENU.db")))
                Assert.Equal(new[] { "hello", "help" }, words.HWords.AsEnumerable().Select(w => w.Word).OrderBy(w => w));
            // The alarm cell, run as the player runs a cell's plugins: its alarm plays the downloaded sound to its end.
            var player = (Windows.Media.Playback.MediaPlayer)typeof(UWP.Alarm_UWP).GetProperty("mediaPlayer", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(DependencyService.Get<IAlarm>());
            // The alarm plays through the media player of the platform's alarm, taken from its
            // private field by reflection.
            var ended = new TaskCompletionSource<TimeSpan>();
            // The natural duration of what finished playing tells which of the two downloaded
            // sounds played.
            player.MediaEnded += (sender, e) => ended.TrySetResult(sender.PlaybackSession.NaturalDuration);
            // The plugin is built as a cell stores it: named by the alarm plugin's full type name,
            // with a Bell configuration serialized as JSON.
            var alarm = new ExecutionPlugin
            {
                ID = Guid.NewGuid().ToString(),
                Plugin = new Shared.Models.Plugin { ID = Guid.NewGuid().ToString(), Name = typeof(AlarmPlugin).FullName },
                Configurations = new TableSource<Configuration>(new[] { new Configuration { Value = JsonConvert.SerializeObject(new AlarmConfiguration { SelectedAlarmType = AlarmConfiguration.AlarmType.Bell }) } })
            };
            await App.Container.Resolve<PlayerViewModel>().ExecuteCellPlugins(new Cell { ID = Guid.NewGuid().ToString(), ExecutionPlugins = new TableSource<ExecutionPlugin>(new[] { alarm }) });
            // One second is the length of bell.mp3, Sound(1), as opposed to beep.mp3's 0.5 s; the
            // wait is capped at 10 s.
            Assert.Equal(TimeSpan.FromSeconds(1), await ended.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            // The player service is reset so the service set above does not carry over into later
            // tests.
            AppViewModel.App.PlayerService.ResetPlayerService();
        }

        [Fact]
        public async Task ResourcesPopup_WithNoServerAnswering_ReportsDownloadErrors()
        {
            // A user is chosen so the download has a profile to write into.
            await ChooseUser();
            // The server is disposed at once, but MATRIX_FILE_SERVER keeps its address, so every
            // request meets a server that no longer listens.
            using (var server = ServeFiles()) { }

            // Only the Italian dictionary is ticked, with no whole group.
            var popup = await Download(new string[0], "Italiano (IT)");

            // The errors are checked both on the view model and on the download view the popup
            // shows.
            Assert.True(((ResourcesToDownloadViewModel)popup.BindingContext).HasDownloadErrors);
            Assert.True(Tree(popup).OfType<DownloadView>().First().HasErrors);
            // Nothing is left behind for the failed download.
            Assert.False(File.Exists(Path.Combine(AppViewModel.Folder, "Profiles", "Dictionary_ITA.zip")));
        }

        [Fact]
        public async Task Editor_TypedWord_ShowsTheSymbolsOfTheDownloadedDatabase_TheOneTappedBecomesTheCellsSavedImage()
        {
            // The grids page is opened first, then the user already current is signed in again
            // through ChooseUser.
            var grids = await EditorTests.OpenGridsPage();
            await ChooseUser(App.Container.Resolve<ICurrentStateService>().CurrentUser);
            // An 8 × 8 PNG serves as the picture of the one symbol that has one, apricot.
            var png = new MemoryStream();
            using (var bitmap = new SkiaSharp.SKBitmap(8, 8))
                SkiaSharp.SKImage.FromBitmap(bitmap).Encode(SkiaSharp.SKEncodedImageFormat.Png, 100).SaveTo(png);
            // The database has three words of one brand, and the brand pack holds only apricot's
            // image.
            using var server = ServeFiles(
                ("aac-files/Resources/symbolsDB_crypted.zip", Pack(("symbolsDB.db", Symbols("SymbolStix", "apple", "apricot", "banana")))),
                ("aac-files/Resources/SymbolStix_crypted.zip", Pack(("SS/symbols/apricot.png", png.ToArray()))));
            // Two single resources are ticked, with no whole group.
            await Download(new string[0], "Symbols Manager", "SymbolStix Symbols");

            // The word typed in the text of a cell of the grid editor: its symbols are shown under the text.
            var page = await EditorTests.Edit(grids, "Grid 1");
            // A cell is added at the grid's first place and tapped, so its text editor edits it.
            await EditorTests.AddCell(page, 0, 0);
            Tap(EditorTests.Place(page, 0, 0));
            // "ap" matches apple and apricot but not banana.
            page.FindByName<Editor>("CellTextEditor").Text = "ap";
            var suggestions = page.FindByName<StackLayout>("SymbolSuggestions");
            // The lambda reads the variable suggestions at each call, so the reassignment further
            // down is seen by later calls.
            Func<IEnumerable<string>> shown = () => Tree(suggestions).OfType<Label>().Select(label => label.Text).ToList();
            for (int i = 0; i < 100 && !shown().Any(); i++)
                await Task.Delay(100);
            Assert.Equal(new[] { "apple", "apricot" }, shown());

            // The tile is found by its one label, whose text is apricot.
            Tap(suggestions.Children.Single(tile => Tree(tile).OfType<Label>().Single().Text == "apricot"));
            // The cell's picture is the downloaded file under the data folder, not the database's
            // relative path.
            var picture = Path.Combine(AppViewModel.Folder, "SS", "symbols", "apricot.png");
            Assert.Equal(picture, EditorTests.Picture(page, 0, 0));

            // After saving and reopening, the picture loads a little later, so it is polled for up
            // to 10 s.
            page = await EditorTests.SaveAndReopen(page, "Grid 1");
            for (int i = 0; i < 100 && EditorTests.Picture(page, 0, 0) == null; i++)
                await Task.Delay(100);
            Assert.Equal(picture, EditorTests.Picture(page, 0, 0));

            // A word with no symbol shows none.
            Tap(EditorTests.Place(page, 0, 0));
            // A word with no match in the names table.
            page.FindByName<Editor>("CellTextEditor").Text = "zebra";
            suggestions = page.FindByName<StackLayout>("SymbolSuggestions");
            // This waits for the earlier suggestions to go away, for up to 10 s.
            for (int i = 0; i < 100 && shown().Any(); i++)
                await Task.Delay(100);
            Assert.Empty(shown());
        }

        [Fact]
        public async Task WebSearchView_SearchedWord_ShowsTheImagesItNames()
        {
            await ChooseUser();
            // Three files with placeholder bytes; the search server matches them by name.
            var images = Directory.CreateTempSubdirectory().FullName;
            foreach (var name in new[] { "cat.png", "black-cat.jpg", "dog.png" })
                File.WriteAllBytes(Path.Combine(images, name), new byte[] { 1, 2, 3 });
            using var search = new ImageSearch.ImageSearchServer(images);
            // The app reads the search address from this variable.
            Environment.SetEnvironmentVariable("MATRIX_IMAGE_SEARCH", search.SearchAddress);
            // The view is given the view model that the image page would bind to it.
            var view = new View.Sections.WebSearchView { BindingContext = App.Container.Resolve<ImageManagementViewModel>() };

            var searchBar = view.FindByName<SearchBar>("WebSearchBar");
            // The text is set first, then the search is raised as the search button raises it.
            searchBar.Text = "cat";
            ((ISearchBarController)searchBar).OnSearchButtonPressed();

            var model = (ImageManagementViewModel)view.BindingContext;
            for (int i = 0; i < 100 && model.WebImagesCount == 0; i++)
                await Task.Delay(100);
            // "cat" matches the two cat files and not dog.png; the names are taken from the image
            // URLs' paths.
            Assert.Equal(new[] { "black-cat.jpg", "cat.png" }, model.WebImages.Select(image => Path.GetFileName(new Uri(image.OriginalImageUrl).LocalPath)));
            // The list shows the same collection the view model fills, not a copy.
            Assert.Same(model.WebImages, view.FindByName<DListView>("WebImagesList").ItemsSource);
        }

        /// <summary>The search stand-in over its limit: each search is answered too many requests (429).</summary>
        sealed class BusyImageSearch : ImageSearch.ImageSearchServer
        {
            /// <summary>
            /// The base server gets an empty folder, which is never read because Answer is
            /// overridden.
            /// </summary>
            public BusyImageSearch() : base(Directory.CreateTempSubdirectory().FullName) { }

            /// <summary>
            /// Every request is answered with status 429 and no body.
            /// </summary>
            protected override void Answer(System.Net.HttpListenerRequest request, System.Net.HttpListenerResponse response) => response.StatusCode = 429;
        }

        [Fact]
        public async Task WebImageSearch_AnsweredTooManyRequests_ReportsThatStatus()
        {
            await ChooseUser();
            using var search = new BusyImageSearch();
            Environment.SetEnvironmentVariable("MATRIX_IMAGE_SEARCH", search.SearchAddress);

            // The search service the image page resolves, asked as the page asks it.
            var service = typeof(App).Assembly.GetType("Matrix.Shared.Interfaces.Services.Utility.IWebImageSearchService");
            // The service is found by type name and called with the arguments given here, as the
            // page calls it.
            var result = await (Task<Shared.Utility.HttpRequestResult>)service.GetMethod("SearchImagesAsync")
                .Invoke(App.Container.Resolve(service), new object[] { "cat", 35, 1, Shared.Enums.MediaResolution.Medium });
            // The 429 reaches the caller as a status in the result, not as an exception.
            Assert.Equal(Shared.Utility.HttpResponseStatusCode.TooManyRequests, result.StatusCode);
        }

        [Fact]
        public async Task UsersPage_Download_AddsTheUserChosenFromTheServersFiles()
        {
            // This test marks the app as started before, so the user chooser offers the user
            // download instead of fetching the initial data.
            await HeadTests.SharedApp.Value;
            // The app has been started before: no first-installation downloads.
            typeof(AppViewModel).GetProperty(nameof(AppViewModel.FirstInstallation)).SetValue(AppViewModel.App, false);
            var id = Guid.NewGuid().ToString("N");
            // The folder is named after the app culture's three-letter Windows language name in
            // upper case; for example, en-US gives ENU.
            var folder = "content-files/Resources/Users-umtx/" + new System.Globalization.CultureInfo(App.Culture).ThreeLetterWindowsLanguageName.ToUpper();
            // Two users are exported with the same unique suffix and both served, so only the one
            // tapped should come back.
            using var server = ServeFiles(($"{folder}/Anna{id}.umtx", await UserFile("Anna" + id)), ($"{folder}/Bruno{id}.umtx", await UserFile("Bruno" + id)));
            // The chooser is navigated to and then polled for up to 10 s until the shown page is
            // it.
            await App.Container.Resolve<INavigationService>().NavigateTo(() => new View.Editor.ChooseUserView());
            View.Editor.ChooseUserView page = null;
            for (int i = 0; i < 100 && (page = MatrixHost.Program.ShownPage(Application.Current) as View.Editor.ChooseUserView) == null; i++)
                await Task.Delay(100);
            var model = page.BindingContext;
            // Properties of the view model are read by name through reflection.
            object Value(string property) => model.GetType().GetProperty(property).GetValue(model);

            // The download button is found by the identity of its tap command.
            Tap(Tree(page).OfType<ReactiveLayout>().First(button => button.TapCommand == Value("DownloadUserCommand")));
            var files = await EditorTests.Popup<SelectUserFilePopup>(page, 60);
            // Only the second user's file is tapped.
            Tap(SettingsTests.Tree(files).OfType<ReactiveLayout>().Single(button => button.Text == $"Bruno{id}.umtx"));
            // The imported user is named after its file.
            for (int i = 0; i < 600 && (Value("SelectedUser") as User)?.Name != "New Bruno" + id; i++)
                await Task.Delay(100);

            // The first user's file was offered but not imported.
            var listed = ((IEnumerable<User>)Value("Users")).Select(user => user.Name).ToList();
            Assert.Contains("New Bruno" + id, listed);
            Assert.DoesNotContain("New Anna" + id, listed);
        }

        /// <summary>
        /// The three-letter language names used in the dictionary files' names; the update test
        /// expects one dictionary of each.
        /// </summary>
        static readonly string[] Languages = { "ITA", "ENU", "RUS", "DEU", "ESN", "FRA" };

        /// <summary>A dictionary pack of each language the app offers, under the container and folder given.</summary>
        static IEnumerable<(string, byte[])> Dictionaries(string folder) =>
            Languages.Select(language =>
                ($"{folder}/Dictionary_{language}.zip", Pack(($"Dictionary_{language}.db", Dictionary("word" + language)))));

        [Fact]
        public async Task FirstInstallation_FetchesTheInitialData()
        {
            await HeadTests.SharedApp.Value;
            // The six dictionary packs, the symbols database, an alarm and a brand image are
            // served under aac-files/Resources.
            using var server = ServeFiles(Dictionaries("aac-files/Resources").Concat(new[]
            {
                ("aac-files/Resources/symbolsDB_crypted.zip", Pack(("symbolsDB.db", Symbols("SymbolStix", "apple")))),
                ("aac-files/Resources/Alarms.zip", Pack(("Alarms/ring.mp3", Sound(0.2)))),
                ("aac-files/Resources/SymbolStix_crypted.zip", Pack(("SS/apple.png", new byte[] { 1 })))
            }).ToArray());
            // The app marks its start on an empty data folder (the tests may have run the user chooser since).
            Assert.True(HeadTests.StartedAsFirstInstallation);
            // The flag is set again because an earlier test, such as the users page test, may have
            // cleared it.
            typeof(AppViewModel).GetProperty(nameof(AppViewModel.FirstInstallation)).SetValue(AppViewModel.App, true);

            // Past the sign-in, the app goes to the user chooser: it fetches the initial data, then offers the users to
            // download (none here: the alert saying so is dismissed).
            await App.Container.Resolve<INavigationService>().NavigateTo(() => new View.Editor.ChooseUserView());
            // The app clears the flag once the initial data is fetched; the wait is capped at 30
            // s.
            for (int i = 0; i < 300 && AppViewModel.App.FirstInstallation; i++)
                await Task.Delay(100);

            Assert.False(AppViewModel.App.FirstInstallation);
            // Two of the six dictionaries are checked, together with one file of each other pack.
            Assert.All(new[] { "Profiles/symbolsDB.db", "Profiles/Dictionary_ENU.db", "Profiles/Dictionary_FRA.db", "Alarms/ring.mp3", "SS/apple.png" },
                file => Assert.True(File.Exists(Path.Combine(AppViewModel.Folder, file)), file));
        }

        [Fact]
        public async Task Update_FromAnOldVersion_DownloadsTheFilesItAsksFor_KeepsTheUsersDataAndGoesOnToSignIn()
        {
            await HeadTests.SharedApp.Value;
            // The folder holds an old version's data: its version file and its database.
            var folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(folder, "version.dat"), "1.1.19.0");
            // The data of an old version's user, kept in the folder's database: a user with a set of grids.
            var appDatabase = AppViewModel.ConfigurationDBPath;
            AppViewModel.ConfigurationDBPath = Path.Combine(folder, "Matrix.db");
            using (var db = new Shared.Models.DBModels.MatrixDBContext())
            {
                // Migrate creates the folder's database with the app's schema before the rows are
                // inserted.
                db.Database.Migrate();
                await new DataAccess.GenericRepositoryService<User>(db).InsertAsync(new User { ID = "U1", Name = "Anna", UserSettings = JsonConvert.SerializeObject(new UserSettings()) });
                await new DataAccess.GenericRepositoryService<StructureSet>(db).InsertAsync(new StructureSet { ID = "S1", Name = "Home", Path = "Home", User_ID = "U1" });
                await new DataAccess.GenericRepositoryService<Structure>(db).InsertAsync(new Structure { ID = "T1", Name = "Home", ParentStructureSetId = "S1" });
                // One user owns a set whose structure holds two grids, and those grids are checked
                // after the update.
                await new DataAccess.GenericRepositoryService<Grid>(db).InsertRangeAsync(new List<Grid> { new Grid { ID = "G1", Name = "Main", Structure_ID = "T1" }, new Grid { ID = "G2", Name = "Food", Structure_ID = "T1" } });
            }
            // The path is restored so the shared app keeps using its own database.
            AppViewModel.ConfigurationDBPath = appDatabase;
            // A fresh user is exported and served as Dialog_ENU.umtx, so after the import it is
            // named "New Dialog_ENU".
            var newUser = "Dialog" + Guid.NewGuid().ToString("N");
            // This time the dictionaries and the symbols database are served under
            // resource-files/Resources, while the user file stays under aac-files.
            using var server = ServeFiles(Dictionaries("resource-files/Resources").Concat(new[]
            {
                ("resource-files/Resources/symbolsDB_crypted.zip", Pack(("symbolsDB.db", Symbols("SymbolStix", "apple")))),
                ("aac-files/Resources/Users-umtx/Dialog_ENU.umtx", await UserFile(newUser))
            }).ToArray());

            // The app as the example host starts it on the folder, in US English: its update starts.
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "MatrixHost.dll")}\" \"{folder}\"") { RedirectStandardOutput = true };
            // US English matches the ENU user file that is served.
            start.Environment["LANG"] = "en_US.UTF-8";
            // A free port of its own, so this second app does not collide with the test process's
            // own app.
            start.Environment["MATRIX_APPSERVICE_PORT"] = HeadTests.FreePort();
            using var host = Process.Start(start);
            try
            {
                // The first line the host writes must name the updating view, within a minute.
                Assert.Equal("UpdatingView", await host.StandardOutput.ReadLineAsync().WaitAsync(TimeSpan.FromMinutes(1)));
                // The update is finished when version.dat holds the version of the UWP assembly;
                // the wait is up to 3000 × 100 ms = 5 min.
                var version = typeof(UWP.Speak_UWP).Assembly.GetName().Version.ToString();
                // The update's steps take a minute and more on a loaded machine.
                for (int i = 0; i < 3000 && File.ReadAllText(Path.Combine(folder, "version.dat")) != version; i++)
                    await Task.Delay(100);
                Assert.Equal(version, File.ReadAllText(Path.Combine(folder, "version.dat")));
            }
            finally
            {
                // The host is killed whether or not the version was reached.
                host.Kill();
            }
            // Every language in Languages must have its dictionary in the folder's profiles.
            Assert.All(Languages, language => Assert.True(File.Exists(Path.Combine(folder, "Profiles", $"Dictionary_{language}.db"))));
            Assert.True(File.Exists(Path.Combine(folder, "Profiles", "symbolsDB.db")));

            // Started again, the app is past the update: the sign-in, and the user's data is still there, beside the
            // downloaded user, named after its file.
            Assert.Equal("AuthenticationPage", HeadTests.HostShows(folder));
            // The folder's database is opened through the app's path setting, which is restored
            // afterwards.
            AppViewModel.ConfigurationDBPath = Path.Combine(folder, "Matrix.db");
            using (var db = new Shared.Models.DBModels.MatrixDBContext())
            {
                // The old user is kept beside the downloaded one.
                Assert.Equal(new[] { "Anna", "New Dialog_ENU" }, db.Users.ToList().Select(u => u.Name).OrderBy(n => n));
                // The grids of the old structure are kept.
                Assert.Equal(new[] { "Food", "Main" }, db.Grids.ToList().Where(g => g.Structure_ID == "T1").Select(g => g.Name).OrderBy(n => n));
            }
            // The shared app's own database path is restored for later tests.
            AppViewModel.ConfigurationDBPath = appDatabase;
        }
    }
}
