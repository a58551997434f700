using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Tests.Plugins;
using Matrix.UWP.Renderers;
using Matrix.View.Controls;
using Matrix.View.Controls.IControls.DDocs;
using Matrix.View.Player;
using Matrix.View.Plugins.Text;
using Matrix.View.Popup;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using Cell = Matrix.Shared.Models.Cell;
using ExtendedCollectionView = ExtendedControls.ExtCollectionView.XForms.Control.ExtendedCollectionView;

namespace Matrix.Tests
{
    /// <summary>The text cell's editor page: the document and text command a cell runs, chosen on its cards.</summary>
    [Collection("Process environment")]
    public class TextEditorTests
    {
        static T Resolve<T>() => App.Container.Resolve<T>();

        /// <summary>Adds a cell at the column, selects it and opens the plugin page with its add button in the cell's actions panel.</summary>
        internal static async Task<PluginJob> OpenPluginPageOnNewCell(View.Editor.GridEditorView editor, int column)
        {
            await EditorTests.AddCell(editor, column, 0);
            PluginJob.Tap(EditorTests.Place(editor, column, 0));
            // As a person does, a button is pressed once the popup last asked for has appeared.
            Assert.True(await PluginJob.Until(() => SettingsTests.Idle));
            PluginJob.Tap(EditorTests.Button(editor.FindByName<DPopupLayout>("CommandsPanel"), editor, "GoToPluginManagementViewCommand"));
            PluginManagementView page = null;
            Assert.True(await PluginJob.Until(() => (page = PopupNavigation.Instance.PopupStack.LastOrDefault() as PluginManagementView) != null));
            Assert.True(await PluginJob.Until(() => SettingsTests.Idle));
            return new PluginJob { Page = page };
        }

        static dynamic Helper(PlayerPlayStructure player) => ((dynamic)PluginJob.Tree(player).OfType<DDocs>().Single().BindingContext).CurrentIControlHelper;

        [Fact]
        public async Task CellsGivenNewSaveAndPrint_InTheTextEditor_MakeTheDocumentLetterCellsWrite_SaveAsAWordDocumentAndPrintIt_PlayedAgainItOpens()
        {
            var editor = await EditorTests.Edit(await EditorTests.OpenGridsPage(), "Grid 1");
            var model = (ViewModels.GridEditorViewModel)editor.BindingContext;
            // A document cell, then seven cells given their actions on the plugin page.
            await EditorTests.AddCell(editor, 0, 0, "DDocs");
            string[] names = { "Document", "New", "Save", "Print", "Bold", "AlignCenter", "H", "I" };
            for (int column = 1; column < names.Length; column++)
            {
                await using var job = await OpenPluginPageOnNewCell(editor, column);
                if (column < 6)
                {
                    await job.Choose("Writing", "Writing_EditText");
                    job.Press("Configure");
                    Assert.True(await PluginJob.Until(() => PluginJob.Top is TextEditorView));
                    var textEditor = (TextEditorView)PluginJob.Top;
                    var cards = (StackLayout)textEditor.FindByName<ExtendedCollectionView>("CommandsList").Content;
                    PluginJob.Tap(cards.Children.Single(card => (string)card.BindingContext == names[column]));
                    ((IButtonController)textEditor.FindByName<Button>("NextButton")).SendClicked();
                }
                else
                {
                    await job.Choose("Writing", "Letters");
                    job.Press("Open");
                    await job.Pick(names[column]);
                    job.Press("Add");
                }
                Assert.True(await PluginJob.Until(() => model.SelectedCell?.ExecutionPlugins?.Count == 1));
                if (PopupNavigation.Instance.PopupStack.Contains(job.Page))
                    job.Press("Close");
            }
            Assert.True(await PluginJob.Until(() => SettingsTests.Idle));
            PluginJob.Tap(editor.FindByName<ReactiveLayout>("SaveButton"));

            // The grid played from the editor: the document control beside the cells.
            var containers = model.CellContainerDescriptors.Select(d => d.AssociatedCellContainer).ToList();
            Assert.True(await PluginJob.Until(() => SettingsTests.Idle && !PopupNavigation.Instance.PopupStack.Any()));
            PluginJob.Tap(EditorTests.Button(editor, editor, "PlayCurrentGrid"));
            await using var player = new PluginJob();
            Assert.True(await PluginJob.Until(() => (player.Player = MatrixHost.Program.ShownPage(Application.Current) as PlayerPlayStructure) != null
                && PluginJob.Tree(player.Player).OfType<DDocs>().Any()));
            // Touches the cells New, Save, Bold, H, AlignCenter, Bold, I, Save and Print in the player, then looks for what they have written.
            var user = Resolve<ICurrentStateService>().CurrentUser;
            var started = System.DateTime.UtcNow.AddSeconds(-1);
            var documents = new DirectoryInfo(Path.Combine(DependencyService.Get<IFolderManager>().GetDocumentsMatrixProfilesFolderPath(), user.Name));
            string newDocument = Helper(player.Player).LastNewDocName;
            foreach (var column in new[] { 1, 2, 4, 6, 5, 4, 7, 2, 3 })
            {
                player.Container = containers.Single(c => c.Column == column);
                player.Cell = new Cell { ID = player.Container.DisplayedCellID, CellContainer_ID = player.Container.ID };
                await player.SelectCell();
                // As a person does, the letters are written once the new document is open.
                if (column == 1)
                {
                    Assert.True(await PluginJob.Until(() => Helper(player.Player).LastNewDocName != newDocument));
                    newDocument = Helper(player.Player).LastNewDocName;
                }
                // Saved with nothing written, the new document keeps its name, with one extension.
                else if (column == 2 && newDocument != "")
                {
                    Assert.True(await PluginJob.Until(() => Helper(player.Player).LastNewDocName == ""));
                    Assert.True(File.Exists(Path.Combine(documents.FullName, newDocument)), newDocument);
                    newDocument = "";
                }
            }

            // The letters are in the document; it is saved under its first words as a Word document of its paragraphs, and
            // printed to a PDF of that name.
            Assert.True(await PluginJob.Until(() => documents.GetFiles("*.pdf").Any(file => file.LastWriteTimeUtc >= started)));
            var text = DDocsRenderer.Rtb.Text.Trim();
            Assert.Equal("HI", string.Concat(text.ToUpper().OrderBy(letter => letter)));
            var saved = documents.GetFiles("*.docx").Where(file => file.LastWriteTimeUtc >= started && Paragraphs(file.FullName) == text).ToList();
            var printed = Assert.Single(saved, file => File.Exists(Path.ChangeExtension(file.FullName, ".pdf")));
            // Bold was pressed before H and again before I: H is bold, I is not, and the paragraph is centred.
            using (var word = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(printed.FullName, false))
            {
                var paragraph = word.MainDocumentPart.Document.Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().Single(p => p.InnerText.Length > 0);
                Assert.Equal("center", paragraph.ParagraphProperties.Justification.Val.InnerText);
                Assert.Equal(new[] { true, false }, paragraph.Elements<DocumentFormat.OpenXml.Wordprocessing.Run>().Select(run => run.RunProperties.Bold != null));
            }

            // The grid played again: its document cell opens the saved document with its text.
            var written = DDocsRenderer.Rtb;
            await player.DisposeAsync();
            Assert.True(await PluginJob.Until(() => SettingsTests.Idle && MatrixHost.Program.ShownPage(Application.Current) == editor));
            PluginJob.Tap(EditorTests.Button(editor, editor, "PlayCurrentGrid"));
            Assert.True(await PluginJob.Until(() => DDocsRenderer.Rtb != written && DDocsRenderer.Rtb.Text.Trim() == text));
        }

        /// <summary>The paragraphs of a Word document, one line each, as a word processor reads them.</summary>
        static string Paragraphs(string file)
        {
            using var word = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(file, false);
            return string.Join("\r", word.MainDocumentPart.Document.Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().Select(p => p.InnerText)).Trim();
        }
    }
}
