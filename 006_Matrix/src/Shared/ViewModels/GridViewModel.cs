/*
 * Manages the grids of the current structure: it loads them, tracks the selected grid and, on
 * every selection change, reloads that grid's cell containers into a child CellContainerViewModel
 * and adjusts the window when running as player. Commands built in Init edit rows, columns and
 * spacing on Current. SaveAndSaveScreen first persists each container's single cell and its
 * contents through repositories resolved from App.Container, then captures the screen, crops it to
 * a view and stores the PNG as the grid's preview. DuplicateGrid copies a grid and its containers
 * into the current structure, optionally strips jump plugin executions, and copies the source
 * set's Media and Downloads files. For computer-control grids the window size comes from screen
 * pixels, DPI and the row and column counts, and the window is placed at one of nine screen
 * positions; much of this reads and writes the app-wide
 * AppViewModel.App.StructureViewModel.VMGrids rather than this instance.
 */
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Models.DBModels;
using Matrix.Shared.Plugins;
using Matrix.Shared.Plugins.Jump;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Events;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Windows.Graphics.Display;
using Windows.Media.Core;
using Windows.System.Diagnostics;
using Windows.UI;
using Windows.UI.ViewManagement;
using Xamarin.Essentials;
using Xamarin.Forms;
using Point = Xamarin.Forms.Point;
using Rectangle = Xamarin.Forms.Rectangle;
using Size = System.Drawing.Size;
using Grid = Matrix.Shared.Models.Grid;
using Cell = Matrix.Shared.Models.Cell;

namespace Matrix.Shared.ViewModels
{
    using Plugin = Matrix.Shared.Models.Plugin;

    /// <summary>
    /// Keeps one selected grid in Current and, through VMCellContainers, only the cell containers
    /// of that grid; OnCurrentChange is what keeps the two in step.
    /// </summary>
    public class GridViewModel : ViewModelBaseIplugin<Grid>
    {
        #region Properties...

        /// <summary>
        /// Starts at Small, the same value GetCellSpacing falls back to, so an unknown or missing
        /// SpacingType string and a fresh view model agree.
        /// </summary>
        private Enums.GridSpacingEnum _selectedCellSpacing = Enums.GridSpacingEnum.Small;
        /// <summary>
        /// Only display labels for the zoom picker; nothing in this class parses them back into a
        /// factor.
        /// </summary>
        private string[] gridZoomPercentages = new string[]
        {
            "25 %", "50 %", "75 %", "100 %", "125 %", "150 %", "175 %", "200 %"
        };

        #endregion

        #region Constructor...

        /// <summary>
        /// Parameterless construction uses the base defaults and only resolves the repositories;
        /// commands stay null until Init runs.
        /// </summary>
        public GridViewModel()
        {
            InitializeRepositories();
            
        }

        /// <summary>
        /// NoSetCurrent defaults to true here, so by default loading items does not pick a Current
        /// automatically.
        /// </summary>
        public GridViewModel(Expression<Func<Grid, bool>> query = null,
            Includes<Grid> Includes = null, bool NoSetCurrent = true)
            : base(query, Includes, NoSetCurrent)
        {
            InitializeRepositories();
        }

        /// <summary>
        /// Builds a new instance with the same query, includes and NoSetCurrent as an existing grid
        /// view model.
        /// </summary>
        public GridViewModel(ViewModelBaseIplugin<Grid> ViewModel)
            : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {
            InitializeRepositories();
        }

        #endregion

        #region Commands...

        /// <summary>
        /// All command properties are assigned in Init, so binding to them before Init sees null.
        /// </summary>
        public ICommand AddRowsCommand { get; private set; }
        public ICommand AddColumnsCommand { get; private set; }
        public ICommand RemoveRowsCommand { get; private set; }
        public ICommand RemoveColumnsCommand { get; private set; }
        public ICommand DuplicateCommand { get; private set; }
        public ICommand CellSpacingCommand { get; private set; }
        public ICommand SaveAndScreenCommand { get; private set; }

        #endregion

        #region Impostazioni della VirtualArea Selezionata

        /// <summary>
        /// Setta la spaziatura per la griglia
        /// </summary>
        public Enums.GridSpacingEnum SelectedCellSpacing
        {
            get
            {
                return this._selectedCellSpacing;
            }
            set
            {
                // Returning early on an unchanged value skips both the notification and the write
                // back into Current.SpacingType.
                if (this._selectedCellSpacing == value)
                {
                    return;
                }
                this._selectedCellSpacing = value;
                this.OnPropertyChanged(nameof(SelectedCellSpacing), nameof(SelectedCellSpacing));
                // Requires a non-null Current whenever the value changes; the enum name stored
                // here is the same string GetCellSpacing parses back, e.g. Medium is stored as
                // "Medium".
                this.Current.SpacingType = value.ToString();
            }
        }

        public string[] GridZoomPercentages
        {
            get
            {
                return this.gridZoomPercentages;
            }
            set
            {
                gridZoomPercentages = value;
            }
        }
        #endregion

        #region VMCellContainers

        /// <summary>
        /// Child view model holding the containers of Current; replaced only through the property
        /// so the change is announced.
        /// </summary>
        private CellContainerViewModel _VMCellContainers;
        public CellContainerViewModel VMCellContainers
        {
            get { return _VMCellContainers; }
            set
            {
                if (_VMCellContainers == value)
                {
                    return;
                }
                var oldValue = _VMCellContainers;
                _VMCellContainers = value;
                // Passes the previous instance, not the new one, as the old value of the
                // notification.
                OnPropertyChanged(oldValue, nameof(VMCellContainers));
            }
        }
        #endregion

        /// <summary>
        /// Filled by InitializeRepositories from the Autofac container in every constructor;
        /// cellRepository is what perisitCellData reads and writes.
        /// </summary>
        private IGenericRepository<Cell> cellRepository;
        private  IGenericRepository<Plugin> pluginRepository;
        private  IGenericRepository<Configuration> configurationRepository;
        private ConfigBase ConfigBaseInstance { get; set; }

        /// <summary>
        /// True only while the selected grid has no jump set (JumpType None); reading it with a
        /// null Current throws.
        /// </summary>
        public bool CanAddJumpPlugin
        {
            get => this.Current.JumpType == JumpTypeEnum.None;
        }

        /// <summary>
        /// Emptied on each change of the selected grid in OnCurrentChange; created in Init if still
        /// null.
        /// </summary>
        public List<string> CurrentGridContentTypes { get; set; }

        /// <summary>
        /// Resolves each repository from App.Container, so the container must be built before any
        /// GridViewModel is constructed.
        /// </summary>
        public void InitializeRepositories()
        {
            cellRepository = (IGenericRepository<Cell>)App.Container.Resolve(typeof(IGenericRepository<Cell>));
            pluginRepository = (IGenericRepository<Plugin>)App.Container.Resolve(typeof(IGenericRepository<Plugin>));
            configurationRepository = (IGenericRepository<Configuration>)App.Container.Resolve(typeof(IGenericRepository<Configuration>));
            
        }

        #region Metodi Generali...

        public override void Init()
        {
            // Row and column commands change Current directly, so they need a selected grid when
            // executed.
            this.AddRowsCommand = new Command(n => this.MoreRows());
            this.AddColumnsCommand = new Command(n => this.MoreColums());
            this.RemoveRowsCommand = new Command(n => this.RemoveRowMethod());
            this.RemoveColumnsCommand = new Command(n => this.RemoveColumnsMethod());
            // Duplicates the selected grid without its jump plugin executions, taking the
            // structure set from the user's current DB configuration.
            this.DuplicateCommand = new Command(n => this.DuplicateGrid(this.Current, false, AppViewModel.App.UserDB.VMDBConfiguration.Current));
            // The command parameter is turned into a string with ToString, so it must be non-null;
            // an empty result is ignored by SetCellSpacing.
            this.CellSpacingCommand = new Command(n => this.SetCellSpacing(n.ToString()));
            this.SaveAndScreenCommand = new Command(n => this.SaveAndSaveScreen(n));
            // An existing list is kept, so values set before Init survive.
            if (this.CurrentGridContentTypes == null)
            {
                CurrentGridContentTypes = new List<string>();
            }
            if (_VMCellContainers == null)
            {
                // The query x => false loads no containers yet; OnCurrentChange later points the
                // query at the selected grid's ID. NoSetCurrent follows the app-wide container
                // view model when one exists, else this instance.
                VMCellContainers = new CellContainerViewModel(x => false, null, AppViewModel.App.StructureViewModel?.VMGrids?.VMCellContainers?.NoSetCurrent ?? this.NoSetCurrent, true);
            }
            // Base initialisation runs last, after the commands and child view model exist.
            base.Init();
        }

        /// <summary>
        /// The item is the visual element to capture and is passed on unchanged to SaveScreen; as
        /// an async void method, failures in saving reach no caller.
        /// </summary>
        public async void SaveAndSaveScreen(object item = null)
        {
            // The returned task is awaited, so SaveScreen starts only after the cells are saved.
            await perisitCellData();
            this.SaveScreen(item);
        }

        /// <summary>
        /// Only the configuration and plugin repositories are released; cellRepository stays
        /// assigned.
        /// </summary>
        public override void Dispose()
        {
            this.configurationRepository = null;
            this.pluginRepository = null;
        }

        /// <summary>
        /// Persist grid's CellContainers (and their Cells' Contents) edits...
        /// </summary>
        async Task perisitCellData()
        {
            var currentItem = Items;
            var grid = this.Current;
            // Walks the containers attached to the in-memory Current, not a fresh query, so
            // unsaved in-memory edits are what get written.
            foreach (var cellContainer in grid.CellContainers)
            {
                // Each container must hold exactly one cell; Single throws for zero or several,
                // which aborts the loop and leaves later containers unsaved.
                var oneAndOnlySingleCellOfCellContainer = cellContainer.Cells.Single();
                // A stored cell for this container means update the cell and then each of its
                // contents; otherwise the cell is inserted and its contents are not written
                // separately here.
                if (await cellRepository.AnyAsync(x => x.CellContainer_ID.Equals(cellContainer.ID)))
                {
                    await cellRepository.UpdateAsync(oneAndOnlySingleCellOfCellContainer.ID, oneAndOnlySingleCellOfCellContainer);
                    await persistContents(oneAndOnlySingleCellOfCellContainer.Contents);
                }
                else
                {
                    await cellRepository.InsertAsync(oneAndOnlySingleCellOfCellContainer);
                }
            }
        }

        async Task insertOrUpdatePlugin()
        {

        }

        /// <summary>
        /// Screenshot capture, decoding and cropping are wrapped together, and any exception is
        /// swallowed, so a failure leaves the previous preview untouched and reports nothing.
        /// </summary>
        private async void SaveScreen(object viewToScreen)
        {
            try
            {
                // Captures the whole screen; CropImage then cuts out the part covered by the given
                // view.
                var screenshot = await Screenshot.CaptureAsync();
                SKBitmap originalBitmap;
                using (var stream = await screenshot.OpenReadAsync())
                {
                    originalBitmap = SKBitmap.Decode(stream);
                }
                // The decoded bitmap is handed over with the requested view; the crop rectangle is
                // worked out there.
                CropImage(viewToScreen, originalBitmap);
            }
            catch(Exception)
            {
            }
        }
        
        /// <summary>
        /// Turns the view's position and size from device-independent units into screenshot pixels,
        /// cuts that rectangle out as a PNG and records it as the preview of the app-wide selected
        /// grid.
        /// </summary>
        private  void CropImage(object controlToScreen, SKBitmap originalBitmap)
        {
            // The argument must be a VisualElement; anything else makes v null and the next line
            // throws, which SaveScreen swallows.
            var v = controlToScreen as VisualElement;
            int outputTargetWidth = (int)v.Width;
            int outputTargetHeight = (int)v.Height;
            // The running totals start from X and Y and then gain each ancestor's offset, giving a
            // position relative to the root of the view tree.
            double? VisualElementX = X;
            double? VisualElementY = Y;
            // Walking the View Hierarchy Tree up to the target control (ie.: computes real position and dimensions)
            while (v != null)
            {
                VisualElementX+=v.X;
                VisualElementY+=v.Y;
                v = v.ParentView;
            }
            // Scales by CurrentDpi/96 with integer arithmetic after truncating the position: at
            // 120 DPI an X of 100.6 becomes 100 * 120 / 96 = 125, and a width of 200 becomes 250.
            int effectiveX = (int)  VisualElementX.Value * AppViewModel.CurrentDpi/96;
            int effectiveY = (int)  VisualElementY.Value * AppViewModel.CurrentDpi/96;
            int outputWidth = outputTargetWidth * AppViewModel.CurrentDpi / 96;
            int outputHeight = outputTargetHeight * AppViewModel.CurrentDpi / 96;

            // The subset bitmap is disposed with the using block, after its pixels have been
            // encoded.
            using (SKBitmap subset = new SKBitmap(outputWidth, outputHeight))
            {
                // https://docs.microsoft.com/en-us/dotnet/api/skiasharp.skbitmap.extractsubset?view=skiasharp-1.68.1#SkiaSharp_SKBitmap_ExtractSubset_SkiaSharp_SKBitmap_SkiaSharp_SKRectI_
                originalBitmap.ExtractSubset(subset, new SKRectI(effectiveX, effectiveY, effectiveX + outputWidth, effectiveY + outputHeight));
                // The crop rectangle is left, top, right, bottom, so right and bottom are the
                // offsets plus the scaled width and height.
                using (var mem = new MemoryStream())
                {
                    subset.Encode(mem, SKEncodedImageFormat.Png, 100);
                    byte[] subsetBytes = mem.ToArray();

                    // Files are written under AppViewModel.Folder, but only the path relative to
                    // it is kept in PreviewImage.
                    string DataFolder = AppViewModel.Folder;
                    string examplePreviewImage = "";
                    try
                    {
                        // The first attempt writes "<gridID>_new.png" in the structure set's
                        // DBName folder, replacing any file of that name.
                        examplePreviewImage = Path.Combine(AppViewModel.App.DBName, AppViewModel.App.StructureViewModel.VMGrids.Current.ID + "_new.png");
                        using (var fsNewIimage = new FileStream(Path.Combine(DataFolder, examplePreviewImage), FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            fsNewIimage.Write(subsetBytes, 0, subsetBytes.Length);
                        }
                    }
                    catch (Exception)
                    {
                        // If the first write throws, the same bytes go to "<gridID>_tmp.png"
                        // instead; an exception here is not caught in this method.
                        examplePreviewImage = Path.Combine(AppViewModel.App.DBName, AppViewModel.App.StructureViewModel.VMGrids.Current.ID + "_tmp.png");
                        using (var fs = new FileStream(Path.Combine(DataFolder, examplePreviewImage), FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            fs.Write(subsetBytes, 0, subsetBytes.Length);
                        }
                    }
                    // The preview path and the save go to the app-wide VMGrids.Current, which is
                    // the grid whose ID named the file.
                    AppViewModel.App.StructureViewModel.VMGrids.Current.PreviewImage = examplePreviewImage;
                    AppViewModel.App.StructureViewModel.VMGrids.Save(null);
                }
            }
        }

        /// <summary>
        /// Adds nothing to the base save; cell data is persisted only through SaveAndSaveScreen.
        /// </summary>
        public override void Save(object item = null)
        {
            base.Save(item);
        }

        /// <summary>
        /// Maps the stored SpacingType string onto the enum by exact, case-sensitive name; a null
        /// Current, a null string or any other text gives Small.
        /// </summary>
        private Enums.GridSpacingEnum GetCellSpacing()
        {
            var result = Enums.GridSpacingEnum.Small;
            if (this.Current != null)
            {
                switch (this.Current.SpacingType)
                {
                    case "ExtraSmall":
                        result = Enums.GridSpacingEnum.ExtraSmall;
                        break;
                    case "Small":
                        result = Enums.GridSpacingEnum.Small;
                        break;
                    case "Medium":
                        result = Enums.GridSpacingEnum.Medium;
                        break;
                    case "Large":
                        result = Enums.GridSpacingEnum.Large;
                        break;
                    case "ExtraLarge":
                        result = Enums.GridSpacingEnum.ExtraLarge;
                        break;
                    case "Maxi":
                        result = Enums.GridSpacingEnum.Maxi;
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// Adds a grid through the base class and makes it the structure's starting grid when it is
        /// the only item afterwards.
        /// </summary>
        public override Grid Add(object item = null)
        {
            Grid entity = base.Add(item);

            // Set the default starting grid to the first added...
            if (entity != null && Items.Count() == 1)
            {
                // Runs only when the list holds exactly this one grid, so later additions never
                // move the starting grid.
                AppViewModel.App.StructureViewModel.SetStartingGrid(entity);
            }
            // Announces Items with Add as the second argument so listeners can tell this change
            // came from an addition.
            OnPropertyChanged($"{nameof(Items)}", $"{nameof(Add)}");
            return entity;
        }

        /// <summary>
        /// Deletes a grid together with its stored cell containers and its execution plugins with
        /// their configurations; with no argument the selected grid is deleted.
        /// </summary>
        public override async void DeleteItem(object item = null)
        {
            var itemToDelete = item == null ? this.Current : (Grid)item;
            // The containers deleted are the ones stored for the grid being deleted.
            var cellContainers = await VMCellContainers.GetItems(x => x.Grid_ID == itemToDelete.ID);
            // Containers are removed first, then plugins, then the grid itself, so no container is
            // left pointing at a deleted grid.
            VMCellContainers.DeleteItems(cellContainers);
            foreach (var exPlugin in itemToDelete.ExecutionPlugins)
            {
                // Each configuration is deleted before its execution plugin, and the ToList copy
                // keeps the loop independent of the live collection.
                exPlugin.Configurations.ToList().ForEach(co => VMExecutionPlugin.VMConfigurations.Delete(co));
                VMExecutionPlugin.Delete(exPlugin);
            }
            base.DeleteItem(itemToDelete);
            // Both lists are refreshed after the deletion so the removed grid and its containers
            // disappear from bound views.
            VMCellContainers.Refresh(null);
            this.Refresh(null);
        }

        /// <summary>
        /// Copies the selected grid in memory with a new ID and " Copy" appended to the name,
        /// re-adds every container, cell and content under new parents, then rewrites jump plugin
        /// settings so they point at the copied cells.
        /// </summary>
        private void OldDuplicateGrid()
        {
            if (this.Current == null)
            {
                return;
            }
            // Map from each original container ID to its copy's ID; cardsDict does the same for
            // cells, matched by position within the container.
            var cellContainersIdDict = new Dictionary<string,string>();
            var cardsDict = new Dictionary<string, string>();
            var gridCopy = CopyT(this.Current);
            gridCopy.ID = GenerateId();
            gridCopy.Name += " Copy";
            // The copy never becomes the starting grid, so the structure keeps a single starting
            // grid.
            if (Current.IsStartingGrid)
            {
                gridCopy.IsStartingGrid = false;
            }
            // Starts from the containers already on the copied grid and appends one copy of every
            // container shown in VMCellContainers.
            var newCellContainers = new List<CellContainer>(gridCopy.CellContainers);
            foreach (var currentCellContainers in VMCellContainers.Items)
            {
                var copyCell = AppViewModel.App.RestoreCellID(currentCellContainers);
                copyCell.Grid_ID = gridCopy.ID;
                newCellContainers.Add(copyCell);
                cellContainersIdDict.Add(currentCellContainers.ID, copyCell.ID);
                foreach (var card in currentCellContainers.Cells)
                {
                    // Cells are paired by index, so the copy must keep the cells in the same order
                    // as the source container.
                    var currentCardIndex = currentCellContainers.Cells.IndexOf(card);
                    var correspondingNewCard = copyCell.Cells.ElementAt(currentCardIndex);
                    if (correspondingNewCard != null)
                    {
                        cardsDict.Add(card.ID, correspondingNewCard.ID);
                    }
                }
            }
            if (gridCopy != null)
            {
                // The grid is added before its containers so they have a parent to attach to.
                this.Add(gridCopy);
            }
            foreach (var newCellContainer in newCellContainers)
            {
                var cards = new List<Cell>(newCellContainer.Cells);
                // Children are detached and then re-added level by level (container, cells,
                // contents) so each entity goes through its own view model's add.
                newCellContainer.Cells.Clear();
                newCellContainer.Grid = gridCopy;
                VMCellContainers.DefaultAdd(newCellContainer);
                foreach (var card in cards)
                {
                    var contents = new List<Content>(card.Contents);
                    card.Contents.Clear();
                    card.CellContainer = newCellContainer;
                    VMCellContainers.VMCells.defaultAdd(card);
                    foreach (var content in contents)
                    {
                        content.Cell = card;
                        VMCellContainers.VMCells.VMContents.defaultAdd(content);
                    }
                }
            }
            // Handle Jump Plugins fixing up their ids...
            string CurrentJumpPluginId = AppViewModel.App.PluginViewModel.Items.FirstOrDefault(p => p.Name == "Matrix.Shared.Plugins.Jump.JumpPlugin")?.ID;
            // Only cells with a jump to a card or a browse jump are rewritten; the plugin is found
            // by the execution plugin whose Plugin_ID matches the jump plugin's ID.
            foreach (var cellContainer in newCellContainers)
            {
                cellContainer.Cells.ToList().ForEach(cl =>
                {
                    // For a card jump the target cell ID is swapped for its copy's ID when the
                    // target was part of this grid; targets outside the grid keep their old ID.
                    if (cl.JumpType == JumpTypeEnum.ToCard)
                    {
                        if (cl.ExecutionPlugins.Any(ex => ex.Plugin_ID == CurrentJumpPluginId))
                        {
                            //retrieve JumpPlugin's connfigurations...
                            var executionPluginToTest = cl.ExecutionPlugins.FirstOrDefault(ex => ex.Plugin_ID == CurrentJumpPluginId);
                            var jumpConfiguration = JsonConvert.DeserializeObject<JumpConfiguration>(cl.ExecutionPlugins[0].Configurations[0].Value);
                            var targetCardID = jumpConfiguration.JumpInfo.TargetIdsList["Card"];
                            if (cardsDict.ContainsKey(targetCardID))
                            {
                                // The updated settings are written back as JSON into the first
                                // configuration of the execution plugin found above.
                                jumpConfiguration.JumpInfo.TargetIdsList["Card"] = cardsDict[targetCardID];
                                executionPluginToTest.Configurations[0].Value = JsonConvert.SerializeObject(jumpConfiguration);
                            }
                        }
                    }
                    else if (cl.JumpType == JumpTypeEnum.Browse)
                    {
                        if (cl.ExecutionPlugins.Any(ex => ex.Plugin_ID == CurrentJumpPluginId))
                        {
                            //retrieve JumpPlugin's connfigurations...
                            var executionPluginToTest = cl.ExecutionPlugins.FirstOrDefault(ex => ex.Plugin_ID == CurrentJumpPluginId);
                            var jumpConfiguration = JsonConvert.DeserializeObject<JumpConfiguration>(cl.ExecutionPlugins[0].Configurations[0].Value);
                            // For a browse jump the whole BrowseDictionary is rebuilt from the two
                            // ID maps and serialised back into the plugin configuration.
                            var newBrowseDictionary = new Dictionary<string, string>();
                            foreach (KeyValuePair<string, string> kvp in jumpConfiguration.JumpInfo.BrowseDictionary)
                            {
                                var containerKey = cellContainersIdDict.FirstOrDefault(f => f.Key == kvp.Key).Value;
                                var cardKey = cardsDict.FirstOrDefault(f => f.Key == kvp.Key).Value;
                                var newKvp = new KeyValuePair<string, string>(containerKey, cardKey);
                                newBrowseDictionary.Add(newKvp.Key, newKvp.Value);
                            }
                            jumpConfiguration.JumpInfo.BrowseDictionary.Clear();
                            jumpConfiguration.JumpInfo.BrowseDictionary = newBrowseDictionary;
                            executionPluginToTest.Configurations[0].Value = JsonConvert.SerializeObject(jumpConfiguration);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Duplicate a grid..
        /// </summary>
        /// <param name="sourceGrid">The source grid to copy</param>
        /// <param name="includeJumpPlugins">Set to false to exclude JumpPlugins from copy process..</param>
        /// <param name="currentStructureSet">Target output struct</param>
        /// <returns></returns>
        public async Task<Grid> DuplicateGrid(Grid sourceGrid, bool includeJumpPlugins, StructureSet currentStructureSet)
        {
            // Builds an in-memory copy of sourceGrid under the app-wide current structure, with a
            // fresh ID, a name extended with the set name and the current time, and duplicates of
            // the source's stored containers.
            var gridCopy = AppViewModel.App.StructureViewModel.VMGrids.CopyT(sourceGrid);
            if (sourceGrid.IsStartingGrid)
            {
                gridCopy.IsStartingGrid = false;
            }
            gridCopy.Structure = AppViewModel.App.StructureViewModel.Current;
            gridCopy.Structure_ID = AppViewModel.App.StructureViewModel.Current.ID;

            // A new ID is generated so the inserted copy never collides with the source grid.
            var gridCopyId = GenerateId();

            // For a grid named "Home" copied from set "Demo" the name becomes "Home- Demo - "
            // followed by DateTime.Now in the current culture.
            gridCopy.Name = gridCopy.Name + string.Format("- {0} - {1}", currentStructureSet.Name, DateTime.Now);
            gridCopy.ID = gridCopyId;
            // Containers and grid-level execution plugins from the copy are cleared; containers
            // are rebuilt below from the stored ones of the source.
            gridCopy.CellContainers.Clear();
            gridCopy.ExecutionPlugins.Clear();//Will not copy Grid ExecutionPlugins
            var cellContainers = await AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.GetItems(x => x.Grid_ID == sourceGrid.ID);
            cellContainers.ForEach(cc =>
            {
                // Result blocks until each container duplicate is ready, so the containers are
                // processed one after another.
                var cpCellContainer = AppViewModel.App.DuplicateCellContainer(cc).Result;
                if (cpCellContainer.Cells.Any() && !includeJumpPlugins)
                {
                    cpCellContainer.Cells.ToList().ForEach(cl =>
                    {
                        // Jump executions are recognised by this plugin ID; when
                        // includeJumpPlugins is false each matching execution loses its
                        // configurations, is removed from the cell, and the cell's JumpType is
                        // reset to None.
                        var jumpPluginId = "PL_Matrix.Shared.Plugins.Jump.JumpPlugin";
                        var jumpExecutionPluginToRemove = cl.ExecutionPlugins.FirstOrDefault(ex => ex.Plugin_ID == jumpPluginId);
                        if (jumpExecutionPluginToRemove != null)
                        {
                            // Iterates a ToList snapshot so removing configurations does not
                            // change the sequence being enumerated.
                            jumpExecutionPluginToRemove.Configurations.ToList().ForEach(co => jumpExecutionPluginToRemove.Configurations.Remove(co));
                            cl.ExecutionPlugins.Remove(jumpExecutionPluginToRemove);
                            cl.JumpType = JumpTypeEnum.None;
                        }
                    });
                }
                cpCellContainer.Grid_ID = gridCopy.ID;
                cpCellContainer.Grid = gridCopy;
                gridCopy.CellContainers.Add(cpCellContainer);
            });
            try
            {
                // The grid is inserted together with the rebuilt containers attached to it; an
                // insert failure is rethrown to the caller.
                await gar.InsertAsync(gridCopy);
            }
            catch (Exception exc)
            {
                throw exc;
            }
            // The copy is added to the app-wide grid list only after a successful insert, then the
            // set's media files are copied.
            AppViewModel.App.StructureViewModel.VMGrids.Items.Add(gridCopy);
            await CopySetContents(currentStructureSet);
            return gridCopy;
        }

        /// <summary>
        /// Copies files from the given set's Media and Downloads folders, and from their direct
        /// subfolders, into the same folders of the set held by ICurrentStateService.
        /// </summary>
        private async Task CopySetContents(StructureSet currentStructureSet)
        {
            var sourceRootFolder = new DirectoryInfo(Path.Combine(AppViewModel.Folder, currentStructureSet.DBName));
            List<DirectoryInfo> sourceSubDirs = sourceRootFolder.GetDirectories().ToList();

            // The target set comes from ICurrentStateService, so source and target can be the same
            // folder, in which case every file already exists and nothing is copied.
            var TargetRootFolder = new DirectoryInfo(Path.Combine(AppViewModel.Folder, App.Container.Resolve<Interfaces.Services.ICurrentStateService>().CurrentStructureSet.DBName));
            foreach (var sourceDir in sourceSubDirs)
            {
                var subdirName = sourceDir.Name;
                // Only folders named exactly Media or Downloads are copied; every other source
                // subfolder is ignored.
                if (subdirName == "Media" || subdirName == "Downloads")
                {
                    // The target must already contain exactly one folder with the same name;
                    // Single throws otherwise and the copy stops.
                    var correspondingTargetDir = TargetRootFolder.GetDirectories().Single(d => d.Name == subdirName);
                    var sourceFiles = sourceDir.GetFiles().ToList();
                    var targetFiles = correspondingTargetDir.GetFiles().ToList();
                    foreach (var fileInfo in sourceFiles)
                    {
                        // Files already present in the target by name are skipped, so existing
                        // target files are never overwritten.
                        if (!targetFiles.Any(fl => fl.Name == fileInfo.Name))
                        {
                            // Any file whose name contains ".info" anywhere is left out.
                            if (!fileInfo.Name.Contains(".info"))
                            {
                                    AppViewModel.App.CopyFileAsync(fileInfo.FullName, Path.Combine(correspondingTargetDir.FullName, fileInfo.Name));
                            }
                        }
                    }
                    //Copy subfolders content...
                    var sourceChildDirs = sourceDir.GetDirectories().ToList();
                    // Each direct subfolder of the source must already exist in the target; files
                    // nested deeper than one subfolder are not visited.
                    List<DirectoryInfo> corrDirs = correspondingTargetDir.GetDirectories().ToList();
                    foreach (var dirInfo in sourceChildDirs)
                    {
                        List<FileInfo> sourceDirFiles = dirInfo.GetFiles().ToList();
                        var TargetDir = corrDirs.Single(idsf => idsf.Name == dirInfo.Name);
                        List<FileInfo> targetDirFiles = TargetDir.GetFiles().ToList();
                        foreach (var fileInfo in sourceDirFiles)
                        {
                            if (!targetDirFiles.Any(fl => fl.Name == fileInfo.Name))
                            {
                                if (!fileInfo.Name.Contains(".info"))
                                {
                                        AppViewModel.App.CopyFileAsync(fileInfo.FullName, Path.Combine(TargetDir.FullName, fileInfo.Name));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on each change of the selected grid: reloads its containers, prepares templates for
        /// new items, syncs spacing, sets the window mode in player, and finally raises
        /// CurrentGridLoaded.
        /// </summary>
        public override async void OnCurrentChange(Grid oldValue, Grid newValue)
        {
            // A null new grid skips all loading and only raises CurrentGridLoaded.
            if (newValue != null)
            {
                CurrentGridContentTypes?.Clear();
                if (AppViewModel.App.IsPlayer)
                {
                    ExtensionCommand.Call(Commands.ClearContentManager);
                }
                // Template for the next new grid: with 3 grids loaded the name becomes "Griglia
                // 4".
                this.Default.Name = $"Griglia {this.Items?.Count + 1}";
                this.Default.PreviewImage = "AutoGridPreview.jpg";
                this.Default.EntityBackgroundColor = "#475577";
                if (_VMCellContainers == null)
                {
                    VMCellContainers = new CellContainerViewModel(x => false, null, this.NoSetCurrent, true);
                }
                // Re-points the container query at the new grid before Load, so VMCellContainers
                // holds only that grid's containers.
                VMCellContainers.Query = x => x.Grid_ID == newValue.ID;
                VMCellContainers.NoSetCurrent = true;
                VMCellContainers.Load();
                if (VMCellContainers?.Items != null)
                {
                    // The grid's own CellContainers collection is replaced with the freshly loaded
                    // items, so in-memory edits to the previous collection are dropped.
                    this.Current.CellContainers = new TableSource<CellContainer>(VMCellContainers.Items);
                }
                // Template for the next new container: 180 by 180, named after the count plus one.
                VMCellContainers.Default = new CellContainer
                {
                    Grid_ID = newValue.ID,
                    Name = $"Cella {this.VMCellContainers.Items?.Count + 1}",
                    H = 180,
                    W = 180
                };
                // Writes SpacingType back only when the parsed value differs from the previous
                // selection, so an unknown string stays as it is while the previous selection was
                // Small.
                this.SelectedCellSpacing = this.GetCellSpacing();

                base.OnCurrentChange(oldValue, newValue);
                var pageManager = DependencyService.Get<IPageManager>();
                // Window handling happens only in player mode: computer-control grids get a sized,
                // positioned window, full-screen grids switch to full screen and reset the click
                // status.
                if (this.Current != null && this.Current.GridType == Matrix.Shared.Enums.GridType.ComputerControl)
                {
                    if (AppViewModel.App.IsPlayer)
                    {
                        var gridSize = await ComputerControlAsync(pageManager);
                    }
                }
                else if (this.Current != null && this.Current.GridType == Matrix.Shared.Enums.GridType.FullScreen)
                {
                    if (AppViewModel.App.IsPlayer)
                    {
                        try
                        {
                            pageManager.SetFullScreenView();
                            AppViewModel.App.PlayerService.ResetClickStatus();
                        }
                        catch (Exception exc) { }
                    }
                }
                // Reads Current after the base handler has run, so it must still be non-null at
                // this point.
                ConsoleLinker.Instance.SetIsComputerControlGrid(this.Current.GridType == GridType.ComputerControl);
            }
            // Raised for every change, including a change to null, after all the work above.
            this.CurrentGridLoaded?.Invoke(this, new PropertyValueChangedEventArgs<Grid>(oldValue, newValue));
        }

        public override void OnPropertyChanged(object oldValue, [CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(oldValue, propertyName);
        }

        /// <summary>
        /// Replaces Items with the grids whose Structure_ID equals the app-wide current structure's
        /// ID.
        /// </summary>
        public override async void Load(object item = null, Action<object> OnCompleted = null)
        {
            //Aggiorno la lista delle griglie della struttura selezionata
            try
            {
                var parrentStructureID = AppViewModel.App.StructureViewModel.Current.ID;
                // An empty result leaves Items empty. Any exception is swallowed, so a failed
                // load keeps the old list.
                var grids = await gar.SearchAsync(x => x.Structure_ID.Equals(parrentStructureID));
                if (grids == null || grids.Count() == 0)
                {
                    Items = new TableSource<Grid>(new List<Grid>());
                }
                else
                {
                    Items = new TableSource<Grid>(grids);
                }
            }
            catch (Exception exc)
            {

            }
        }

        #endregion

        #region ComputerControl...

        /// <summary>
        /// Sizes the grid window for the screen and moves it to the position stored on the grid,
        /// returning the computed size.
        /// </summary>
        public async Task<Xamarin.Forms.Size> ComputerControlAsync(IPageManager pageManager)
        {
            pageManager.CustomizeTitleBar(Colors.Transparent);
            // Leaves full-screen mode so the window can be resized and placed.
            ApplicationView.GetForCurrentView().ExitFullScreenMode();           
            var position = Current.GridPosition;
            var _containers = this.VMCellContainers.Items.ToList();
            var context = App.Container.Resolve<Matrix.Shared.Models.DBModels.MatrixDBContext>();
            foreach (var currentContainer in _containers)
            {
                // Overwrites each container's current values with the values EF Core recorded as
                // original, discarding in-memory edits before the layout is measured.
                context.Entry(currentContainer).CurrentValues.SetValues(context.Entry(currentContainer).OriginalValues);
            }
            // The size is capped at the screen's raw pixel size, so the centred offsets below are
            // never negative.
            var gridSize = GetGridSize(this.VMCellContainers.Items.ToList(), this);
            Xamarin.Forms.Size size = new Xamarin.Forms.Size(gridSize.Width,gridSize.Height);

            double offsetY = 0;
            double offsetX = 0;
            var source = DisplayInformation.GetForCurrentView();
            //Primo giro controllo le griglie in alto andando prima a SX, poi al centro (in alto), poi a RIGHT
            if ((position == GridPosition.TopLeft || position == GridPosition.TopCenter || position == GridPosition.TopRight))
            {
                offsetY = 0;
                if (position == GridPosition.TopLeft)
                {
                    offsetX = 0;
                }
                else if (position == GridPosition.TopCenter)
                {
                    // Centred horizontally: on a 1920-pixel screen a grid 864 wide gets 960 - 432
                    // = 528.
                    offsetX = (source.ScreenWidthInRawPixels / 2) - (size.Width / 2);
                }
                else if (position == GridPosition.TopRight)
                {
                    // Right-aligned grids as wide as the screen are pinned to the left edge
                    // instead of getting a negative offset.
                    if (size.Width >= source.ScreenWidthInRawPixels)
                    {
                        offsetX = 0;
                    }
                    else
                    {
                        offsetX = source.ScreenWidthInRawPixels - size.Width;
                    }
                }
            }
            else
            {
                //Terzo giro controllo le griglie in centro andando prima a SX, poi al centro (in alto), poi a RIGHT
                if (position == GridPosition.Left || position == GridPosition.Center || position == GridPosition.Right)
                {
                    // Middle row: vertically centred, e.g. a 432-high grid on a 1080 screen gets
                    // 540 - 216 = 324.
                    offsetY = (source.ScreenHeightInRawPixels / 2) - (size.Height / 2);
                    if (position == GridPosition.Left)
                    {
                        offsetX = 0;
                    }
                    else if (position == GridPosition.Center)
                    {
                        offsetX = (source.ScreenWidthInRawPixels / 2) - (size.Width / 2);
                    }
                    else if (position == GridPosition.Right)
                    {
                        if (size.Width >= source.ScreenWidthInRawPixels)
                        {
                            offsetX = 0;
                        }
                        else
                        {
                            offsetX = source.ScreenWidthInRawPixels - size.Width;
                        }
                    }
                }
                else
                {
                    //Secondo giro controllo le griglie in basso andando prima a SX, poi al centro (in alto), poi a RIGHT
                    if (position == GridPosition.BottomLeft || position == GridPosition.BottomCenter || position == GridPosition.BottomRight)
                    {
                        // Bottom row: the grid's bottom edge touches the screen's bottom edge.
                        offsetY = source.ScreenHeightInRawPixels - size.Height;
                        if (position == GridPosition.BottomLeft)
                        {
                            offsetX = 0;
                        }
                        else if (position == GridPosition.BottomCenter)
                        {
                            offsetX = (source.ScreenWidthInRawPixels / 2) - (size.Width / 2);
                        }
                        else if (position == GridPosition.BottomRight)
                        {
                            if (size.Width >= source.ScreenWidthInRawPixels)
                            {
                                offsetX = 0;
                            }
                            else
                            {
                                offsetX = source.ScreenWidthInRawPixels - size.Width;
                            }
                        }
                    }
                }
            }
            // Any position outside the nine handled cases leaves both offsets at 0, the top-left
            // corner.
            Xamarin.Forms.Point offset = new Xamarin.Forms.Point(offsetX, offsetY);
            var thisprocess = ProcessDiagnosticInfo.GetForCurrentProcess();
            // Passes the current process ID so ConsoleLinker can find this app's window.
            await ConsoleLinker.Instance.SetMatrixWindowSizeAndPosition((int)thisprocess.ProcessId, size, offset, "normal");
            await ConsoleLinker.Instance.SetMatrixWindowSizeAndPosition((int)thisprocess.ProcessId, size, offset, "normal");
            return gridSize;
        }

        /// <summary>
        /// Reads the screen's raw size and logical DPI and delegates the arithmetic; with no
        /// selected grid it returns an empty size.
        /// </summary>
        public Xamarin.Forms.Size GetGridSize(List<CellContainer> _containers, GridViewModel gridVM)
        {
            Xamarin.Forms.Size size = new Xamarin.Forms.Size();
            if (gridVM.Current != null)
            {
                var view = gridVM.VMCellContainers;
                var source = DisplayInformation.GetForCurrentView();
                // Querying device's screen info...
                var DeviceScreenHeight = (int)source.ScreenHeightInRawPixels;
                var DeviceScreenWidth = (int)source.ScreenWidthInRawPixels;
                var DeviceDpi = source.LogicalDpi;
                // The minimum cell edge is 216 device-independent units in raw pixels: 216 at 96
                // DPI, 324 at 144 DPI.
                var constMinCellsize = 216d * DeviceDpi / 96d;
                size = ComputeCurrentMinimumCellContainerSize(DeviceScreenWidth, DeviceScreenHeight, constMinCellsize);
            }
            return size;
        }

        /// <summary>
        /// Chooses one cell edge for the app-wide selected grid, stores it on the app-wide
        /// container view model, and returns the grid size it gives, clamped to the screen.
        /// </summary>
        public Xamarin.Forms.Size ComputeCurrentMinimumCellContainerSize(double WPx, double HPx, double constMinCellsize)
        {
            Xamarin.Forms.Size size = new Xamarin.Forms.Size();
            var grid = AppViewModel.App.StructureViewModel.VMGrids.Current;
            CellContainerViewModel viewModel = AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers;
            // Column and row counts as doubles so the comparisons and divisions below are not
            // integer divisions.
            var maxCol = ((double)grid.Columns) / 1;
            var maxRow = ((double)grid.Rows) / 1;
            // Too many columns for the minimum edge but rows still fit: cells take their width
            // from the screen. With 1920x1080, minimum 216, 10 columns and 3 rows, 10 >= 8.9 and 3
            // < 5, so the edge is 1920 / 10 = 192.
            if ((maxCol >= WPx / constMinCellsize) && (maxRow < HPx / constMinCellsize))
            {
                var CurrentMinimumLarghezzaCelle = WPx / maxCol;
                viewModel.CurrentMinimumCellContainerSize = CurrentMinimumLarghezzaCelle;
            }
            else if ((maxCol < WPx / constMinCellsize) && (maxRow >= HPx / constMinCellsize))
            {
                var CurrentMinimumAltezzaCelle = HPx / maxRow;
                viewModel.CurrentMinimumCellContainerSize = CurrentMinimumAltezzaCelle;
            }
            else if ((maxCol >= WPx / constMinCellsize) && (maxRow >= HPx / constMinCellsize))
            {
                // Both directions overflow: the smaller of the two fitted edges is used so the
                // grid fits both ways.
                var _CurrentMinimumLarghezzaCelle = WPx / maxCol;
                var _CurrentMinimumAltezzaCelle = HPx / maxRow;
                if (_CurrentMinimumAltezzaCelle < _CurrentMinimumLarghezzaCelle)
                {
                    viewModel.CurrentMinimumCellContainerSize = _CurrentMinimumAltezzaCelle;
                }
                else
                {
                    viewModel.CurrentMinimumCellContainerSize = _CurrentMinimumLarghezzaCelle;
                }
            }
            else
            {
                // Everything fits: cells keep the minimum edge, e.g. 4 columns by 2 rows give 864
                // by 432 at zoom 1.
                viewModel.CurrentMinimumCellContainerSize = constMinCellsize;
            }
            // The zoom factor scales both sides; results are then clamped to at most the screen
            // size.
            size.Width = grid.Columns * viewModel.CurrentMinimumCellContainerSize * grid.GridZoomFactor;
            size.Height = grid.Rows * viewModel.CurrentMinimumCellContainerSize * grid.GridZoomFactor;

            if (size.Width > WPx)
            {
                size.Width = WPx;
            }
            if (size.Height > HPx)
            {
                size.Height = HPx;
            }
            // Lower bounds: the width never drops below the minimum cell edge and the height never
            // below 48 raw pixels.
            if (size.Width < constMinCellsize)
            {
                size.Width = constMinCellsize;
            }
            if (size.Height < 48)
            {
                size.Height = 48;
            }
            return size;
        }
        #endregion

        /// <summary>
        /// A change to any property whose name contains ZIndex refreshes the list before the base
        /// handling.
        /// </summary>
        public override void OnItemPropertyChange(Grid entity, string propertyName)
        {
            if (propertyName == nameof(Grid.ID))
            {
                var test = entity.ID;
            }
            if (propertyName.Contains("GridZoomPercentage"))
            {
                var x = Current.GridType;
            }
            if (propertyName.Contains("ZIndex"))
            {
                this.Refresh();
            }
            base.OnItemPropertyChange(entity, propertyName);
        }

        /// <summary>
        /// Writes the raw string straight into Current; null or empty is ignored, and
        /// SelectedCellSpacing is not updated here.
        /// </summary>
        private void SetCellSpacing(string spacingType)
        {
            if (!string.IsNullOrEmpty(spacingType))
            {
                Current.SpacingType = spacingType;
            }
        }

        /// <summary>
        /// Row and column counts are changed by one on Current and take effect wherever the grid's
        /// Rows and Columns are read.
        /// </summary>
        private void RemoveRowMethod()
        {
            Current.Rows--;
        }

        public void MoreRows()
        {
            Current.Rows++;
        }

        public void MoreColums()
        {
            Current.Columns++;
        }

        private void RemoveColumnsMethod()
        {
            Current.Columns--;
        }
        #region overrides

        /// <summary>
        /// Before the base navigation, sets player or editor mode and wires the shared view models
        /// according to the target view's name.
        /// </summary>
        public override async void NavigateAsync(string key, string parent, object bindingContext = null, bool back = false, object all = null)
        {
            // Only a NavigationInfo argument triggers the mode handling; any other value goes
            // straight to the base navigation.
            if (all is NavigationInfo navigationInfo && all != null)
            {
                switch (navigationInfo.NavigationTarget?.ToString())
                {
                    case "Matrix.View.Player.PlayerPlayStructure":
                        // Player target: ensures a DB configuration view model and a
                        // StructureViewModel exist, with this instance as its grid view model.
                        AppViewModel.App.IsPlayer = true;
                        if (AppViewModel.App.UserDB.VMDBConfiguration == null)
                        {
                            AppViewModel.App.UserDB.VMDBConfiguration = new DBConfigurationViewModel(x => false, null, false);
                            AppViewModel.App.UserDB.VMDBConfiguration.Current = AppViewModel.App.UserDB.VMDBConfiguration.Current;
                        }
                        else
                        {
                            // An existing configuration view model is re-queried for the current
                            // user's ID and allowed to pick a Current.
                            AppViewModel.App.UserDB.VMDBConfiguration.Query = x => x.User_ID == AppViewModel.App.UserDB.Current.ID;
                            AppViewModel.App.UserDB.VMDBConfiguration.NoSetCurrent = false;
                            AppViewModel.App.UserDB.VMDBConfiguration.Current = AppViewModel.App.UserDB.VMDBConfiguration.Current;
                        }
                        if (AppViewModel.App.StructureViewModel == null)
                        {
                            // A new StructureViewModel loads nothing (query false) and uses this
                            // instance as VMGrids.
                            AppViewModel.App.StructureViewModel = new StructureViewModel(x => false, null, true) { VMGrids = this };
                        }
                        else
                        {
                            AppViewModel.App.StructureViewModel.Query = x => false;
                            AppViewModel.App.StructureViewModel.NoSetCurrent = true;
                            AppViewModel.App.StructureViewModel.VMGrids = this;
                            AppViewModel.App.IsPlayer = true;
                        }
                        // Clears the selected container so the player starts without one.
                        AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.Current = null;
                        break;
                    case "Matrix.View.Editor.StructureSetsView":
                        // Editor targets leave player mode and let the cells view model pick a
                        // Current again.
                        AppViewModel.App.IsPlayer = false;
                        AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.NoSetCurrent = false;
                        break;
                    case "Matrix.View.Editor.GridEditorView":
                        AppViewModel.App.IsPlayer = false;
                        AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.NoSetCurrent = false;
                        break;
                    case "Matrix.View.Editor.GridsView":
                        AppViewModel.App.IsPlayer = false;
                        AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.VMCells.NoSetCurrent = false;
                        // Leaving for the grid list with pending changes shows the save prompt and
                        // awaits it before navigating.
                        if (CanSave())
                        {
                            this.SaveAlert = true;
                            await ShowSaveAlert();
                        }
                        break;
                }
            }
            // Runs for every target, including names not in the switch.
            base.NavigateAsync(key, parent, bindingContext, back, all);
        }
        #endregion
        /// <summary>
        /// Listeners receive both the previous and the new grid; raised at the end of
        /// OnCurrentChange.
        /// </summary>
        public event EventHandler<PropertyValueChangedEventArgs<Grid>> CurrentGridLoaded;

        #region Hacks...

        /// <summary>
        /// Writes each content back by its ID; nothing is inserted, so every content must already
        /// exist in the store.
        /// </summary>
        internal static async Task persistContents(ICollection<Content> contents)
        {
            // The content repository is resolved from App.Container on each call instead of being
            // kept in a field.
            var contentsRepository = (IGenericRepository<Content>)App.Container.Resolve(typeof(IGenericRepository<Content>));
            foreach (var content in contents)
            {
                await contentsRepository.UpdateAsync(content.ID, content);
            }
        }

        internal static async Task SaveConfigurationsAsync(ICollection<Configuration> configs)
        {
        }

        #endregion
    }
}
