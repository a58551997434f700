using System.Collections.Generic;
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
using Xamarin.Forms.Platform.UWP;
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
        static async Task<PluginJob> OpenPluginPageOnNewCell(View.Editor.GridEditorView editor, int column)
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

        [Fact]
        public async Task CellsGivenNewSaveAndPrint_InTheTextEditor_MakeTheDocumentLetterCellsWrite_SaveAndPrintIt()
        {
            var editor = await EditorTests.Edit(await EditorTests.OpenGridsPage(), "Grid 1");
            var user = Resolve<ICurrentStateService>().CurrentUser;
            var model = (ViewModels.GridEditorViewModel)editor.BindingContext;
            // A document cell, then five cells given their actions on the plugin page.
            await EditorTests.AddCell(editor, 0, 0, "DDocs");
            string[] names = { "Document", "New", "Save", "Print", "H", "I" };
            for (int column = 1; column < names.Length; column++)
            {
                using var job = await OpenPluginPageOnNewCell(editor, column);
                if (column < 4)
                {
                    job.Choose("Writing", "Writing_EditText");
                    job.Press("Configure");
                    Assert.True(await PluginJob.Until(() => PluginJob.Top is TextEditorView));
                    var textEditor = (TextEditorView)PluginJob.Top;
                    var cards = (StackLayout)textEditor.FindByName<ExtendedCollectionView>("CommandsList").Content;
                    PluginJob.Tap(cards.Children.Single(card => (string)card.BindingContext == names[column]));
                    ((IButtonController)textEditor.FindByName<Button>("NextButton")).SendClicked();
                }
                else
                {
                    job.Choose("Writing", "Letters");
                    job.Press("Open");
                    job.Pick(names[column]);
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
            using var player = new PluginJob();
            await PluginJob.Until(() => (player.Player = MatrixHost.Program.ShownPage(Application.Current) as PlayerPlayStructure) != null
                && PluginJob.Tree(player.Player).OfType<DDocs>().Any());
            System.Console.WriteLine("DEBUG " + MatrixHost.Program.ShownPage(Application.Current) + " " + (player.Player == null ? "" : string.Join(",", PluginJob.Tree(player.Player).OfType<ShapeContainer>().Select(c => (c.BindingContext as CellContainer)?.Column + ":" + c.ContentManager?.CurrentControl))));
            foreach (var c in containers) System.Console.WriteLine("DEBUG " + c.Column + " " + c.DisplayedCellID + " " + c.Cells?.Count + " " + string.Join(";", c.Cells?.Select(x => x.ID + "=" + x.Contents?.FirstOrDefault()?.ContentType + "/" + x.ExecutionPlugins?.Count) ?? new string[0]));
            // The platform makes the editor's renderer as it shows the control.
            PluginJob.Tree(player.Player).OfType<DDocs>().Single().GetOrCreateRenderer();
            var documents = new DirectoryInfo(Path.Combine(DependencyService.Get<IFolderManager>().GetDocumentsMatrixProfilesFolderPath(), user.Name));
            foreach (var column in new[] { 1, 4, 5, 2, 3 })
            {
                player.Container = containers.Single(c => c.Column == column);
                player.Cell = new Cell { ID = player.Container.DisplayedCellID };
                await player.SelectCell();
            }

            Assert.True(await PluginJob.Until(() => DDocsRenderer.Rtb.Text?.Trim() == "HI"));
            Assert.True(await PluginJob.Until(() => documents.Exists && documents.GetFiles("*.pdf").Any()));
            Assert.Contains(documents.GetFiles("*.docx"), file => file.Length > 0);
        }
    }
}
