using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ExtendedControls.ExtCollectionView.XForms.Control;
using Matrix.Shared.Models;
using Matrix.Shared.Utility.Descriptors;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Matrix.View.Editor;
using Matrix.View.Player;
using Matrix.View.Plugins.Jump;
using Matrix.View.Popup;
using Xamarin.Forms;
using Xunit;
using Cell = Matrix.Shared.Models.Cell;

namespace Matrix.Tests.Plugins
{
    /// <summary>
    /// The jump editors of a card's plugin page in the grid editor, pressed as a person presses them (a hidden view is not there),
    /// and the grid saved and played.
    /// </summary>
    [Collection("Process environment")]
    public class JumpEditorTests
    {
        static async Task Until(Func<bool> condition, int seconds = 40) => Assert.True(await PluginJob.Until(condition, seconds));

        /// <summary>The views on the screen: a hidden view and what it holds are not.</summary>
        static IEnumerable<Element> Shown(Element root) => root is VisualElement view && !view.IsVisible ? Enumerable.Empty<Element>()
            : new[] { root }.Concat(((IElementController)root).LogicalChildren.SelectMany(Shown));

        static IEnumerable<string> Texts(Element root) => Shown(root).OfType<Label>().Select(l => l.Text);

        static bool IsShown(Element element) => element == null || (!(element is VisualElement view) || view.IsVisible) && IsShown(element.Parent);

        /// <summary>A tap on the control shown, on the app's main thread as the platform delivers it.</summary>
        static Task Tap(Xamarin.Forms.View control)
        {
            Assert.True(IsShown(control), control.StyleId + " is hidden");
            return MatrixHost.Program.OnMainThread(() => PluginJob.Tap(control));
        }

        static IList<Xamarin.Forms.View> Items(ExtendedCollectionView list) => ((StackLayout)list.Content).Children;

        /// <summary>
        /// A folder at the place of the first row: the add button's folder (two cards) and more cards from the cards header's add
        /// button, each card, tapped in the bottom cards list, given its text; its cards, bottom first.
        /// </summary>
        static async Task<List<Cell>> Folder(GridEditorView editor, int column, params string[] texts)
        {
            await EditorTests.PressAdd(editor, column, 0, "AddCellFolderCommand");
            await Until(() => EditorTests.Place(editor, column, 0)?.HasContent == true);
            await Tap(EditorTests.Place(editor, column, 0));
            var list = editor.FindByName<ExtendedCollectionView>("BottomCardsList");
            await Until(() => Items(list).Count == 2);
            for (int i = 2; i < texts.Length; i++)
                await Tap(editor.FindByName<ReactiveLayout>("CardListOpenButton"));
            await Until(() => Items(list).Count == texts.Length);
            for (int i = 0; i < texts.Length; i++)
            {
                await Tap(Items(list)[i]);
                await Until(() => ((CellDescriptor)list.SelectedItem).AssociatedCell == Model(editor).SelectedCell);
                await MatrixHost.Program.OnMainThread(() => editor.FindByName<Editor>("CellTextEditor").Text = texts[i]);
            }
            return Items(list).Select(v => ((CellDescriptor)v.BindingContext).AssociatedCell).ToList();
        }

        static Matrix.ViewModels.GridEditorViewModel Model(GridEditorView editor) => (Matrix.ViewModels.GridEditorViewModel)editor.BindingContext;

        /// <summary>A cell at the place of the first row, selected.</summary>
        static async Task<Cell> PlainCell(GridEditorView editor, int column)
        {
            await EditorTests.AddCell(editor, column, 0);
            await Tap(EditorTests.Place(editor, column, 0));
            await Until(() => Model(editor).SelectedCellContainer?.Column == column);
            return Model(editor).SelectedCell;
        }

        /// <summary>The selected card's plugin button, the Jumps list's plugin chosen and Configure pressed: its editor.</summary>
        static async Task<T> Configure<T>(GridEditorView editor, string plugin) where T : Page
        {
            await Tap(EditorTests.Button(editor.FindByName<DPopupLayout>("CommandsPanel"), editor, "GoToPluginManagementViewCommand"));
            await Until(() => PluginJob.Top is PluginManagementView);
            var job = new PluginJob { Page = (PluginManagementView)PluginJob.Top };
            await job.Choose("Jumps", plugin);
            // The plugin page still opening drops the editor's opening: a person sees nothing open and presses Configure again.
            for (int i = 0; !(PluginJob.Top is T) && i < 5; i++)
            {
                job.Press("Configure");
                await PluginJob.Until(() => PluginJob.Top is T, 5);
            }
            return Assert.IsType<T>(PluginJob.Top);
        }

        /// <summary>Once the editor has closed, the plugin page closed with its Close button.</summary>
        static async Task Closed(Page editor)
        {
            await Until(() => PluginJob.Top != editor);
            new PluginJob { Page = (PluginManagementView)PluginJob.Top }.Press("Close");
            await Until(() => PluginJob.Top == null);
        }

        /// <summary>The grid saved with the editor's save button and played with its play button: the player, its cells loaded.</summary>
        static async Task<PlayerPlayStructure> SaveAndPlay(GridEditorView editor)
        {
            var save = editor.FindByName<ReactiveLayout>("SaveButton");
            await Tap(save);
            await Until(() => !save.IsEnabled);
            await Tap(EditorTests.Button(editor, editor, "PlayCurrentGrid"));
            await Until(() => MatrixHost.Program.ShownPage(Application.Current) is PlayerPlayStructure page && Shapes(page).Any() && Shapes(page).All(s => s.ContentManager?.CurrentControl != null));
            return (PlayerPlayStructure)MatrixHost.Program.ShownPage(Application.Current);
        }

        static IEnumerable<ShapeContainer> Shapes(PlayerPlayStructure page) => page.FindByName<Xamarin.Forms.Grid>("PlayerGrid").Children.OfType<ShapeContainer>();

        static ShapeContainer Shape(PlayerPlayStructure page, string container) => Shapes(page).Single(s => ((CellContainer)s.BindingContext).ID == container);

        /// <summary>The texts the player shows in the cell of that container.</summary>
        static IEnumerable<string> Showing(PlayerPlayStructure page, string container) => Texts(Shape(page, container));

        /// <summary>A touch on the cell of that container, as the platform reports it on the main thread: the pointer enters, presses, releases, leaves.</summary>
        static async Task Touch(PlayerPlayStructure page, string container)
        {
            var shape = Shape(page, container);
            await Until(() => !((PlayerViewModel)page.BindingContext).IsBusy);
            await MatrixHost.Program.OnMainThread(() =>
            {
                shape.OnPointerEntered();
                shape.OnPointerPressed();
                shape.OnPointerReleased();
                shape.OnPointerExited();
            });
        }

        /// <summary>A grid of a folder of three cards, one of two and a cell, made in the editor: the folders' cards; the cell selected.</summary>
        static async Task<(GridEditorView, List<Cell>, List<Cell>, Cell)> TwoFoldersAndACell()
        {
            var editor = await EditorTests.Edit(await EditorTests.OpenGridsPage(), "Grid 1");
            var three = await Folder(editor, 0, "one", "two", "three");
            var two = await Folder(editor, 1, "four", "five");
            return (editor, three, two, await PlainCell(editor, 2));
        }

        /// <summary>The item view of the editor's list that shows the item, once shown.</summary>
        static async Task<Xamarin.Forms.View> Item(Page editor, string list, Func<Xamarin.Forms.View, bool> item)
        {
            await Until(() => Items(editor.FindByName<ExtendedCollectionView>(list)).Any(item));
            return Items(editor.FindByName<ExtendedCollectionView>(list)).First(item);
        }

        static Task<Xamarin.Forms.View> FolderItem(Page editor, List<Cell> folder) => Item(editor, "CellFoldersList", v => (v.BindingContext as CellContainer)?.ID == folder[0].CellContainer_ID);

        [Fact]
        public async Task BrowseCells_OnACell_TheFoldersSecondCardsChosen_ATouchShowsThemInTheirFolders()
        {
            var (editor, three, two, cell) = await TwoFoldersAndACell();
            var browse = await Configure<BrowseCellsEditorView>(editor, "BrowseCells");
            foreach (var (folder, card) in new[] { (three, "two"), (two, "five") })
            {
                await Tap(await FolderItem(browse, folder));
                await Tap(await Item(browse, "CardsList", v => Texts(v).Contains(card)));
            }
            await Tap(browse.FindByName<ReactiveLayout>("DoneButton"));
            await Closed(browse);

            var player = await SaveAndPlay(editor);
            Assert.Contains("one", Showing(player, three[0].CellContainer_ID));
            Assert.Contains("four", Showing(player, two[0].CellContainer_ID));
            await Touch(player, cell.CellContainer_ID);
            await Until(() => Showing(player, three[0].CellContainer_ID).Contains("two") && Showing(player, two[0].CellContainer_ID).Contains("five"));
        }

        [Fact]
        public async Task BrowseToNext_OnACell_WithBothFoldersAdded_ATouchMovesEachOnOneCard()
        {
            var (editor, three, two, cell) = await TwoFoldersAndACell();
            var browse = await Configure<BrowseCellsEditorView>(editor, "BrowseCells");
            await Tap(browse.FindByName<ReactiveLayout>("BrowseToNextButton"));
            foreach (var folder in new[] { three, two })
            {
                await Tap(await FolderItem(browse, folder));
                await Tap(browse.FindByName<ReactiveLayout>("AddCellFolderButton"));
            }
            await Tap(browse.FindByName<ReactiveLayout>("DoneButton"));
            await Closed(browse);

            var player = await SaveAndPlay(editor);
            await Touch(player, cell.CellContainer_ID);
            await Until(() => Showing(player, three[0].CellContainer_ID).Contains("two") && Showing(player, two[0].CellContainer_ID).Contains("five"));
        }

        [Fact]
        public async Task JumpToCell_OnAFoldersFirstCard_ListsItsCards_TheThirdsDone_MakesATouchShowTheThird()
        {
            var editor = await EditorTests.Edit(await EditorTests.OpenGridsPage(), "Grid 1");
            var cards = await Folder(editor, 0, "one", "two", "three");
            await Tap(Items(editor.FindByName<ExtendedCollectionView>("BottomCardsList"))[0]);
            await Until(() => Model(editor).SelectedCell == cards[0]);

            var jump = await Configure<JumpToCardEditorView>(editor, "JumpToCell");
            var list = jump.FindByName<ExtendedCollectionView>("CardsList");
            await Until(() => Texts(list).Contains("two") && Texts(list).Contains("three"));
            await Tap(Items(list).Single(v => Texts(v).Contains("three")));
            await Tap((ReactiveLayout)Shown(list).Single(v => v.StyleId == "EmbeddedDoneButton"));
            await Closed(jump);

            var player = await SaveAndPlay(editor);
            var folder = cards[0].CellContainer_ID;
            Assert.Contains("one", Showing(player, folder));
            await Touch(player, folder);
            await Until(() => Showing(player, folder).Contains("three"));
        }
    }
}
