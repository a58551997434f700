/*
 * Exercises the writing and speech plugins end to end. Each test opens a plugin through PluginJob,
 * sets its editor's controls and checks the stored configuration. It then opens the player and
 * polls the control, platform document or service the plugin acts on until the expected text,
 * selection, colour or speech event appears. TypeAndPress, SetShift and SetCommand all act on the
 * page at the top of the stack, so they must be called while that plugin's editor is showing.
 * Tests in the shared collection run one at a time, and every event handler they attach is removed
 * in a finally block.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.Speak;
using Matrix.Shared.Plugins.Text;
using Matrix.Shared.ViewModels;
using Matrix.UWP.Renderers;
using Matrix.View.Controls;
using Matrix.View.Controls.IControls.DDocs;
using Matrix.View.Controls.IControls.DPrediction;
using Matrix.View.Controls.IControls.DSymbolArea;
using Matrix.View.Controls.IControls.TextImage;
using Matrix.View.Player;
using Matrix.View.Plugins.Text;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace Matrix.Tests.Plugins
{
    /// <summary>Text written and text spoken by a cell: typed in the plugin's editor, run in the player.</summary>
    [Collection("Process environment")]
    public class TextAndSpeechPluginTests
    {
        /// <summary>Types the text in the editor's text box, then presses its button whose command is the one named.</summary>
        static void TypeAndPress(Page editor, string text, string command)
        {
            // Single() fails the test if the editor has no text box or several, rather than typing
            // into the wrong one.
            PluginJob.Tree(editor).OfType<Editor>().Single().Text = text;
            PluginJob.Tap(PluginJob.EditorButton(editor, command));
        }

        [Fact]
        public async Task WriteCustomText_TypedInItsEditor_IsWrittenInTheTextBarWhenItsCellRuns()
        {
            await using var job = await PluginJob.Choosing("Writing", "Writing_WriteCustomText", "Configure");
            // The text bar cell gives the player a DSymbolArea, so the pushed text has somewhere
            // to land.
            await job.AddCell("Matrix.View.Controls.IControls.DSymbolArea.DSymbolArea", new DSymbolAreaConfiguration());
            TypeAndPress(PluginJob.Top, "good morning", "SetCustomTextCommand");
            Assert.Equal("good morning", (await job.Configured<TextConfiguration>()).TextToPush);

            var player = await job.RunInPlayer();

            var textBar = PluginJob.Tree(player).OfType<DSymbolArea>().Single();
            // Passes if any label among the bar's symbols holds the whole phrase. The result of
            // Until is asserted because it returns false when the condition is not met.
            Assert.True(await PluginJob.Until(() => PluginJob.Tree(textBar).OfType<Label>().Any(symbol => symbol.Text == "good morning")));
        }

        /// <summary>The Shift editor on top: the execution mode picked, Done.</summary>
        static void SetShift(AdvancedPluginExecutionModes mode)
        {
            // Sets SelectedItem on the editor's only picker directly, without opening the picker.
            PluginJob.Tree(PluginJob.Top).OfType<Picker>().Single().SelectedItem = mode;
            PluginJob.Tap(PluginJob.EditorButton(PluginJob.Top, "SetShiftCommand"));
        }

        [Fact]
        public async Task ShiftCells_ConfiguredInTheirEditor_SetTheCaseOfTheLettersTouchedAfterThem_AndTypeNothing()
        {
            // Three Shift cells are configured in turn: the job's own cell as Activate, then block
            // and deactivate. Each AddPluginCell leaves its Shift editor on top, ready for the
            // next SetShift.
            await using var job = await PluginJob.Choosing("Writing", "Shift", "Configure");
            SetShift(AdvancedPluginExecutionModes.Activate);
            var block = await job.AddPluginCell("Writing", "Shift", button: "Configure");
            SetShift(AdvancedPluginExecutionModes.Block);
            var deactivate = await job.AddPluginCell("Writing", "Shift", button: "Configure");
            SetShift(AdvancedPluginExecutionModes.Deactivate);
            await job.AddCell("Matrix.View.Controls.IControls.DSymbolArea.DSymbolArea", new DSymbolAreaConfiguration());
            // The tuple's parts are evaluated left to right, so the A cell is added before the B
            // cell.
            var (a, b) = (await job.AddPluginCell("Writing", "Letters", "A"), await job.AddPluginCell("Writing", "Letters", "B"));
            // Whatever reaches the window as typed characters.
            var typed = "";
            Windows.Foundation.TypedEventHandler<Windows.UI.Core.CoreDispatcher, Windows.UI.Core.AcceleratorKeyEventArgs> key = (s, e) =>
            {
                // Only Character events are kept, each cast from its VirtualKey to a char.
                if (e.EventType == Windows.UI.Core.CoreAcceleratorKeyEventType.Character) typed += (char)e.VirtualKey;
            };
            var window = Windows.UI.Core.CoreWindow.GetForCurrentThread().Dispatcher;
            window.AcceleratorKeyActivated += key;
            try
            {
                // The entry inside the text bar holds what the letter cells wrote.
                var bar = PluginJob.Tree(await job.OpenPlayer()).OfType<DSymbolArea>().Single().FindByName<Entry>("TextInputEntry");
                // The touches write A, B, a, B, A, b, which is what the assertion below expects.
                // The Activate cell capitalises only the next letter, Block keeps capitals until
                // Deactivate, and the Shift cells themselves add nothing.
                foreach (var cell in new[] { a, job.Cell, b, a, block, b, a, deactivate, b })
                    await job.SelectCell(cell);
                // bar.Text is passed as the failure message, so a mismatch shows what was actually
                // written.
                Assert.True(await PluginJob.Until(() => bar.Text == "ABaBAb"), bar.Text);
            }
            finally { window.AcceleratorKeyActivated -= key; }
            Assert.DoesNotContain("Shift", typed);
        }

        /// <summary>The text editor on top: the card of the command named tapped, Next.</summary>
        static void SetCommand(string name)
        {
            // The commands list's content is a StackLayout of cards, each bound to a command name.
            // The card whose binding context equals the given name is tapped.
            var cards = (StackLayout)PluginJob.Top.FindByName<ExtendedControls.ExtCollectionView.XForms.Control.ExtendedCollectionView>("CommandsList").Content;
            PluginJob.Tap(cards.Children.Single(card => (string)card.BindingContext == name));
            ((IButtonController)PluginJob.Top.FindByName<Button>("NextButton")).SendClicked();
        }

        [Fact]
        public async Task LettersInTheWritingBarAndInADocument_AfterAWordsFirstAreLowerCase_AChangeShiftMidWordCapitalisesOne()
        {
            // The writing bar: a, b, b, Change, a, b.
            await using (var job = await PluginJob.Choosing("Writing", "Shift", "Configure"))
            {
                // Change mode: the letter touched after the Change cell comes out capitalised in
                // the middle of the word, while its neighbours stay lower case.
                SetShift(AdvancedPluginExecutionModes.Change);
                await job.AddCell("Matrix.View.Controls.IControls.DPrediction.DPrediction", new PredictionConf());
                var (a, b) = (await job.AddPluginCell("Writing", "Letters", "A"), await job.AddPluginCell("Writing", "Letters", "B"));
                // The text is read from the renderer's platform document, because the bar's text
                // and caret live there rather than in a Forms property.
                var bar = ((DPredictionRenderer)Xamarin.Forms.Platform.UWP.Platform.GetRenderer(PluginJob.Tree(await job.OpenPlayer()).OfType<DPrediction>().Single())).CurrentEditor.Document;
                // The bar opens on the player's last text, its caret where it was.
                var (text, caret) = ("", bar.Selection.StartPosition);
                bar.GetText(Windows.UI.Text.TextGetOptions.NoHidden, out var before);
                foreach (var cell in new[] { a, b, b, job.Cell, a, b })
                    await job.SelectCell(cell);
                // Five letter touches add five characters and the Change cell adds none, so the
                // length grows by exactly five.
                Assert.True(await PluginJob.Until(() => { bar.GetText(Windows.UI.Text.TextGetOptions.NoHidden, out text); return text.Length == before.Length + 5; }), text);
                // The first letter may come out in either case. After it come b, b in lower case,
                // then A after the Change cell, then b again.
                Assert.Matches("^[Aa]bbAb$", text.Substring(caret, 5));
            }

            // A document's New, three letters, Save.
            await using var docs = await PluginJob.Choosing("Writing", "Writing_EditText", "Configure");
            // The job's own cell opens a new document; the save cell below saves it.
            SetCommand("New");
            var save = await docs.AddPluginCell("Writing", "Writing_EditText", button: "Configure");
            SetCommand("Save");
            await docs.AddCell("Matrix.View.Controls.IControls.DDocs.DDocs", new DDocsConfiguration());
            var (x, y) = (await docs.AddPluginCell("Writing", "Letters", "A"), await docs.AddPluginCell("Writing", "Letters", "B"));
            // This user's documents sit in a folder named after the user, inside the profiles
            // documents folder.
            var documents = System.IO.Path.Combine(DependencyService.Get<IFolderManager>().GetDocumentsMatrixProfilesFolderPath(), docs.User.Name);
            // The current static editor is kept so the test can tell when the player creates a new
            // one. started is set one second early, so a file written at the very start still
            // passes the time check.
            var (shown, started) = (DDocsRenderer.Rtb, System.DateTime.UtcNow.AddSeconds(-1));
            await docs.OpenPlayer();
            // Until Rtb changes, the player's document control does not exist yet, and letters
            // would have nowhere to go.
            Assert.True(await PluginJob.Until(() => DDocsRenderer.Rtb != shown));
            await docs.SelectCell();
            // As a person does, the letters are written once the new document is open.
            Assert.True(await PluginJob.Until(() => AppViewModel.App.PlayerService.CurrentTextDocumentsHelper.LastNewDocName is string name && System.IO.File.Exists(System.IO.Path.Combine(documents, name))));
            // The touches write A, B, A and then save, giving the text "[Aa]ba" that is checked
            // below.
            foreach (var cell in new[] { x, y, x, save })
                await docs.SelectCell(cell);
            // The saved file is any .docx written since started whose name does not begin with
            // "New_", which rules out the document the New command created.
            System.Func<string> saved = () => System.IO.Directory.GetFiles(documents, "*.docx").FirstOrDefault(file => !System.IO.Path.GetFileName(file).StartsWith("New_") && System.IO.File.GetLastWriteTimeUtc(file) >= started);
            Assert.True(await PluginJob.Until(() => saved() != null));
            // Opened read-only; InnerText joins the text of the whole document body.
            using var word = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(saved(), false);
            Assert.Matches("^[Aa]ba$", word.MainDocumentPart.Document.Body.InnerText);
        }

        [Fact]
        public async Task SelectAll_WithTheCaretInTheMiddleOfTheWritingBar_SelectsAllItsText()
        {
            await using var job = await PluginJob.Choosing("Writing", "Writing_EditText", "Configure");
            SetCommand("SelectAll");
            await job.AddCell("Matrix.View.Controls.IControls.DPrediction.DPrediction", new PredictionConf());
            var bar = ((DPredictionRenderer)Xamarin.Forms.Platform.UWP.Platform.GetRenderer(PluginJob.Tree(await job.OpenPlayer()).OfType<DPrediction>().Single())).CurrentEditor.Document;
            // The bar's text, the caret put between its words.
            await MatrixHost.Program.OnMainThread(() =>
            {
                // Run on the main thread, because the document belongs to the UI.
                bar.SetText(Windows.UI.Text.TextSetOptions.None, "good morning");
                // A collapsed range at 4 puts the caret right after "good", between the two words.
                bar.Selection.SetRange(4, 4);
            });

            await job.SelectCell();
            // The selection must run from 0 to 12, the length of "good morning". The failure
            // message shows the actual range.
            Assert.True(await PluginJob.Until(() => bar.Selection.StartPosition == 0 && bar.Selection.EndPosition == "good morning".Length),
                bar.Selection.StartPosition + "-" + bar.Selection.EndPosition);
        }

        [Fact]
        public async Task WriteCellText_ToggledInTheGridEditor_WritesTheCellsTextInTheWritingBarOnceATouch()
        {
            var editor = await EditorTests.Edit(await EditorTests.OpenGridsPage(), "Grid 1");
            var model = (Matrix.ViewModels.GridEditorViewModel)editor.BindingContext;
            // In the editor: the writing bar, then a text cell "ciao" with its Write cell text box ticked.
            await EditorTests.AddCell(editor, 0, 0, "DPrediction");
            await EditorTests.AddCell(editor, 1, 0);
            PluginJob.Tap(EditorTests.Place(editor, 1, 0));
            // Waits until the new cell in column 1 is the selected one and the settings have
            // settled, before its text box is filled.
            Assert.True(await PluginJob.Until(() => model.SelectedCellContainer?.Column == 1 && SettingsTests.Idle));
            editor.FindByName<Editor>("CellTextEditor").Text = "ciao";
            // Ticks the box by tapping the inner CheckBox view. The wait below confirms that
            // exactly one execution plugin is attached.
            PluginJob.Tap(editor.FindByName<DCheckBox>("WriteCellTextPluginDCheckBox").FindByName<Xamarin.Forms.View>("CheckBox"));
            Assert.True(await PluginJob.Until(() => model.SelectedCell?.ExecutionPlugins?.Count == 1));
            var container = model.SelectedCellContainer;
            await NavigationPluginTests.SaveAndPlay(editor);

            // The player: the cell touched twice, the bar's text read as the letters test reads it.
            await using var player = new PluginJob { Cell = new Matrix.Shared.Models.Cell { ID = container.DisplayedCellID, CellContainer_ID = container.ID } };
            DPredictionRenderer shown = null;
            // Polls until the shown page is a player with one writing bar whose renderer has an
            // editor. shown is assigned inside the condition.
            Assert.True(await PluginJob.Until(() => (player.Player = MatrixHost.Program.ShownPage(Application.Current) as PlayerPlayStructure) != null
                && PluginJob.Tree(player.Player).OfType<DPrediction>().SingleOrDefault() is DPrediction bar
                && (shown = Xamarin.Forms.Platform.UWP.Platform.GetRenderer(bar) as DPredictionRenderer)?.CurrentEditor != null));
            var document = shown.CurrentEditor.Document;
            var (text, caret) = ("", document.Selection.StartPosition);
            document.GetText(Windows.UI.Text.TextGetOptions.NoHidden, out var before);
            await player.SelectCell();
            await player.SelectCell();
            // Two touches of "ciao" should add eight characters. The wait accepts eight or more so
            // that the next line can fail on any extra write.
            Assert.True(await PluginJob.Until(() => { document.GetText(Windows.UI.Text.TextGetOptions.NoHidden, out text); return text.Length >= before.Length + 8; }), text);
            Assert.Equal(before.Length + 8, text.Length);
            Assert.Equal("ciaociao", text.Substring(caret, 8));
        }

        [Fact]
        public async Task LetterCells_ChosenOnThePluginPage_ShowTheirLetterInThePlayer_InTheCaseTheShiftGives()
        {
            var editor = await EditorTests.Edit(await EditorTests.OpenGridsPage(), "Grid 1");
            var model = (Matrix.ViewModels.GridEditorViewModel)editor.BindingContext;
            // In the editor: the text bar, then Shift cells and letter cells (no text typed) given their plugin on the plugin page.
            await EditorTests.AddCell(editor, 0, 0, "DSymbolArea");
            // Columns 1 and 2 become Shift cells and columns 3 and 4 letter cells; items[column -
            // 1] names what each column gets.
            string[] items = { "Deactivate", "Block", "A", "B" };
            var containers = new List<CellContainer>();
            for (int column = 1; column <= items.Length; column++)
            {
                await using var job = await TextEditorTests.OpenPluginPageOnNewCell(editor, column);
                // Each new cell's plugin page is disposed at the end of its loop pass by await
                // using.
                await job.Choose("Writing", column < 3 ? "Shift" : "Letters");
                if (column < 3)
                {
                    job.Press("Configure");
                    Assert.True(await PluginJob.Until(() => PluginJob.Top is ShiftPluginEditorView));
                    SetShift(System.Enum.Parse<AdvancedPluginExecutionModes>(items[column - 1]));
                }
                else
                {
                    // A letter cell opens a chooser, picks its letter and adds it; no text is
                    // typed into the cell.
                    job.Press("Open");
                    await job.Pick(items[column - 1]);
                    job.Press("Add");
                }
                Assert.True(await PluginJob.Until(() => model.SelectedCell?.ExecutionPlugins?.Count == 1 && SettingsTests.Idle));
                containers.Add(model.SelectedCellContainer);
                // Closes the plugin page only if it is still on the popup stack after the plugin
                // was added.
                if (PopupNavigation.Instance.PopupStack.Contains(job.Page))
                    job.Press("Close");
            }
            await NavigationPluginTests.SaveAndPlay(editor);

            // The player: the text the letter cells' controls show, as a user reads it, before and after each Shift cell is touched.
            await using var player = new PluginJob();
            // For each letter container (the first two, the Shift cells, are skipped), reads the
            // main label of the TextImage inside its shape and joins the results with commas. A
            // missing control gives an empty entry.
            System.Func<string> shown = () => string.Join(",", containers.Skip(2).Select(container => PluginJob.Tree(player.Player).OfType<ShapeContainer>()
                .Where(shape => (shape.BindingContext as CellContainer)?.ID == container.ID).SelectMany(shape => PluginJob.Tree(shape))
                .OfType<TextImage>().SingleOrDefault()?.FindByName<Label>("MainLabel").Text));
            // The letters start out as capitals.
            Assert.True(await PluginJob.Until(() => (player.Player = MatrixHost.Program.ShownPage(Application.Current) as PlayerPlayStructure) != null && shown() == "A,B"), shown());
            // Deactivate turns the letters to lower case, then Block turns them back to capitals.
            foreach (var (shift, text) in new[] { (containers[0], "a,b"), (containers[1], "A,B") })
            {
                // The same job is pointed at each Shift cell in turn before it is touched.
                player.Cell = new Matrix.Shared.Models.Cell { ID = shift.DisplayedCellID, CellContainer_ID = shift.ID };
                await player.SelectCell();
                Assert.True(await PluginJob.Until(() => shown() == text), shown());
            }
        }

        [Fact]
        public async Task CustomFontColor_TappedInItsPicker_IsStored_AndTheDocumentWritesInItWhenItsCellRuns()
        {
            await using var job = await PluginJob.Choosing("Writing", "CustomFontColor", "Configure");
            await job.AddCell("Matrix.View.Controls.IControls.DDocs.DDocs", new DDocsConfiguration());
            var colours = PluginJob.Tree(PluginJob.Top).OfType<DSolidColorPicker>().Single();
            // Taps the colour item named Brick in the picker's list.
            PluginJob.Tap(EditorTests.Item(PluginJob.Tree(colours).OfType<Syncfusion.ListView.XForms.SfListView>().First(), item => (item as ColorItem)?.ItemColorName == "Brick"));
            PluginJob.Tap(PluginJob.EditorButton(PluginJob.Top, "SendConfigurationCommand"));
            // Both sides go through ToHex, so the stored TextColor is compared in the same hex
            // format that Forms produces.
            Assert.Equal(Color.FromHex("b8312f").ToHex(), (await job.Configured<TextConfiguration>()).TextColor);

            // The document cell's editor, made as the player shows it, takes the colour when the cell runs.
            var shown = DDocsRenderer.Rtb;
            await job.OpenPlayer();
            Assert.True(await PluginJob.Until(() => DDocsRenderer.Rtb != shown));
            await job.SelectCell();
            // The expected colour is opaque and has the same three channels as the stored hex.
            Assert.True(await PluginJob.Until(() => DDocsRenderer.Rtb.Selection.CharacterFormat.FontColor.Equals(Windows.UI.Color.FromArgb(255, 0xb8, 0x31, 0x2f))));
        }

        [Fact]
        public async Task ReadCustomText_TypedInItsEditor_IsSpokenWhenItsCellRuns()
        {
            await using var job = await PluginJob.Choosing("TextToSpeech", "ReadCustomText", "Configure");
            TypeAndPress(PluginJob.Top, "hello there", "SetReadSpecificTextConfCommand");
            Assert.Equal("hello there", (await job.Configured<SpeakConfiguration>()).DefaultTextToSpeech);

            // The speech service is taken from DependencyService, so the test hears the same
            // service the player uses.
            var speech = DependencyService.Get<ITextToSpeech>();
            var spoken = false;
            // The flag is set when a phrase finishes, and the handler is detached in the finally
            // block.
            PhraseChangedHandler ended = () => spoken = true;
            speech.CurrentPhraseEndReached += ended;
            try
            {
                await job.RunInPlayer();
                Assert.True(await PluginJob.Until(() => spoken));
            }
            finally { speech.CurrentPhraseEndReached -= ended; }
        }
    }
}
