using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Matrix.DataAccess;
using Matrix.DataAccess.UnitOfWork;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.Alarm;
using Matrix.Shared.Plugins.Multimedia;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Matrix.View.Popup;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using Cell = Matrix.Shared.Models.Cell;
using Grid = Matrix.Shared.Models.Grid;

namespace Matrix.Tests.Plugins
{
    /// <summary>
    /// A signed-in user's grid with one cell, made through the app's services; the plugin page opened on the cell as the grid
    /// editor opens it, its controls pressed as the platform presses them; the execution plugin the page makes kept as the
    /// grid editor keeps it, and saved as the editor saves it.
    /// </summary>
    internal sealed class PluginJob : IDisposable
    {
        public User User;
        public StructureSet Set;
        public Structure Structure;
        public Grid Grid;
        public CellContainer Container;
        public Cell Cell;
        public PluginManagementView Page;
        public readonly List<ExecutionPlugin> Created = new List<ExecutionPlugin>();

        PluginManagementViewModel Model => (PluginManagementViewModel)Page.BindingContext;

        static T Service<T>() => App.Container.Resolve<T>();

        public static async Task<PluginJob> OnNewCell(string cellName = "cell", UserSettings settings = null)
        {
            await HeadTests.SharedApp.Value;
            var job = new PluginJob();
            var name = Guid.NewGuid().ToString("N");
            job.User = await Service<IGenericRepository<User>>().InsertAsync(new User { ID = "U-" + name, Name = name, UserSettings = JsonConvert.SerializeObject(settings ?? new UserSettings()) });
            job.Set = await Service<IGenericRepository<StructureSet>>().InsertAsync(new StructureSet { ID = "SS-" + name, Name = name, DBName = "Set_" + name, User_ID = job.User.ID });
            job.Structure = await Service<IGenericRepository<Structure>>().InsertAsync(new Structure { ID = "S-" + name, Name = "Home", ParentStructureSetId = job.Set.ID, ParentUserId = job.User.ID });
            job.Grid = await Service<IGenericRepository<Grid>>().InsertAsync(new Grid { ID = "G-" + name, Name = "Main", Structure_ID = job.Structure.ID, Rows = 1, Columns = 1 });
            job.Container = await Service<IGenericRepository<CellContainer>>().InsertAsync(new CellContainer { ID = "C-" + name, Name = "Box", Grid_ID = job.Grid.ID, DisplayedCellID = "X-" + name });
            job.Cell = await Service<IGenericRepository<Cell>>().InsertAsync(new Cell { ID = "X-" + name, Name = cellName, CellContainer_ID = job.Container.ID });
            job.Container.Cells = new TableSource<Cell> { job.Cell };
            var state = Service<ICurrentStateService>();
            await state.SetCurrentUser(job.User);
            await state.SetCurrentStructureSetAndStructure(job.Set, job.Structure);
            await state.SetCurrentGrid(job.Grid);
            PluginManagementViewModel.ExecutionPluginCreatedForSelectedCell += job.Keep;
            return job;
        }

        void Keep(object sender, ExecutionPlugin plugin) => Created.Add(plugin);

        /// <summary>The plugin page on the cell, as the grid editor opens it (the cell with its container).</summary>
        public async Task OpenPluginPage()
        {
            Cell.CellContainer = Container;
            Page = new PluginManagementView(Cell);
            // A popup still opening (the app's loading popup as it starts) makes the navigation drop the request: ask again.
            for (int i = 0; await Service<INavigationService>().ShowRGPopupAsync(Page) == null && i < 100; i++)
                await Task.Delay(100);
        }

        /// <summary>Taps a category, then one of its plugins.</summary>
        public void Choose(string category, string plugin)
        {
            Lists(Page)[0].SelectedItem = Model.PluginCategories.Single(c => c.Name == category);
            Lists(Page)[1].SelectedItem = Model.PluginsOfSelectedCategory.Single(p => p.Name == plugin);
        }

        public void Search(string text)
        {
            var bar = Tree(Page).OfType<SearchBar>().Single();
            bar.Text = text;
            bar.SearchCommand.Execute(bar.SearchCommandParameter);
        }

        public IEnumerable<string> Shown => Model.PluginsOfSelectedCategory.Select(p => p.Name);

        public void Pick(string plugin) => Lists(Page)[1].SelectedItem = Model.PluginsOfSelectedCategory.Single(p => p.Name == plugin);

        /// <summary>Presses a button of the plugin page.</summary>
        public void Press(string button) => ((IButtonController)Tree(Page).OfType<Button>().Single(b => b.Text == button)).SendClicked();

        /// <summary>The popup on top: the plugin's editor once Configure has opened it.</summary>
        public static PopupPage Top => PopupNavigation.Instance.PopupStack.LastOrDefault();

        /// <summary>Taps a control of the page as the platform does (its tap gesture).</summary>
        public static void Tap(Xamarin.Forms.View control) =>
            control.GestureRecognizers.OfType<TapGestureRecognizer>().First(g => g.NumberOfTapsRequired == 1).SendTapped(control);

        /// <summary>The editor's button whose bound command is the one named.</summary>
        public static ReactiveLayout EditorButton(Page editor, string command) =>
            Tree(editor).OfType<ReactiveLayout>().Single(r => r.GetBinding(ReactiveLayout.TapCommandProperty) is Binding b && b.Path.EndsWith(command));

        public static IEnumerable<Element> Tree(Element root) =>
            new[] { root }.Concat(((IElementController)root).LogicalChildren.SelectMany(Tree));

        static CollectionView[] Lists(Page page) => Tree(page).OfType<CollectionView>().ToArray();

        /// <summary>The configuration the plugin page made, once it has made it.</summary>
        public async Task<T> Configured<T>()
        {
            for (int i = 0; Created.Count == 0 && i < 100; i++) await Task.Delay(50);
            return JsonConvert.DeserializeObject<T>(Created.Single().Configurations.Single().Value);
        }

        /// <summary>Saves the plugins made, as the grid editor saves the cell's new plugins.</summary>
        public async Task Save()
        {
            var work = Service<IUnitOfWork>();
            foreach (var plugin in Created)
            {
                var configurations = plugin.Configurations.ToList();
                plugin.Cell = null;
                plugin.Configurations = new TableSource<Configuration>();
                await work.ExecutionPluginRepository.InsertAsync(plugin);
                foreach (var configuration in configurations)
                    await work.ConfigurationRepository.InsertAsync(configuration);
            }
            await work.CompleteAsync();
        }

        public void Dispose()
        {
            PluginManagementViewModel.ExecutionPluginCreatedForSelectedCell -= Keep;
            foreach (var popup in PopupNavigation.Instance.PopupStack.Where(p => p == Page || p.BindingContext is ConfigurationViewModel))
                PopupNavigation.Instance.RemovePageAsync(popup, false).Wait();
        }
    }

    [Collection("Process environment")]
    public class PluginPageTests
    {
        [Fact]
        public async Task Search_ListsThePluginsNamedSo_AndTheOneChosenIsAddedToTheCell()
        {
            using var job = await PluginJob.OnNewCell();
            await job.OpenPluginPage();

            job.Search("bell");
            Assert.Equal(new[] { "Bell" }, job.Shown);
            job.Pick("Bell");
            job.Press("Add");

            Assert.Equal(AlarmConfiguration.AlarmType.Bell, (await job.Configured<AlarmConfiguration>()).SelectedAlarmType);
            Assert.Equal(job.Cell.ID, job.Created.Single().Entity_ID);
        }

        [Fact]
        public async Task Multimedia_RootFolderEditor_RefusesToSaveWithNoFolder_AndSavesTheFolderPicked()
        {
            using var job = await PluginJob.OnNewCell();
            await job.OpenPluginPage();
            job.Choose("Photo and Media", "ChangeMultimediaRootFolder");
            job.Press("Configure");
            var editor = PluginJob.Top;
            Assert.IsType<Matrix.View.Plugins.Multimedia.ChangeMultimediaRootFolderEditorView>(editor);

            PluginJob.Tap(PluginJob.EditorButton(editor, "SendConfigurationCommand"));
            Assert.Empty(job.Created);
            Assert.Same(editor, PluginJob.Top);

            var folder = System.IO.Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("PICK_FOLDER", folder);
            try { PluginJob.Tap(PluginJob.EditorButton(editor, "ChooseFolderPickerCommand")); }
            finally { Environment.SetEnvironmentVariable("PICK_FOLDER", null); }
            PluginJob.Tap(PluginJob.EditorButton(editor, "SendConfigurationCommand"));

            Assert.Equal(folder, (await job.Configured<MultimediaConfiguration>()).RootFolder);
            Assert.NotSame(editor, PluginJob.Top);
        }
    }
}
