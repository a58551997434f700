using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.View.Controls;
using Matrix.View.Controls.CustomGrid;
using Matrix.View.Controls.CustomGrid.ContentControls;
using Matrix.View.Controls.CustomGrid.SelectionControls;
using Matrix.View.Editor;
using Matrix.View.Popup;
using Matrix.View.Popup.WaitingPopups;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xunit;
using Grid = Matrix.Shared.Models.Grid;
using Popup = Xamarin.CommunityToolkit.UI.Views.Popup;

namespace Matrix.Tests
{
    /// <summary>
    /// The editor's jobs, from the pages as a user signed in behind the licence check presses their controls.
    /// </summary>
    [Collection("Process environment")]
    public class EditorTests
    {
        static T Resolve<T>() => App.Container.Resolve<T>();

        /// <summary>Saves the grid with the editor's save button, goes back to the grids page and opens the grid again.</summary>
        internal static async Task<GridEditorView> SaveAndReopen(GridEditorView editor, string name)
        {
            Tap(editor.FindByName<ReactiveLayout>("SaveButton"));
            Tap(editor.FindByName<ReactiveLayout>("BackToGridsButton"));
            return await Edit(await Until(() => Shown as GridsView), name);
        }

        /// <summary>A new user (with its profile and documents folders, as the app makes them), made current, and its sets page, reached as the licensed start reaches it.</summary>
        internal static async Task<StructureSetsView> OpenSetsPage()
        {
            await HeadTests.SharedApp.Value;
            var user = await Resolve<IGenericRepository<User>>().InsertAsync(new User { ID = Guid.NewGuid().ToString(), Name = "Editor" });
            Matrix.Shared.Utility.UtilityMethods.CreateProfileFolder(user.ID);
            var folders = DependencyService.Get<Matrix.Shared.Interfaces.IFolderManager>();
            await folders.CreateFolderAsync(folders.GetDocumentsMatrixProfilesFolderPath(), user.Name);
            // As the users page does, the user changes once the last change has ended, and the sets page opens once the app has
            // changed user under its loading popup.
            Func<bool> changed = () => !PopupNavigation.Instance.PopupStack.OfType<LoadingPopup>().Any() && Matrix.Shared.ViewModels.AppViewModel.App.ChangeUserBrowserDataTask.IsCompleted;
            await Until(changed);
            await Resolve<ICurrentStateService>().SetCurrentUser(user);
            await Until(changed);
            await Resolve<INavigationService>().NavigateTo<StructureSetsView>(() => StructureSetsView.CreateInstance(user.ID), null);
            return await Until(() => Shown as StructureSetsView);
        }

        static Page Shown => Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();

        /// <summary>Waits for the app's asynchronous work (commands run as async void) to give a value.</summary>
        static async Task<T> Until<T>(Func<T> value, int seconds = 40) where T : class
        {
            for (int i = 0; i < seconds * 20; i++)
            {
                if (value() is T result) return result;
                await Task.Delay(50);
            }
            throw new TimeoutException();
        }

        static Task Until(Func<bool> condition, int seconds = 40) => Until(() => condition() ? "" : null, seconds);

        static IEnumerable<Element> Tree(Element root) => SettingsTests.Tree(root);

        static ICommand Command(BindableObject page, string name) =>
            (ICommand)page.BindingContext.GetType().GetProperty(name).GetValue(page.BindingContext);

        /// <summary>The button in the tree that runs the view model's command of that name.</summary>
        internal static ReactiveLayout Button(Element root, BindableObject page, string command) =>
            Tree(root).OfType<ReactiveLayout>().First(b => b.TapCommand == Command(page, command));

        /// <summary>The button in the tree whose tap the page's handler of that name answers.</summary>
        internal static ReactiveLayout Handled(Element root, string handler) =>
            Tree(root).OfType<ReactiveLayout>().First(b => (typeof(ReactiveLayout).GetField("Tapped", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(b) as Delegate)?.GetInvocationList().Any(d => d.Method.Name == handler) == true);

        /// <summary>A tap, as the platform delivers it to an enabled view's tap recognizer.</summary>
        static void Tap(Xamarin.Forms.View view)
        {
            Assert.True(view.IsEnabled, view.StyleId + " is disabled");
            view.GestureRecognizers.OfType<TapGestureRecognizer>().First(g => g.NumberOfTapsRequired == 1).SendTapped(view);
        }

        /// <summary>
        /// The toolkit popup of that type shown over the page: a popup follows its host page's size, so it is among the
        /// page's size listeners while it is open.
        /// </summary>
        internal static Task<T> Popup<T>(Page page, int seconds = 20) where T : Popup => Until(() =>
            (typeof(VisualElement).GetField(nameof(VisualElement.SizeChanged), BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page) as Delegate)
                ?.GetInvocationList().Select(d => d.Target).OfType<T>().LastOrDefault(p => !p.Result.IsCompleted), seconds);

        /// <summary>The item view the list shows for the item.</summary>
        internal static Xamarin.Forms.View Item(SfListView list, Func<object, bool> item) =>
            Tree(list).OfType<Xamarin.Forms.View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && item(v.BindingContext));

        static IEnumerable<string> Texts(Element root) => Tree(root).OfType<Label>().Select(l => l.Text);

        internal static async Task AddSet(StructureSetsView page, string name)
        {
            Tap(page.FindByName<ReactiveLayout>("AddStructureSetButton"));
            var popup = await Popup<AddStructureSetPopup>(page);
            popup.FindByName<Entry>("NameTextBox").Text = name;
            Tap(popup.FindByName<ReactiveLayout>("DoneButton"));
            await Until(() => Texts(page.FindByName<SfListView>("StructureSetsList")).Contains(name));
        }

        static async Task<StructureSet> SetNamed(string userID, string name) =>
            (await Resolve<IGenericRepository<StructureSet>>().SearchAsync(s => s.User_ID == userID && s.Name == name)).SingleOrDefault();

        /// <summary>A new set's grids page, or that of the set called Set on the sets page given, reached through the set card's grids button.</summary>
        internal static async Task<GridsView> OpenGridsPage(StructureSetsView sets = null)
        {
            if (sets == null) await AddSet(sets = await OpenSetsPage(), "Set");
            var list = sets.FindByName<SfListView>("StructureSetsList");
            await Until(() => Texts(list).Contains("Set"));
            Tap(Item(list, item => (item as StructureSet)?.Name == "Set"));
            Tap(Button(list, sets, "GoToGridsViewCommand"));
            return await Until(() => Shown as GridsView);
        }

        /// <summary>Selects the grid's card on the grids page, once listed, and presses its button that runs the command.</summary>
        internal static async Task<Grid> Press(GridsView grids, string name, string command)
        {
            var list = grids.FindByName<SfListView>("GridsList");
            await Until(() => Texts(list).Contains(name));
            var card = Item(list, item => (item as Grid)?.Name == name);
            Tap(card);
            Tap(Button(list, grids, command));
            return (Grid)card.BindingContext;
        }

        /// <summary>Selects the grid's card on the grids page, once listed, and presses its edit button.</summary>
        internal static async Task<GridEditorView> Edit(GridsView grids, string name)
        {
            var grid = await Press(grids, name, "EditSelectedGridCommand");
            var editor = await Until(() => Shown as GridEditorView);
            // Until the editor works on this grid, it shows the one it edited before.
            await Until(() => (Value(editor.BindingContext, "WorkingGrid") as Grid)?.ID == grid.ID);
            await Until(() => editor.FindByName<Label>("PageTitle").Text == name);
            // The loading popup closes once the grid is loaded.
            await Until(() => !PopupNavigation.Instance.PopupStack.OfType<LoadingPopup>().Any());
            return editor;
        }

        [Fact]
        public async Task GridsPage_AddsAGrid_AndOpensItInTheEditor()
        {
            var grids = await OpenGridsPage();
            var list = grids.FindByName<SfListView>("GridsList");
            await Until(() => Texts(list).Contains("Grid 1"));

            Tap(grids.FindByName<ReactiveLayout>("AddGridButton"));
            var popup = await Popup<AddGridPopup>(grids);
            popup.FindByName<Entry>("NameTextBox").Text = "Words";
            // The rows stepper's + keeps its dark text while the pointer is over it and presses it.
            var plus = Tree(popup).OfType<DStepper>().Single(s => s.GetBinding(DStepper.ValueProperty) is Binding b && b.Path == "Rows").FindByName<ReactiveLayout>("incrementButton");
            plus.MouseEnter();
            Assert.Equal(Color.DarkSlateGray, plus.CurrentTextColor);
            plus.ReactiveLayoutPressed();
            Assert.Equal(Color.DarkSlateGray, plus.CurrentTextColor);
            plus.ReactiveLayoutReleased();
            plus.MouseExit();
            Tap(popup.FindByName<ReactiveLayout>("DoneReactiveLayout"));
            await Until(() => Texts(list).Contains("Words"));

            var editor = await Edit(grids, "Words");
            // The editor shows the new grid's 5 by 5 places (4 rows and the one the + added).
            await Until(() => Tree(editor.FindByName<CustomGrid>("CustomGrid")).OfType<CustomGridCell>().Count() == 5 * 5);
        }

        [Fact]
        public async Task GridsPage_WithTwoGridsChosen_DeletesTheGridWhoseDeleteButtonIsPressed()
        {
            var grids = await OpenGridsPage();
            var list = grids.FindByName<SfListView>("GridsList");
            Tap(grids.FindByName<ReactiveLayout>("AddGridButton"));
            var popup = await Popup<AddGridPopup>(grids);
            popup.FindByName<Entry>("NameTextBox").Text = "Words";
            Tap(popup.FindByName<ReactiveLayout>("DoneReactiveLayout"));
            await Until(() => Texts(list).Contains("Words"));

            // The new grid is chosen; the menu button lets several cards be chosen, and Grid 1, chosen next, is the page's chosen grid.
            Tap(Handled(grids, "ManageListItems"));
            var words = (Grid)Item(list, item => (item as Grid)?.Name == "Words").BindingContext;
            Tap(Item(list, item => (item as Grid)?.Name == "Grid 1"));
            Assert.Equal(2, list.SelectedItems.Count);
            Tap(Tree(list).OfType<ReactiveLayout>().First(b => b.TapCommand == Command(grids, "DeleteCommand") && b.TapCommandParameter == words));
            // The red delete button's text turns white, as the button says, while the pointer is over it and presses it.
            var delete = Handled(await Popup<DeleteEntityPopup>(grids), "deleteTapped");
            delete.MouseEnter();
            Assert.Equal(Color.White, delete.CurrentTextColor);
            delete.ReactiveLayoutPressed();
            Assert.Equal(Color.White, delete.CurrentTextColor);
            delete.ReactiveLayoutReleased();
            Tap(delete);
            await Until(() => !Texts(list).Contains("Words"));
            Assert.Contains("Grid 1", Texts(list));
            Assert.Null(await Resolve<IGenericRepository<Grid>>().GetByIdAsync(words.ID));
        }

        [Fact]
        public async Task GridsOptionsPopup_ShowsATextOnEveryButton_AndTheEditorsUndoItsText()
        {
            var grids = await OpenGridsPage();
            await Press(grids, "Grid 1", "ShowEntityOptionsMatrixPopupCommand");
            var popup = await Popup<EntityOptionsMatrixPopup>(grids);
            Assert.All(Tree(popup).OfType<ReactiveLayout>(), b => Assert.Contains(Texts(b), t => !string.IsNullOrEmpty(t)));
            Tap(popup.FindByName<ReactiveLayout>("CloseReactiveLayout"));
            var editor = await Edit(grids, "Grid 1");
            Assert.Contains("Undo", Texts(editor.FindByName<ReactiveLayout>("UndoButton")));
        }

        [Fact]
        public async Task Editor_RightMenusHelpButton_OpensTheHelpPageInTheBrowser()
        {
            var editor = await Edit(await OpenGridsPage(), "Grid 1");
            var browser = AppWithConsole.NewRecorder();
            Environment.SetEnvironmentVariable("BROWSER", browser);
            try
            {
                Tap(editor.FindByName<ReactiveLayout>("OpenRightMenu"));
                Tap(Button(editor.FindByName<DPopupView>("FreePopups"), editor, "OpenInfoAndHelp"));
                await Until(() => File.Exists(browser + ".log") && File.ReadAllText(browser + ".log").EndsWith("\n"));
                Assert.Equal("https://www.assistive-vendor.example/en/contact-us/\n", File.ReadAllText(browser + ".log"));
            }
            finally { Environment.SetEnvironmentVariable("BROWSER", null); }
        }

        [Fact]
        public async Task Editor_RightMenu_OpenedAgainWhileItCloses_StaysShown()
        {
            var editor = await Edit(await OpenGridsPage(), "Grid 1");
            var menu = editor.FindByName<DPopupView>("FreePopups");
            await PressAndWait(editor.FindByName<ReactiveLayout>("OpenRightMenu"), menu, true);
            // A tap beside the menu closes it; the menu button, pressed again at once, opens it before the closing has ended.
            Tap(menu.FindByName<BoxView>("ShadowField"));
            await PressAndWait(editor.FindByName<ReactiveLayout>("OpenRightMenu"), menu, true);
            await Task.Delay(4 * (int)menu.AnimationSpeed);
            Assert.True(menu.IsOpen && menu.IsVisible && !menu.InputTransparent);
        }

        static object Value(object item, string property) => item?.GetType().GetProperty(property)?.GetValue(item);

        /// <summary>The place of the editor's grid at that column and row.</summary>
        internal static CustomGridCell Place(GridEditorView editor, int column, int row) =>
            Tree(editor.FindByName<CustomGrid>("CustomGrid")).OfType<CustomGridCell>().OrderByDescending(c => c.HasContent).FirstOrDefault(c => c.Column == column && c.Row == row);

        /// <summary>Selects the empty place, once the editor shows it, and presses the add button's button that runs the command.</summary>
        internal static async Task PressAdd(GridEditorView editor, int column, int row, string command)
        {
            // The add button is enabled once the place's selection has reached the view model; a selection the grid's loading
            // cleared meanwhile leaves it off, and a person taps the place again.
            var add = editor.FindByName<ReactiveLayout>("AddButton");
            for (int i = 0; i == 0 || i < 4 && !add.IsEnabled; i++)
            {
                Tap(await Until(() => Place(editor, column, row) is CustomGridCell place && !place.HasContent ? place : null));
                await Until(() => add.IsEnabled ? "" : null, 5).ContinueWith(t => { });
            }
            Tap(add);
            Tap(Button(editor.FindByName<DPopupView>("UpButtonsBarPopups"), editor, command));
        }

        /// <summary>Adds a cell (text and image, else the control named) at the place, through the add button's popup and the content types popup.</summary>
        internal static async Task AddCell(GridEditorView editor, int column, int row, string control = "TextImage")
        {
            await PressAdd(editor, column, row, "AddCellContainerCommand");
            var types = await Popup<Matrix.View.Popup.GridEditorView.ContentTypesPopup>(editor);
            Tap(Item(types.FindByName<SfListView>("IControlsListView"), item => (string)Value(item, "Key") == control));
            Tap(types.FindByName<ReactiveLayout>("DoneReactiveLayout"));
            await Until(() => Place(editor, column, row)?.HasContent == true);
        }

        [Fact]
        public async Task Editor_AddsTwoCells_GivesThemTextColourAndImage_UndoesRedoes_SavesAndReopens_AndRemovesTheImage()
        {
            var grids = await OpenGridsPage();
            var editor = await Edit(grids, "Grid 1");
            await Until(() => Tree(editor.FindByName<CustomGrid>("CustomGrid")).OfType<CustomGridCell>().Count() == 15 * 10);

            await AddCell(editor, 0, 0);
            await AddCell(editor, 1, 0);

            var picture = Path.Combine(Directory.CreateTempSubdirectory().FullName, "sun.png");
            using (var bitmap = new SKBitmap(8, 8))
            using (var file = File.Create(picture))
            {
                bitmap.Erase(SKColors.Yellow);
                SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).SaveTo(file);
            }
            await Fill(editor, 0, 0, "yes", picture, "Green");
            await Fill(editor, 1, 0, "no", picture, "Orange");
            Assert.Contains("yes", Texts(Place(editor, 0, 0)));
            Assert.Contains("no", Texts(Place(editor, 1, 0)));
            Assert.NotNull(Picture(editor, 0, 0));
            Assert.NotNull(Picture(editor, 1, 0));
            Assert.Equal(Green, Colour(editor, 0, 0));
            Assert.Equal(Orange, Colour(editor, 1, 0));

            // What is undone and redone reaches the screen after the tap.
            Tap(editor.FindByName<ReactiveLayout>("UndoButton"));
            await Until(() => Colour(editor, 1, 0) == Color.White);
            Assert.Contains("no", Texts(Place(editor, 1, 0)));
            Tap(editor.FindByName<ReactiveLayout>("RedoButton"));
            await Until(() => Colour(editor, 1, 0) == Orange);

            editor = await SaveAndReopen(editor, "Grid 1");
            await Until(() => Place(editor, 1, 0) is CustomGridCell place && Texts(place).Contains("no"));
            Assert.Contains("yes", Texts(Place(editor, 0, 0)));
            Assert.Equal(Green, Colour(editor, 0, 0));
            Assert.Equal(Orange, Colour(editor, 1, 0));
            Assert.NotNull(Picture(editor, 0, 0));

            Tap(Place(editor, 0, 0));
            Tap(editor.FindByName<ReactiveLayout>("RemoveImageButton"));
            await Until(() => Picture(editor, 0, 0) == null);
            Assert.NotNull(Picture(editor, 1, 0));
        }

        /// <summary>The grid's places: column, row, spans and whether a cell is there.</summary>
        static List<(int, int, int, int, bool)> Places(GridEditorView editor) =>
            Tree(editor.FindByName<CustomGrid>("CustomGrid")).OfType<CustomGridCell>().Select(c => (c.Column, c.Row, c.ColumnSpan, c.RowSpan, c.HasContent)).OrderBy(p => p).ToList();

        [Fact]
        public async Task Editor_AColumnInsertedLeftOfTheFirstColumn_IsUndone_AndTheGridIsAsBefore()
        {
            var editor = await Edit(await OpenGridsPage(), "Grid 1");
            await AddCell(editor, 0, 0);
            await AddCell(editor, 1, 0);
            var grid = editor.FindByName<CustomGrid>("CustomGrid");
            var (columns, before) = (grid.ColumnsRequest, Places(editor));

            Tap(Place(editor, 0, 0));
            Tap(editor.FindByName<ReactiveLayout>("InsertButton"));
            Tap(Tree(editor.FindByName<DPopupView>("UpButtonsBarPopups")).OfType<ReactiveLayout>().First(b => b.TapCommand == grid.AddColumnCommand && (string)b.TapCommandParameter == "Left"));
            await Until(() => Place(editor, 2, 0)?.HasContent == true);

            Tap(editor.FindByName<ReactiveLayout>("UndoButton"));
            await Until(() => Place(editor, 0, 0)?.HasContent == true && Place(editor, 1, 0)?.HasContent == true);
            Assert.Equal(columns, grid.ColumnsRequest);
            Assert.Equal(before, Places(editor));
        }

        [Fact]
        public async Task AppearancePanel_BoldTicked_MakesTheSelectedCellsTextBold()
        {
            var editor = await Edit(await OpenGridsPage(), "Grid 1");
            await AddCell(editor, 0, 0);
            Tap(Place(editor, 0, 0));
            editor.FindByName<Editor>("CellTextEditor").Text = "yes";
            var bold = Tree(editor.FindByName<StackLayout>("TextImageAppearanceOptions")).OfType<DCheckBox>().First(b => b.EmbeddedText == "B");
            Tap(bold.FindByName<ThicknedFrame>("CheckBox"));
            await Until(() => Tree(Place(editor, 0, 0)).OfType<Label>().Any(l => l.Text == "yes" && l.FontAttributes == FontAttributes.Bold));
        }

        /// <summary>A card dragged onto another and dropped there, as the platform raises it on the cards' drag and drop recognizers.</summary>
        static async Task Drag(Xamarin.Forms.View card, Xamarin.Forms.View onto)
        {
            object Send(GestureRecognizer recognizer, string name, object args) =>
                recognizer.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(recognizer, new[] { args });
            var drop = onto.GestureRecognizers.OfType<DropGestureRecognizer>().Single();
            var data = ((DragStartingEventArgs)Send(card.GestureRecognizers.OfType<DragGestureRecognizer>().Single(), "SendDragStarting", card)).Data;
            Send(drop, "SendDragOver", new DragEventArgs(data));
            await (Task)Send(drop, "SendDrop", new Xamarin.Forms.DropEventArgs(data.View));
        }

        /// <summary>The cells of the container at the place, bottom layer first, as the editor's bottom cards list shows them.</summary>
        static async Task<List<Xamarin.Forms.View>> Cards(GridEditorView editor, int column, int row)
        {
            Tap(Place(editor, column, row));
            var cards = (StackLayout)editor.FindByName<ExtendedControls.ExtCollectionView.XForms.Control.ExtendedCollectionView>("BottomCardsList").Content;
            await Until(() => cards.Children.Count == 2);
            return cards.Children.ToList();
        }

        static string CellOf(Xamarin.Forms.View card) => ((Matrix.Shared.Utility.Descriptors.CellDescriptor)card.BindingContext).AssociatedCell.ID;

        [Fact]
        public Task BottomCards_ACardDroppedOnTheOther_SwapsTheLayersOfAFoldersTwoCells_SavedAndReopened() => SwapLayers(async editor =>
        {
            // A folder: a container of two cells, one over the other.
            await PressAdd(editor, 0, 0, "AddCellFolderCommand");
            await Until(() => Place(editor, 0, 0)?.HasContent == true);
        });

        [Fact]
        public Task BottomCards_ATextCellGivenASecondCellByTheCardsHeadersAddButton_HasItsLayersSwapped_SavedAndReopened() => SwapLayers(async editor =>
        {
            await AddCell(editor, 0, 0);
            Tap(Place(editor, 0, 0));
            Tap(editor.FindByName<ReactiveLayout>("CardListOpenButton"));
            await Until(() => editor.FindByName<Label>("CellsInsideFolderBadge").Text == "2" && editor.FindByName<DBackdropView>("CellFolderPanel").IsOpen);
        });

        /// <summary>A container of two cells made at the editor's first place; the bottom card dropped on the top one, saved and reopened.</summary>
        static async Task SwapLayers(Func<GridEditorView, Task> make)
        {
            var editor = await Edit(await OpenGridsPage(), "Grid 1");
            await make(editor);
            var cards = await Cards(editor, 0, 0);
            var (bottom, top) = (CellOf(cards[0]), CellOf(cards[1]));

            await Drag(cards[0], cards[1]);
            await Until(() => ((Matrix.ViewModels.GridEditorViewModel)editor.BindingContext).CellDescriptors.Select(d => d.AssociatedCell.ID).SequenceEqual(new[] { top, bottom }));

            editor = await SaveAndReopen(editor, "Grid 1");
            Assert.Equal(new[] { top, bottom }, (await Cards(editor, 0, 0)).Select(CellOf));
        }

        [Fact]
        public async Task Editor_ASpecialControlWithTwoCardsOverIt_SavedAndReopened_IsNotOfferedForAnotherPlace()
        {
            var editor = await Edit(await OpenGridsPage(), "Grid 1");
            await AddCell(editor, 0, 0, "DDocs");
            Tap(Place(editor, 0, 0));
            foreach (var count in new[] { "2", "3" })
            {
                Tap(editor.FindByName<ReactiveLayout>("CardListOpenButton"));
                await Until(() => editor.FindByName<Label>("CellsInsideFolderBadge").Text == count);
            }
            var shown = Value(editor.BindingContext, "CellContainerDescriptors");
            editor = await SaveAndReopen(editor, "Grid 1");
            // The grid is loaded again once the editor has made its containers' descriptors anew.
            await Until(() => Value(editor.BindingContext, "CellContainerDescriptors") is IEnumerable<object> loaded && loaded != shown && loaded.Any());

            await PressAdd(editor, 1, 0, "AddCellContainerCommand");
            var types = await Popup<Matrix.View.Popup.GridEditorView.ContentTypesPopup>(editor);
            var docs = Item(types.FindByName<SfListView>("IControlsListView"), item => (string)Value(item, "Key") == "DDocs").BindingContext;
            Tap(types.FindByName<ReactiveLayout>("CancelReactiveLayout"));
            Assert.False((bool)Value(docs, "IsEnabled"));
        }

        /// <summary>The view's place on the page: its place in each of its parents, added up.</summary>
        static Point OnPage(VisualElement view) =>
            view.Parent is VisualElement parent ? OnPage(parent).Offset(view.X, view.Y) : new Point(view.X, view.Y);

        /// <summary>
        /// The pointer pressed in the middle of the selection's central area or handle, moved by the step and released, as the head's
        /// grid renderer hands it on: the area or handle takes it first, then the grid, at the pointer's place on the page. The grid
        /// is laid out again between the move and the release, once the moved cell shows it.
        /// </summary>
        static async Task Pull(CustomGrid grid, Xamarin.Forms.View pressed, CustomGridCell cell, Size step)
        {
            var middle = new Point(pressed.Width / 2, pressed.Height / 2);
            var start = OnPage(pressed).Offset(middle.X, middle.Y);
            var end = start.Offset(step.Width, step.Height);
            var (area, handle) = (pressed as CentralArea, pressed as Handle);
            grid.PointerAbsoluteCoordinates = start;
            area?.OnPointerPressed(start, middle);
            handle?.OnHandlePressed(start, middle);
            grid.OnPointerPressed();
            var before = cell.Bounds;
            grid.PointerAbsoluteCoordinates = end;
            area?.OnPointerMoved(end, middle);
            handle?.OnHandleMoved(end, middle);
            grid.OnPointerMoved();
            await Until(() => cell.Bounds != before);
            area?.OnPointerReleased();
            handle?.OnHandleReleased(end, middle);
            grid.OnPointerReleased();
        }

        [Fact]
        public async Task Grid_ASavedCellDraggedTwoPlacesOnAndPulledByItsCorner_IsSavedAndReopenedAtItsNewPlaceAndSize()
        {
            var editor = await Edit(await OpenGridsPage(), "Grid 1");
            await AddCell(editor, 0, 0);
            editor = await SaveAndReopen(editor, "Grid 1");
            var grid = editor.FindByName<CustomGrid>("CustomGrid");
            var cell = await Until(() => Place(editor, 0, 0) is CustomGridCell c && c.HasContent ? c : null);
            var place = new Size(Place(editor, 1, 0).X - cell.X, Place(editor, 0, 1).Y - cell.Y);
            Tap(cell);
            Func<SelectionBorder> border = () => Tree(grid).OfType<SelectionBorder>().FirstOrDefault();
            await Pull(grid, (await Until(border)).CentralArea, cell, new Size(place.Width * 2, place.Height * 2));
            await Until(() => cell.Column == 2 && cell.Row == 2);
            await Pull(grid, (await Until(border)).Handles.Single(h => h.AutomationId == "BottomRightHandle"), cell, new Size(place.Width / 2 + 1, place.Height / 2 + 1));
            await Until(() => cell.ColumnSpan == 2 && cell.RowSpan == 2);

            editor = await SaveAndReopen(editor, "Grid 1");
            var reopened = await Until(() => Place(editor, 2, 2) is CustomGridCell c && c.HasContent ? c : null);
            Assert.Equal((2, 2), (reopened.ColumnSpan, reopened.RowSpan));
            Assert.Single(Tree(editor.FindByName<CustomGrid>("CustomGrid")).OfType<CustomGridCell>(), c => c.HasContent);
        }

        static readonly Color Green = Color.FromHex("41A85F"), Orange = Color.FromHex("F37934");

        /// <summary>The background colour the cell at the place is drawn with.</summary>
        static Color Colour(GridEditorView editor, int column, int row) =>
            ((SolidColorBrush)Tree(Place(editor, column, row)).OfType<Xamarin.Forms.Shapes.Rectangle>().First().Fill).Color;

        /// <summary>The picture file the cell at the place shows, if any.</summary>
        internal static string Picture(GridEditorView editor, int column, int row) =>
            Tree(Place(editor, column, row)).OfType<Image>().Select(i => (i.Source as FileImageSource)?.File).FirstOrDefault(File.Exists);

        /// <summary>The selected cell's background colour button, in the appearance panel.</summary>
        static ReactiveLayout BackgroundButton(GridEditorView editor) =>
            Tree(editor.FindByName<StackLayout>("TextImageAppearanceOptions")).OfType<ReactiveLayout>().First(b => b.StyleId == "CellBackgroundColorButton");

        /// <summary>
        /// Selects the cell at the place, writes its text, gives it the picture chosen from the device in the image popup,
        /// and picks its background colour.
        /// </summary>
        static async Task Fill(GridEditorView editor, int column, int row, string text, string picture, string colour)
        {
            Tap(Place(editor, column, row));
            editor.FindByName<Editor>("CellTextEditor").Text = text;

            // As a person does, the image button is pressed once the popup last asked for has appeared.
            await Until(() => SettingsTests.Idle);
            Tap(editor.FindByName<ReactiveLayout>("AddImageButton"));
            var images = await Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() as ChooseImagePopup);
            Tap(Item(images.FindByName<SfListView>("ModesList"), mode => (string)Value(mode, "Text") == "ImageFromDevice"));
            Environment.SetEnvironmentVariable("PICK_FILE", picture);
            try
            {
                Tap(images.FindByName<ReactiveLayout>("ImageFromDeviceButton"));
                // The popup closes once the picture is stored.
                await Until(() => !PopupNavigation.Instance.PopupStack.Contains(images));
            }
            finally { Environment.SetEnvironmentVariable("PICK_FILE", null); }

            Tap(BackgroundButton(editor));
            var colours = Tree(editor.FindByName<DSolidColorPicker>("CellBackgroundColorPicker")).OfType<SfListView>().First();
            Tap(Item(colours, item => (string)Value(item, "ItemColorName") == colour));
            // A person goes on once the cell shows its colour.
            await Until(() => Colour(editor, column, row) != Color.White);
        }

        /// <summary>Presses the view and waits for the popup view it opens (or closes) to have ended its animation, as a person waits to see it.</summary>
        static async Task PressAndWait(Xamarin.Forms.View view, DPopupView popup, bool opens)
        {
            var ended = new TaskCompletionSource<bool>();
            DPopupView.OpenClosedDelegate end = (s, e) => ended.TrySetResult(true);
            if (opens) popup.Opened += end; else popup.Closed += end;
            Tap(view);
            await ended.Task.WaitAsync(TimeSpan.FromSeconds(20));
            popup.Opened -= end;
            popup.Closed -= end;
        }

        /// <summary>Picks the colour in the style popup's colour picker opened from the button, then closes the picker by tapping beside it.</summary>
        static async Task PickColour(Matrix.View.Popup.GridEditorView.EditCellStylePopup popup, string button, string colour)
        {
            var picker = popup.FindByName<DPopupView>("ColorPickerPopup");
            await PressAndWait(popup.FindByName<ReactiveLayout>(button), picker, true);
            Tap(Item(Tree(popup.FindByName<DSolidColorPicker>("ColorPicker")).OfType<SfListView>().First(), item => (string)Value(item, "ItemColorName") == colour));
            await PressAndWait(picker.FindByName<BoxView>("ShadowField"), picker, false);
        }

        [Fact]
        public async Task CellStyle_MadeWithPickedColoursFontAndShape_IsListedStoredAndApplied_ThenEdited_AndCancelLeavesTheList_TheEditKeptOnReopening()
        {
            var editor = await Edit(await OpenGridsPage(), "Grid 1");
            await AddCell(editor, 0, 0);
            await AddCell(editor, 1, 0);
            var model = (Matrix.ViewModels.GridEditorViewModel)editor.BindingContext;
            Tap(Place(editor, 0, 0));
            await Until(() => editor.FindByName<StackLayout>("StyleOptions").IsVisible);
            Tap(editor.FindByName<ReactiveLayout>("NewStyleButton"));
            var popup = await Popup<Matrix.View.Popup.GridEditorView.EditCellStylePopup>(editor);
            popup.FindByName<Entry>("NameTextBox").Text = "Warm";
            await PickColour(popup, "CellBackgroundColorButton", "Green");
            await PickColour(popup, "TextColorButton", "Orange");
            Tree(popup.FindByName<Syncfusion.XForms.ComboBox.SfComboBox>("FontList")).OfType<Picker>().Single().SelectedItem = "Verdana";
            Tap(Item(popup.FindByName<ShapesList>("ShapesList"), item => (string)Value(item, "Name") == "Circle"));
            Tap(popup.FindByName<ReactiveLayout>("DoneReactiveLayout"));

            var userID = Resolve<ICurrentStateService>().CurrentUser.ID;
            CellStyle stored = null;
            for (int i = 0; (stored = (await Resolve<Matrix.Shared.Interfaces.Services.Core.IStyleService>().GetAllByUserId(userID)).FirstOrDefault(s => s.Name == "Warm")) == null && i < 800; i++) await Task.Delay(50);
            Assert.Equal((Green.ToHex(), Orange.ToHex(), "Verdana", Matrix.Shared.Models.Style.Shape.Circle), (stored.BackgroundColor, stored.TextColor, stored.FontFamily, stored.SelectedShape));

            // The style list, opened from the style button, lists it; a tap on it applies it to the selected cell.
            Tap(Place(editor, 1, 0));
            await PressAndWait(editor.FindByName<ReactiveLayout>("StylePreview"), editor.FindByName<DPopupView>("LateralPanelsPopups"), true);
            var styles = Tree(editor.FindByName<DPopupView>("LateralPanelsPopups")).OfType<SfListView>().Single(l => l.ItemsSource == model.UserCellStyles);
            Assert.Contains("Warm", Texts(styles));
            Tap(Item(styles, item => (item as CellStyle)?.Name == "Warm"));
            await Until(() => Tree(Place(editor, 1, 0)).OfType<Xamarin.Forms.Shapes.Shape>().Any(shape => (shape.Fill as SolidColorBrush)?.Color == Green));

            // The applied style edited: its popup shows its values; the list holds the edited style in its place.
            var names = model.UserCellStyles.Select(s => s.Name).ToList();
            Tap(editor.FindByName<ReactiveLayout>("EditStyleButton"));
            popup = await Popup<Matrix.View.Popup.GridEditorView.EditCellStylePopup>(editor);
            Assert.Equal("Verdana", popup.FindByName<Syncfusion.XForms.ComboBox.SfComboBox>("FontList").SelectedItem);
            Assert.Equal("Warm", popup.FindByName<Entry>("NameTextBox").Text);
            popup.FindByName<Entry>("NameTextBox").Text = "Warmer";
            await PickColour(popup, "CellBackgroundColorButton", "Orange");
            Tap(popup.FindByName<ReactiveLayout>("DoneReactiveLayout"));
            names[names.IndexOf("Warm")] = "Warmer";
            await Until(() => model.UserCellStyles.Select(s => s.Name).SequenceEqual(names));
            var warmer = model.UserCellStyles.Single(s => s.Name == "Warmer");
            Assert.Equal((Orange.ToHex(), Orange.ToHex(), Matrix.Shared.Models.Style.Shape.Circle), (warmer.BackgroundColor, warmer.TextColor, warmer.SelectedShape));

            // A new style cancelled leaves the list as it was.
            Tap(editor.FindByName<ReactiveLayout>("NewStyleButton"));
            popup = await Popup<Matrix.View.Popup.GridEditorView.EditCellStylePopup>(editor);
            popup.FindByName<Entry>("NameTextBox").Text = "Cold";
            Tap(popup.FindByName<ReactiveLayout>("CancelReactiveLayout"));
            await Until(() => popup.Result.IsCompleted);
            Assert.Equal(names, model.UserCellStyles.Select(s => s.Name));

            // Left and opened again, the editor lists the style as edited.
            var shown = model.UserCellStyles;
            editor = await SaveAndReopen(editor, "Grid 1");
            model = (Matrix.ViewModels.GridEditorViewModel)editor.BindingContext;
            await Until(() => model.UserCellStyles != null && model.UserCellStyles != shown);
            Assert.Equal(new[] { ("Warmer", Orange.ToHex(), Orange.ToHex(), "Verdana", Matrix.Shared.Models.Style.Shape.Circle) },
                model.UserCellStyles.Where(s => s.Name?.StartsWith("Warm") == true).Select(s => (s.Name, s.BackgroundColor, s.TextColor, s.FontFamily, s.SelectedShape)));
        }

        [Fact]
        public async Task OnAHomeWithoutTheUsersFolders_AUserMadeOnTheUsersPageGetsMediaFolders_RenamedTheyCarryItsName_DeletedNoneIsLeft_AndAnExportedSetLandsInDocuments()
        {
            await HeadTests.SharedApp.Value;
            // The app has been started before: no first-installation downloads.
            typeof(Matrix.Shared.ViewModels.AppViewModel).GetProperty("FirstInstallation").SetValue(Matrix.Shared.ViewModels.AppViewModel.App, false);
            await Resolve<INavigationService>().NavigateTo(() => new ChooseUserView());
            var users = await Until(() => Shown as ChooseUserView);
            var name = "Home" + Guid.NewGuid().ToString("N");
            Tap(Tree(users).OfType<ReactiveLayout>().First(b => b.IsVisible && b.TapCommandsList.Any(c => c.Command == Command(users, "AddCommand"))));
            var add = await Popup<AddEditUserPopup>(users);
            add.FindByName<Entry>("NameEntry").Text = name;
            Tap(Handled(add, "ReactiveLayout_Tapped"));
            // The new user is chosen: the app loads the user's data under its popups.
            await Until(() => Resolve<ICurrentStateService>().CurrentUser?.Name == name && !PopupNavigation.Instance.PopupStack.Any() && SettingsTests.Idle, 60);
            // The user's folders, in the user's home, and its profile folder with its custom symbols.
            string Home(Environment.SpecialFolder folder) => Environment.GetFolderPath(folder, Environment.SpecialFolderOption.DoNotVerify);
            var libraries = new[] { Environment.SpecialFolder.MyDocuments, Environment.SpecialFolder.MyPictures, Environment.SpecialFolder.MyVideos, Environment.SpecialFolder.MyMusic };
            bool UsersFolders(string user) => libraries.All(folder => Directory.Exists(Path.Combine(Home(folder), "Matrix", "Profiles", user)));
            Assert.True(UsersFolders(name));
            var user = Resolve<ICurrentStateService>().CurrentUser;
            var profiles = Path.Combine(Matrix.Shared.ViewModels.AppViewModel.Folder, "Profiles");
            Assert.True(Directory.Exists(Path.Combine(profiles, user.ID, "CustomSymbols")));

            // Renamed with the edit button of its card and cancelled, it keeps its name, shown and held.
            Tap(Button(SettingsTests.Card(users, user), users, "EditCommand"));
            var cancelled = await Popup<AddEditUserPopup>(users);
            cancelled.FindByName<Entry>("NameEntry").Text = "Cancelled" + name;
            Tap(Handled(cancelled, "CancelButtonTapped"));
            await Until(() => cancelled.Result.IsCompleted);
            Assert.Equal(name, user.Name);
            Assert.Contains(Tree(SettingsTests.Card(users, user)), e => e is Label label && label.Text == name);

            // Renamed with the edit button of its card, its folders carry the new name.
            Tap(Button(SettingsTests.Card(users, user), users, "EditCommand"));
            var edit = await Popup<AddEditUserPopup>(users);
            edit.FindByName<Entry>("NameEntry").Text = "Renamed" + name;
            Tap(Handled(edit, "ReactiveLayout_Tapped"));
            await Until(() => UsersFolders("Renamed" + name) && !libraries.Any(folder => Directory.Exists(Path.Combine(Home(folder), "Matrix", "Profiles", name))));
            // Deleted with its card's delete button, none of its folders is left.
            Tap(Button(SettingsTests.Card(users, user), users, "DeleteCommand"));
            Tap(Handled(await Popup<DeleteEntityPopup>(users), "deleteTapped"));
            await Until(() => !Directory.EnumerateFileSystemEntries(profiles, user.ID + "*").Any()
                && !libraries.Any(folder => Directory.Exists(Path.Combine(Home(folder), "Matrix", "Profiles", "Renamed" + name))));

            var sets = await OpenSetsPage();
            await AddSet(sets, name);
            var list = sets.FindByName<SfListView>("StructureSetsList");
            Tap(Item(list, item => (item as StructureSet)?.Name == name));
            Tap(Button(list, sets, "ShowEntityOptionsMatrixPopupCommand"));
            Tap((await Popup<EntityOptionsMatrixPopup>(sets)).FindByName<ReactiveLayout>("ExportReactiveLayout"));
            var export = Path.Combine(Home(Environment.SpecialFolder.MyDocuments), "Matrix", "Exports", name + ".ssmtx");
            await Until(() => File.Exists(export) && !PopupNavigation.Instance.PopupStack.Any(), 60);
        }

        [Fact]
        public async Task SetsPage_AddsTwoSetsWithStructureAndGrid_RenamesOne_DeletesOne_AndKeepsDoneOffForAnEmptyName()
        {
            var page = await OpenSetsPage();
            var userID = Resolve<ICurrentStateService>().CurrentUser.ID;
            var list = page.FindByName<SfListView>("StructureSetsList");

            Tap(page.FindByName<ReactiveLayout>("AddStructureSetButton"));
            var empty = await Popup<AddStructureSetPopup>(page);
            Assert.False(empty.FindByName<ReactiveLayout>("DoneButton").IsEnabled);
            Tap(Handled(empty, "CancelReactiveLayout_Tapped"));

            await AddSet(page, "Home");
            await AddSet(page, "School");
            Assert.Contains("Home", Texts(list));
            // The new set's media folders.
            var media = Path.Combine(Matrix.Shared.ViewModels.AppViewModel.Folder, (await SetNamed(userID, "Home")).DBName, "Media");
            await Until(() => new[] { "Images", "Documents", "Video" }.All(folder => Directory.Exists(Path.Combine(media, folder))));
            foreach (var name in new[] { "Home", "School" })
            {
                var set = await SetNamed(userID, name);
                var structure = (await Resolve<IGenericRepository<Structure>>().SearchAsync(s => s.ParentStructureSetId == set.ID)).Single();
                Assert.Equal(structure.ID, set.ChildStructureId);
                Assert.Single(await Resolve<IGenericRepository<Grid>>().SearchAsync(g => g.Structure_ID == structure.ID));
            }

            Tap(Item(list, item => (item as StructureSet)?.Name == "Home"));
            Tap(Button(list, page, "ShowEntityOptionsMatrixPopupCommand"));
            Tap((await Popup<EntityOptionsMatrixPopup>(page)).FindByName<ReactiveLayout>("RenameReactiveLayout"));
            var rename = await Popup<RenameEntityPopup>(page);
            rename.FindByName<Entry>("NameEntry").Text = "Home and garden";
            Tap(rename.FindByName<ReactiveLayout>("DoneReactiveLayout"));
            StructureSet renamed = null;
            for (int i = 0; (renamed = await SetNamed(userID, "Home and garden")) == null && i < 800; i++) await Task.Delay(50);
            Assert.Equal("Home and garden", (await Resolve<IGenericRepository<Structure>>().GetByIdAsync(renamed.ChildStructureId)).Name);

            Tap(Item(list, item => (item as StructureSet)?.Name == "School"));
            Tap(Button(list, page, "DeleteCommand"));
            Tap(Handled(await Popup<DeleteEntityPopup>(page), "deleteTapped"));
            await Until(() => !Texts(list).Contains("School"));
            Assert.Null(await SetNamed(userID, "School"));
        }
    }
}
