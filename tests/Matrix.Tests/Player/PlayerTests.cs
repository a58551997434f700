/*
 * Exercises the player end to end. Each test builds a user whose set holds one grid, a single row
 * of cells, and saves it through the container's repositories. The cells' actions come from
 * running the real plugin configuration view models. The test then signs the user in, navigates to
 * the player, and taps cells by raising a touch's pointer events on the main thread. Effects land
 * asynchronously, so results are awaited by polling with Until: speech, the text bar, the document
 * editor, prediction cells, accelerator keys and the email helper. All tests share one started app
 * and container, so every ID is made unique from a fresh GUID, and OpenPlayer must finish before
 * Tap or Control is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.Models.PredictionDbTables;
using Matrix.Shared.Plugins;
using Matrix.Shared.Plugins.Email;
using Matrix.Shared.Plugins.Jump;
using Matrix.Shared.Plugins.Shortcut;
using Matrix.Shared.Plugins.Speak;
using Matrix.Shared.Plugins.Text;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.UWP.Renderers;
using Matrix.View.Controls;
using Matrix.View.Controls.IControls.DDocs;
using Matrix.View.Controls.IControls.DSymbolArea;
using Matrix.View.Controls.IControls.PredictionCell;
using Matrix.View.Player;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;
using Cell = Matrix.Shared.Models.Cell;
using Grid = Matrix.Shared.Models.Grid;

namespace Matrix.Tests
{
    /// <summary>
    /// The player as the licensed sign-in opens it on a user's starting grid, whose cells carry the actions the plugin
    /// configuration view models make; a cell is tapped as the platform reports a touch on it.
    /// </summary>
    [Collection("Process environment")]
    public class PlayerTests
    {
        /// <summary>
        /// Full type name stored as a Content's ContentType; CellSpec uses it unless another
        /// control is named.
        /// </summary>
        const string TextImage = "Matrix.View.Controls.IControls.TextImage.TextImage";

        /// <summary>
        /// Resolves from App.Container, so it is only reached after HeadTests.SharedApp has been
        /// awaited, as OpenPlayer and UserWithWords do before any action runs.
        /// </summary>
        static T Get<T>() => App.Container.Resolve<T>();

        /// <summary>A cell of the grid: its content and the actions on it, each made by a configuration view model.</summary>
        sealed class CellSpec
        {
            /// <summary>
            /// Tap finds a cell by this name through its container, so names must be unique within
            /// one grid.
            /// </summary>
            public string Name, ContentType = TextImage;
            /// <summary>
            /// AddSet serializes this with JsonConvert into the saved Content's Value.
            /// </summary>
            public object Content;
            /// <summary>
            /// Each action is called once, after its cell is saved, and must return a plugin
            /// holding exactly one configuration, because AddSet takes it with Single().
            /// </summary>
            public List<Func<Cell, Task<ExecutionPlugin>>> Actions = new List<Func<Cell, Task<ExecutionPlugin>>>();
        }

        /// <summary>
        /// A text-image cell showing the text given, with its actions in the order passed.
        /// </summary>
        static CellSpec Text(string name, string text, params Func<Cell, Task<ExecutionPlugin>>[] actions) =>
            new CellSpec { Name = name, Content = new TextImageConf { ContentText = text }, Actions = actions.ToList() };

        /// <summary>
        /// An action of a plugin as the plugin page adds it to a cell: a new execution plugin whose configuration the
        /// plugin's configuration view model sets, then saves with its editor's command, if any.
        /// </summary>
        static Func<Cell, Task<ExecutionPlugin>> PluginAction<TViewModel>(string plugin, PluginWorkItem item, Action<TViewModel> save = null)
            where TViewModel : ConfigurationViewModel => async cell =>
        {
            // The plugin name is prefixed with "PL_", e.g.
            // "PL_Matrix.Shared.Plugins.Speak.SpeakPlugin", and the plugin is bound to the cell's
            // ID.
            var exPlugin = Get<IExecutionPluginService>().GenerateDefault("PL_" + plugin, cell.ID);
            // The view model type needs a public constructor taking the navigation and
            // configuration services; otherwise Activator throws and the test fails while its set
            // is being saved.
            var editor = (TViewModel)Activator.CreateInstance(typeof(TViewModel), Get<INavigationService>(), Get<IConfigurationService>());
            // Init runs before SetConfiguration so the editor is set up when it builds the
            // configuration.
            editor.Init();
            // Dispatched through dynamic to the concrete view model's SetConfiguration; the
            // awaited result is cast to Configuration.
            Configuration conf = await ((dynamic)editor).SetConfiguration(exPlugin, item, cell);
            // Runs after SetConfiguration, so editor commands such as the custom phrase or
            // AddShortcut act on the configuration just built.
            save?.Invoke(editor);
            // The only configuration the plugin holds, as AddSet requires.
            exPlugin.Configurations.Add(conf);
            return exPlugin;
        };

        /// <summary>
        /// A cell whose control shows one prediction; on one grid, the cells take the predictions
        /// in order.
        /// </summary>
        static CellSpec Prediction(string name) =>
            new CellSpec { Name = name, ContentType = "Matrix.View.Controls.IControls.PredictionCell.PredictionCell", Content = new PredictionCellConf() };

        /// <summary>
        /// The action name is both the work item's Name and its ActionValue, e.g. "ReadCellText".
        /// </summary>
        static Func<Cell, Task<ExecutionPlugin>> Speak(string action, Action<SpeakViewModel> save = null) =>
            PluginAction("Matrix.Shared.Plugins.Speak.SpeakPlugin", new PluginWorkItem { Name = action, ActionValue = action }, save);

        /// <summary>
        /// A text-plugin action whose behaviour the work item's ActionType selects, e.g. "PushText"
        /// or "PushShiftRelatedText".
        /// </summary>
        static Func<Cell, Task<ExecutionPlugin>> Writing(PluginWorkItem item) =>
            PluginAction<TextPluginConfigurationViewModel>("Matrix.Shared.Plugins.Text.TextPlugin", item);

        /// <summary>
        /// Saves a user whose starting set has one structure and one grid (a row of the cells given), signs the user in
        /// and opens the player on the grid, as AuthenticationViewModel.InitializeAsync does once the licence holds.
        /// </summary>
        static Task<PlayerPlayStructure> OpenPlayer(params CellSpec[] cells) => OpenPlayer(NewUser(), cells);

        static User NewUser()
        {
            // Format "N" gives 32 hex digits without hyphens. Each ID built from it gets a
            // one-letter prefix, which AddSet strips to recover the GUID.
            var id = Guid.NewGuid().ToString("N");
            // StartingSetID matches the ID AddSet gives the set ("S" plus the same GUID), so that
            // set is the user's starting set.
            return new User { ID = "U" + id, Name = "Player" + id, IsFavoriteUser = true, StartingSetID = "S" + id };
        }

        /// <summary>A new user whose dictionary holds "help", "hello" and "diode".</summary>
        static async Task<User> UserWithWords()
        {
            // The shared app is started before AppViewModel.Folder is read.
            await HeadTests.SharedApp.Value;
            var user = NewUser();
            // The dictionary sits under the user's own profile folder, keyed by the user's ID.
            var db = System.IO.Path.Combine(AppViewModel.Folder, "Profiles", user.ID, "Dictionary_ENU.db");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(db));
            using (var words = new PredictionDbContext(db))
            {
                words.Database.EnsureCreated();
                // With UseStats 9 against 3, the prediction tests expect "help" shown before
                // "hello" after "hel".
                words.HWords.AddRange(new HTable { Word = "help", UseStats = 9 }, new HTable { Word = "hello", UseStats = 3 });
                words.DWords.Add(new DTable { Word = "diode", UseStats = 1 });
                words.SaveChanges();
            }
            return user;
        }

        static async Task<PlayerPlayStructure> OpenPlayer(User user, params CellSpec[] cells)
        {
            // Application.Current is set so Xamarin.Forms code reached from here sees the shared
            // app.
            var app = await HeadTests.SharedApp.Value;
            Application.Current = app;
            // The head's speech lists its voices as it starts.
            await Until(() => DependencyService.Get<ITextToSpeech>().PiperVoices != null);
            // The user is saved, and its folders made, before SetCurrentUser.
            await Get<IGenericRepository<User>>().InsertAsync(user);
            await Plugins.PluginJob.MakeFolders(user);
            var state = Get<ICurrentStateService>();
            await state.SetCurrentUser(user);
            var (set, structure, grid) = await AddSet(user, cells);
            // The set and structure must be saved before they are made current, so AddSet runs
            // first.
            await state.SetCurrentStructureSetAndStructure(set, structure);
            // The player is created by a factory for the grid's ID, then navigated to.
            await Get<INavigationService>().NavigateTo(() => PlayerPlayStructure.CreateInstance(grid.ID), grid.ID);
            // Fails at once if navigation showed some other page.
            var page = Assert.IsType<PlayerPlayStructure>(MatrixHost.Program.ShownPage(app));
            // Waits until every cell has a shape and each shape has made its control; Tap and
            // Control read these shapes.
            await Until(() => Shapes(page).Count() == cells.Length && Shapes(page).All(s => s.ContentManager?.CurrentControl != null));
            return page;
        }

        /// <summary>Saves a set of the user's with one structure and one grid, a row of the cells given.</summary>
        static async Task<(StructureSet, Structure, Grid)> AddSet(User user, params CellSpec[] cells)
        {
            // Drops the "U" prefix: for user "Uabc", set, structure and grid become "Sabc", "Tabc"
            // and "Gabc".
            var id = user.ID.Substring(1);
            var set = new StructureSet { ID = "S" + id, Name = "Set", User_ID = user.ID, DBName = "Set_" + id, PreviewImage = "AutoStructurePreview.png" };
            var structure = new Structure { ID = "T" + id, Name = "Home", ParentStructureSetId = set.ID, ParentUserId = user.ID };
            // One row and one column per cell, marked as the structure's starting grid.
            var grid = new Grid { ID = "G" + id, Name = "Main", Structure_ID = structure.ID, Rows = 1, Columns = cells.Length, IsStartingGrid = true, PreviewImage = "AutoGridPreview.jpg" };
            await Get<IGenericRepository<StructureSet>>().InsertAsync(set);
            await Get<IGenericRepository<Structure>>().InsertAsync(structure);
            await Get<IGenericRepository<Grid>>().InsertAsync(grid);
            // Cell i sits in column i. For i = 2 and GUID abc, the IDs are cell "X2abc", container
            // "C2abc" and content "Y2abc".
            for (int i = 0; i < cells.Length; i++)
            {
                var cell = new Cell { ID = "X" + i + id, Name = cells[i].Name, CellContainer_ID = "C" + i + id };
                await Get<IGenericRepository<CellContainer>>().InsertAsync(new CellContainer { ID = cell.CellContainer_ID, Name = cells[i].Name, Grid_ID = grid.ID, Column = i, RowSpan = 1, ColumnSpan = 1, DisplayedCellID = cell.ID });
                await Get<IGenericRepository<Cell>>().InsertAsync(cell);
                await Get<IGenericRepository<Content>>().InsertAsync(new Content { ID = "Y" + i + id, Name = cells[i].Name, Cell_ID = cell.ID, ContentType = cells[i].ContentType, Value = JsonConvert.SerializeObject(cells[i].Content) });
                // Actions run after the cell is inserted, since one of them adds a second card to
                // the cell's container.
                foreach (var action in cells[i].Actions)
                {
                    var exPlugin = await action(cell);
                    var conf = exPlugin.Configurations.Single();
                    // The plugin is saved before its configuration.
                    await Get<IGenericRepository<ExecutionPlugin>>().InsertAsync(exPlugin);
                    await Get<IGenericRepository<Configuration>>().InsertAsync(conf);
                }
            }
            return (set, structure, grid);
        }

        /// <summary>The control a cell shows.</summary>
        static T Control<T>(PlayerPlayStructure page) => Shapes(page).Select(s => s.ContentManager.CurrentControl).OfType<T>().Single();

        /// <summary>
        /// Shapes come in the order they are children of the player's grid, which the prediction
        /// tests rely on.
        /// </summary>
        static IEnumerable<ShapeContainer> Shapes(PlayerPlayStructure page) =>
            page.FindByName<Xamarin.Forms.Grid>("PlayerGrid").Children.OfType<ShapeContainer>();

        /// <summary>A touch on the cell, as the platform reports it to the cell's shape: the pointer enters, presses, releases.</summary>
        static async Task Tap(PlayerPlayStructure page, string name)
        {
            var shape = Shapes(page).Single(s => ((CellContainer)s.BindingContext).Name == name);
            // The player's view model, whose IsBusy tells when a tap's work has finished.
            var player = (PlayerViewModel)page.BindingContext;
            // The touch starts only once the player is idle.
            await Until(() => !player.IsBusy);
            await Input(() =>
            {
                shape.OnPointerEntered();
                shape.OnPointerPressed();
                shape.OnPointerReleased();
                shape.OnPointerExited();
            });
            // Proof that the tap reached the player: the current cell belongs to this container.
            // Tapping the same cell twice passes here at once, which is why a test waits on the
            // text instead.
            await Until(() => Get<ICurrentStateService>().CurrentCell?.CellContainer_ID == ((CellContainer)shape.BindingContext).ID);
            // Waits again so the cell's actions have run before the caller checks their effects.
            await Until(() => !player.IsBusy);
        }

        /// <summary>
        /// A person's input, which the platform raises on the main thread: what an event handler throws goes to the head's
        /// UnhandledException, which marks it handled.
        /// </summary>
        static Task Input(Action action)
        {
            // Completed in finally, so the await returns even if the action throws; the exception
            // does not reach this task.
            var done = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() => { try { action(); } finally { done.SetResult(true); } });
            return done.Task;
        }

        /// <summary>
        /// Polls every 100 ms, up to seconds × 10 times (400 polls for the default 40 s). It then
        /// asserts once more, failing the test if the condition still does not hold.
        /// </summary>
        static async Task Until(Func<bool> condition, int seconds = 40)
        {
            for (int i = 0; !condition() && i < seconds * 10; i++) await Task.Delay(100);
            Assert.True(condition());
        }

        /// <summary>The head's text-to-speech: what it speaks last, and a wait for the end of its audio.</summary>
        sealed class Speech
        {
            /// <summary>
            /// The text-to-speech service the head registers with DependencyService.
            /// </summary>
            readonly ITextToSpeech tts = DependencyService.Get<ITextToSpeech>();
            /// <summary>
            /// Replaced on each Spoken call, so each call waits for the next phrase end only.
            /// </summary>
            TaskCompletionSource<bool> ended = new TaskCompletionSource<bool>();

            /// <summary>
            /// The handler reads the field when it fires, so it completes whichever source is
            /// current. TrySetResult lets repeated end events pass without throwing.
            /// </summary>
            public Speech() { tts.CurrentPhraseEndReached += () => ended.TrySetResult(true); }

            /// <summary>
            /// Reads a non-public instance property by reflection; if the property is absent,
            /// GetProperty returns null and this throws.
            /// </summary>
            public string Text => (string)tts.GetType().GetProperty("_CurrentSpeechText", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tts);

            /// <summary>The text of the phrase spoken to its end since the last call.</summary>
            public async Task<string> Spoken(int seconds = 20)
            {
                // The end event against a timeout: 20 s by default, 3 s where silence is expected.
                var done = await Task.WhenAny(ended.Task, Task.Delay(seconds * 1000)) == ended.Task;
                // An end reached between calls completes the new source, so the next call returns
                // at once.
                ended = new TaskCompletionSource<bool>();
                // The text is read when Spoken returns, after the phrase has ended; null means no
                // phrase ended in time.
                return done ? Text : null;
            }
        }

        [Fact]
        public async Task SpeakCells_SpeakTheirTextAndTheirPhrase_AndAnEmptyCellNothing()
        {
            var page = await OpenPlayer(
                Text("Hello", "hello there", Speak("ReadCellText")),
                Text("Phrase", "phrase", Speak("ReadCustomText", editor => editor.SetReadSpecificTextConfCommand.Execute("good morning to you"))),
                Text("Empty", "", Speak("ReadCellText")));
            // Created after the player opens and before any tap, so only the taps' phrases are
            // waited for.
            var speech = new Speech();

            await Tap(page, "Hello");
            Assert.Equal("hello there", await speech.Spoken());
            await Tap(page, "Phrase");
            Assert.Equal("good morning to you", await speech.Spoken());
            await Tap(page, "Empty");
            // Only 3 s of waiting: an empty cell should end no phrase at all.
            Assert.Null(await speech.Spoken(3));
        }

        [Fact]
        public async Task WritingCells_FillTheTextBar_AndAReadCellSpeaksIt()
        {
            var page = await OpenPlayer(
                new CellSpec { Name = "Bar", ContentType = "Matrix.View.Controls.IControls.DSymbolArea.DSymbolArea", Content = new DSymbolAreaConfiguration() },
                Text("Hello", "hello", Writing(new PluginWorkItem { Name = "Writing_WriteCellText", ActionType = "PushText" })),
                Text("B", "B", Writing(new PluginWorkItem { Header = "Letters", Name = "B", ActionType = "PushShiftRelatedText" })),
                Text("Read", "read", Speak("Read")));
            // The entry inside the grid's single symbol-area control, which the writing cells
            // fill.
            var bar = Control<DSymbolArea>(page).FindByName<Entry>("TextInputEntry");
            var speech = new Speech();

            await Tap(page, "Hello");
            await Tap(page, "B");
            await Tap(page, "B");
            // The second touch of the same cell: its letter shows once the cell has run again.
            await Until(() => bar.Text == "hello bb");
            await Tap(page, "Read");
            // The read cell speaks exactly the bar's text.
            Assert.Equal("hello bb", await speech.Spoken());
        }

        [Fact]
        public async Task PredictionCells_FillWithCompletionsOfWhatTheCellsTyped()
        {
            // The dictionary must exist on disk before the engine's Init loads it.
            var user = await UserWithWords();
            // Each letter cell pushes its letter through the shift-related action.
            Func<string, CellSpec> letter = name => Text(name, name, Writing(new PluginWorkItem { Header = "Letters", Name = name, ActionType = "PushShiftRelatedText" }));
            var page = await OpenPlayer(user,
                new CellSpec { Name = "Bar", ContentType = "Matrix.View.Controls.IControls.DSymbolArea.DSymbolArea", Content = new DSymbolAreaConfiguration() },
                letter("H"), letter("E"), letter("L"),
                Prediction("P1"), Prediction("P2"), Prediction("P3"));
            // This process has signed in other users before: the engine loads this user's dictionary, as the app has it do
            // when another user is chosen (ChooseUserViewModel.LoadPredictionDB).
            DependencyService.Get<IPredictionEngine>().Init();

            await Tap(page, "H");
            await Tap(page, "E");
            await Tap(page, "L");
            // A lazy query, re-run on each poll, reading the prediction cells' view models in grid
            // order.
            var shown = Shapes(page).Select(s => s.ContentManager.CurrentControl).OfType<PredictionCell>().Select(c => ((PredictionCellViewModel)c.BindingContext));
            // Their case follows the shift key.
            await Until(() => shown.Select(c => c.WordToDisplay?.ToLower()).SequenceEqual(new[] { "\"hel\"", "help", "hello" }));
        }

        [Fact]
        public async Task PredictionCells_FillWithCompletionsOfAWordThatBeginsWithAListedOne()
        {
            var user = await UserWithWords();
            Func<string, CellSpec> letter = name => Text(name, name, Writing(new PluginWorkItem { Header = "Letters", Name = name, ActionType = "PushShiftRelatedText" }));
            var page = await OpenPlayer(user,
                new CellSpec { Name = "Bar", ContentType = "Matrix.View.Controls.IControls.DSymbolArea.DSymbolArea", Content = new DSymbolAreaConfiguration() },
                letter("D"), letter("I"), letter("O"), Prediction("P1"), Prediction("P2"), Prediction("P3"));
            DependencyService.Get<IPredictionEngine>().Init();

            // "diod" begins with the listed "dio" but is not it.
            foreach (var name in new[] { "D", "I", "O", "D" })
                await Tap(page, name);
            var shown = Shapes(page).Select(s => s.ContentManager.CurrentControl).OfType<PredictionCell>().Select(c => ((PredictionCellViewModel)c.BindingContext).WordToDisplay?.ToLower());
            // Only the first two cells are checked: the typed word, then the one dictionary word
            // it begins.
            await Until(() => shown.Take(2).SequenceEqual(new[] { "\"diod\"", "diode" }));
        }

        [Fact]
        public async Task PredictionCells_ChosenInADocument_ReplaceTheWordBeingTyped_NotTheSameLettersEarlier()
        {
            var user = await UserWithWords();
            // DDocsRenderer.Rtb is static; keeping the earlier value lets the test wait for this
            // page's editor rather than an earlier test's.
            var before = DDocsRenderer.Rtb;
            var page = await OpenPlayer(user,
                new CellSpec { Name = "Document", ContentType = "Matrix.View.Controls.IControls.DDocs.DDocs", Content = new DDocsConfiguration() },
                Text("Type", "hel help hel", Writing(new PluginWorkItem { Name = "Writing_WriteCellText", ActionType = "PushText" })),
                Prediction("P1"), Prediction("P2"), Prediction("P3"));
            DependencyService.Get<IPredictionEngine>().Init();
            await Until(() => DDocsRenderer.Rtb != before);

            await Tap(page, "Type");
            var shown = Shapes(page).Select(s => s.ContentManager.CurrentControl).OfType<PredictionCell>().Select(c => ((PredictionCellViewModel)c.BindingContext).WordToDisplay?.ToLower());
            // Predictions come from the last word "hel", not the first.
            await Until(() => shown.SequenceEqual(new[] { "\"hel\"", "help", "hello" }));
            // P3 holds "hello".
            await Tap(page, "P3");
            // Only the trailing "hel" is replaced: the first "hel" stays, and the chosen word gets
            // a space after it.
            Assert.Equal("hel help hello ", DDocsRenderer.Rtb.Text);
        }

        [Fact]
        public async Task PredictionCells_AfterTheWritingBarReadItsPhrase_FillWithCompletionsOfWhatIsTypedNext()
        {
            var user = await UserWithWords();
            Func<string, CellSpec> letter = name => Text(name, name, Writing(new PluginWorkItem { Header = "Letters", Name = name, ActionType = "PushShiftRelatedText" }));
            // The bar here is a prediction writing control, with the reading cell before the
            // letters.
            var page = await OpenPlayer(user,
                new CellSpec { Name = "Bar", ContentType = "Matrix.View.Controls.IControls.DPrediction.DPrediction", Content = new PredictionConf() },
                Text("Read", "read", Speak("ReadAndHighlightPhrase")), letter("H"), letter("E"), letter("L"),
                Prediction("P1"), Prediction("P2"), Prediction("P3"));
            DependencyService.Get<IPredictionEngine>().Init();
            // The writing bar, emptied of the player's last text.
            var bar = ((DPredictionRenderer)Xamarin.Forms.Platform.UWP.Platform.GetRenderer(Control<View.Controls.IControls.DPrediction.DPrediction>(page))).CurrentEditor.Document;
            // The document is changed on the main thread, through the head's helper.
            await MatrixHost.Program.OnMainThread(() => bar.SetText(Windows.UI.Text.TextSetOptions.None, ""));
            var speech = new Speech();

            // A letter, the phrase it makes read aloud to its end, then two letters more.
            await Tap(page, "H");
            await Tap(page, "Read");
            // The phrase must play to its end within 20 s before more letters are typed.
            Assert.NotNull(await speech.Spoken());
            await Tap(page, "E");
            await Tap(page, "L");
            var shown = Shapes(page).Select(s => s.ContentManager.CurrentControl).OfType<PredictionCell>().Select(c => ((PredictionCellViewModel)c.BindingContext));
            await Until(() => shown.Select(c => c.WordToDisplay?.ToLower()).SequenceEqual(new[] { "\"hel\"", "help", "hello" }));
        }

        [Fact]
        public async Task ShortcutCell_SendsItsKeysThroughTheHeadsInjector()
        {
            // The work item carries the shortcut text; the editor's AddShortcut command is run
            // after SetConfiguration.
            var page = await OpenPlayer(Text("Copy", "copy", PluginAction<ShortcutViewModel>("Matrix.Shared.Plugins.Shortcut.ShortcutPlugin",
                new PluginWorkItem { Name = "Copy", ActionValue = "{control+c}" }, editor => editor.AddShortcut.Execute(null))));
            var keys = new List<string>();
            // The dispatcher of this thread's core window, whose accelerator events report the
            // injected keys.
            var window = Windows.UI.Core.CoreWindow.GetForCurrentThread().Dispatcher;
            // Each event is recorded as its event type and virtual key, e.g. "KeyDown Control".
            Windows.Foundation.TypedEventHandler<Windows.UI.Core.CoreDispatcher, Windows.UI.Core.AcceleratorKeyEventArgs> pressed = (s, e) => keys.Add(e.EventType + " " + e.VirtualKey);
            window.AcceleratorKeyActivated += pressed;
            // The handler is removed in finally, so a failing tap leaves no subscription for later
            // tests.
            try { await Tap(page, "Copy"); }
            finally { window.AcceleratorKeyActivated -= pressed; }

            // The modifier is pressed first and released last, around one press of C.
            Assert.Equal(new[] { "KeyDown Control", "KeyDown C", "KeyUp C", "KeyUp Control" }, keys);
        }

        [Fact]
        public async Task TextCells_WriteIntoAndEditTheOpenDocument()
        {
            var page = await OpenPlayer(
                new CellSpec { Name = "Document", ContentType = "Matrix.View.Controls.IControls.DDocs.DDocs", Content = new DDocsConfiguration() },
                Text("Hello", "Hello world", Writing(new PluginWorkItem { Name = "Writing_WriteCellText", ActionType = "PushText" })),
                Text("Delete", "delete word", Writing(new PluginWorkItem { Name = "DeleteWord", ActionType = "EditText", ActionValue = "DeleteWord" })));
            // The platform has made the editor's renderer as it showed the control.
            await Until(() => DDocsRenderer.Rtb != null);

            await Tap(page, "Hello");
            // The writing cell inserts its text into the document.
            Assert.Equal("Hello world", DDocsRenderer.Rtb.Text);
            await Tap(page, "Delete");
            // DeleteWord removes the last word and keeps the space before it.
            Assert.Equal("Hello ", DDocsRenderer.Rtb.Text);
        }

        [Fact]
        public async Task GridPlayedFromTheGridsPage_TheSignInPageNotAppearingOnTheWay_HasLiveControls_ADocumentTypedInto()
        {
            var app = await HeadTests.SharedApp.Value;
            var user = NewUser();
            // With no starting set, the set AddSet saves is not linked to the user, and the grid
            // is reached through the grids page.
            user.StartingSetID = null;
            await Get<IGenericRepository<User>>().InsertAsync(user);
            await Plugins.PluginJob.MakeFolders(user);
            // Signs the user in through the settings tests' helper, which returns the users page
            // used below.
            var (users, _) = await SettingsTests.SignedIn(user);
            await AddSet(user, new CellSpec { Name = "Document", ContentType = "Matrix.View.Controls.IControls.DDocs.DDocs", Content = new DDocsConfiguration() },
                Text("Hello", "Hello world", Writing(new PluginWorkItem { Name = "Writing_WriteCellText", ActionType = "PushText" })));
            var appeared = 0;
            // Counts appearances of the sign-in page at the navigation root; the test asserts
            // there are none.
            Assert.IsType<View.Editor.AuthenticationPage>(((NavigationPage)app.MainPage).RootPage).Appearing += (s, e) => appeared++;
            // The editor renderer before the grid opens, to wait for the grid's own editor.
            var shown = DDocsRenderer.Rtb;

            // The users page's login, the set's grids button, the grid's Play.
            SettingsTests.Press(EditorTests.Button(SettingsTests.Card(users, user), users, "LoginCommand"));
            // The login leads to the structure sets page.
            await Until(() => MatrixHost.Program.ShownPage(app) is View.Editor.StructureSetsView);
            // "Main" is the name AddSet gives the grid; its play command opens the player.
            await EditorTests.Press(await EditorTests.OpenGridsPage((View.Editor.StructureSetsView)MatrixHost.Program.ShownPage(app)), "Main", "PlaySelectedGridCommand");
            // Two cells, both with live controls, before tapping.
            await Until(() => MatrixHost.Program.ShownPage(app) is PlayerPlayStructure page && Shapes(page).Count(s => s.ContentManager?.CurrentControl != null) == 2);
            await Until(() => DDocsRenderer.Rtb != shown);
            await Tap((PlayerPlayStructure)MatrixHost.Program.ShownPage(app), "Hello");
            Assert.Equal("Hello world", DDocsRenderer.Rtb.Text);
            // Reaching the player must not have shown the sign-in page again.
            Assert.Equal(0, appeared);
        }

        [Fact]
        public async Task JumpToCell_BringsUpADocument_WhoseCellsTypeEachLetterOnce_InBoldAsPressed()
        {
            // The jump cell's container holds a second card, a document, that the jump editor sets it to bring up.
            Func<Cell, Task<ExecutionPlugin>> jump = async cell =>
            {
                // Same container as the jump cell and a higher ZIndex, so the container holds two
                // cards; its ID derives from the jump cell's.
                var card = await Get<IGenericRepository<Cell>>().InsertAsync(new Cell { ID = "D" + cell.ID, Name = "Document", CellContainer_ID = cell.CellContainer_ID, ZIndex = 1 });
                await Get<IGenericRepository<Content>>().InsertAsync(new Content { ID = "E" + cell.ID, Name = "Document", Cell_ID = card.ID, ContentType = "Matrix.View.Controls.IControls.DDocs.DDocs", Value = JsonConvert.SerializeObject(new DDocsConfiguration()) });
                // The jump editor is created with a Config work item, and its configuration is set
                // in the save callback.
                return await PluginAction<JumpPluginConfigurationViewModel>("Matrix.Shared.Plugins.Jump.JumpPlugin", new PluginWorkItem { Name = "JumpToCell", WorkItemType = PluginWorkItem.WorkItemTypeEnum.Config }, editor =>
                {
                    // Jumps to a card, the target being the document card just saved, and sends
                    // the configuration.
                    editor.CurrentValue.JumpInfo.JumpType = JumpType.ToCard;
                    editor.CurrentValue.JumpInfo.TargetIdsList["Card"] = card.ID;
                    editor.SendConfiguration();
                })(cell);
            };
            Func<string, CellSpec> command = name => Text(name, name, PluginAction<TextPluginConfigurationViewModel>("Matrix.Shared.Plugins.Text.TextPlugin",
                new PluginWorkItem { Name = "Writing_EditText", ActionType = "EditText" }, editor => { editor.CurrentValue.SelectedCommandType = name; editor.SendConfiguration(); }));
            Func<string, CellSpec> letter = name => Text(name, name, Writing(new PluginWorkItem { Header = "Letters", Name = name, ActionType = "PushShiftRelatedText" }));
            // Six cells in one row: the jump, three commands, and two letters placed between Bold
            // and Save.
            var page = await OpenPlayer(Text("Jump", "document", jump), command("New"), command("Bold"), letter("H"), letter("I"), command("Save"));
            // Documents are looked for in the profiles folder under the current user's Name.
            var documents = System.IO.Path.Combine(DependencyService.Get<IFolderManager>().GetDocumentsMatrixProfilesFolderPath(), Get<ICurrentStateService>().CurrentUser.Name);
            var shown = DDocsRenderer.Rtb;

            await Tap(page, "Jump");
            // The jump has shown the document card once a new editor renderer appears.
            await Until(() => DDocsRenderer.Rtb != shown);
            await Tap(page, "New");
            // As a person does, the letters are written once the new document is open.
            await Until(() => AppViewModel.App.PlayerService.CurrentTextDocumentsHelper.LastNewDocName is string name && System.IO.File.Exists(System.IO.Path.Combine(documents, name)));
            // Bold is set before the letters so both are typed bold, then the document is saved.
            foreach (var cell in new[] { "Bold", "H", "I", "Save" })
                await Tap(page, cell);

            // Saved under its first word: the letters once each, both bold.
            await Until(() => System.IO.Directory.GetFiles(documents, "*.docx").Any(file => !System.IO.Path.GetFileName(file).StartsWith("New_")));
            // Trim and ToUpper leave only letters and their order to check: each once.
            Assert.Equal("HI", DDocsRenderer.Rtb.Text.Trim().ToUpper());
            // Single() fails if the user's folder holds more than one .docx by now.
            using var word = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(System.IO.Directory.GetFiles(documents, "*.docx").Single(), false);
            // Runs without text are dropped; only runs carrying letters must be bold.
            var runs = word.MainDocumentPart.Document.Body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Run>().Where(run => run.InnerText.Length > 0).ToList();
            Assert.Equal("HI", string.Concat(runs.Select(run => run.InnerText)).ToUpper());
            Assert.All(runs, run => Assert.NotNull(run.RunProperties?.Bold));
        }
    
        [Fact]
        public async Task ListAndMediaCells_ShowInThePlayer_AndTheAppGoesOn()
        {
            // Namespace prefix shared by the control type names below.
            const string Controls = "Matrix.View.Controls.IControls.";
            var page = await OpenPlayer(
                new CellSpec { Name = "Picture", ContentType = Controls + "Multimedia.Pictures.PicturePreview.PicturePreview", Content = new View.Controls.IControls.Multimedia.Pictures.PicturePreview.PicturePreviewConfiguration() },
                new CellSpec { Name = "Audio", ContentType = Controls + "Multimedia.Audios.AudioPlayer.AudioPlayer", Content = new View.Controls.IControls.Multimedia.Audios.AudioPlayer.AudioPlayerConfiguration() },
                new CellSpec { Name = "Contact", ContentType = Controls + "Contacts.ContactPreview.ContactPreview", Content = new View.Controls.IControls.Contacts.ContactPreview.ContactPreviewConfiguration() },
                new CellSpec { Name = "Bar", ContentType = Controls + "DSymbolArea.DSymbolArea", Content = new DSymbolAreaConfiguration() },
                Text("Hello", "hello", Writing(new PluginWorkItem { Name = "Writing_WriteCellText", ActionType = "PushText" })));

            // The first three cells show the controls named by their ContentTypes, in grid order.
            Assert.Equal(new[] { "PicturePreview", "AudioPlayer", "ContactPreview" }, Shapes(page).Take(3).Select(s => s.ContentManager.CurrentControl.GetType().Name));
            await Tap(page, "Hello");
            // The player still works after showing them: writing reaches the bar, followed by a
            // space.
            Assert.Equal("hello ", Control<DSymbolArea>(page).FindByName<Entry>("TextInputEntry").Text);
        }

        [Fact]
        public async Task EmailCell_FindsItsConfiguration_AndStartsANewMessage()
        {
            // The email plugin asks for its configuration as "EmailConfiguration"; the class is DEmailConfiguration.
            var page = await OpenPlayer(Text("New", "new message", PluginAction<DEmailViewModel>("Matrix.Shared.Plugins.Email.DEmailPlugin",
                new PluginWorkItem { Name = "DE_NewMessage", ActionValue = "DE_NewMessage" })));
            var emails = AppViewModel.App.PlayerService.CurrentEmailsHelper;
            // A subject set beforehand, so the new-message action's reset shows as null.
            emails.WritingMailSubjectText = "Draft";

            await Tap(page, "New");
            Assert.Null(emails.WritingMailSubjectText);
        }
    }
}
