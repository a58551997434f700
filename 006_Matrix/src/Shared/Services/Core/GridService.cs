/*
 * Loads grids at different depths, switches which grid starts its structure, and deletes a grid
 * with everything beneath it. Deletion gathers configurations, contents, execution plugins, cells
 * and cell containers, using collections already loaded on the grid and otherwise querying by
 * parent ID. It then removes image files and passes the starting role to a sibling grid, and
 * finally deletes rows from the leaves upward. Grids are reached both through the unit of work and
 * through the generic repository; unit-of-work changes take effect only at CompleteAsync. Cell and
 * structure set services are resolved from the container at call time.
 */
using Autofac;
using Matrix.DataAccess;
using Matrix.DataAccess.UnitOfWork;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Matrix.Shared.Services.Core
{
    internal class GridService : IGridService
    {
        private readonly IGenericRepository<Grid> repository;
        private readonly IUnitOfWork unitOfWork;
        private readonly ICurrentStateService currentStateService;
        private readonly ICellContainerService cellContainerService;
        private readonly IExecutionPluginService executionPluginService;

        public GridService(IGenericRepository<Grid> repository, IUnitOfWork unitOfWork, ICurrentStateService currentStateService, ICellContainerService cellContainerService, IExecutionPluginService executionPluginService)
        {
            this.repository = repository;
            this.unitOfWork = unitOfWork;
            this.currentStateService = currentStateService;
            this.cellContainerService = cellContainerService;
            this.executionPluginService = executionPluginService;
        }

        public async Task<Grid> GetByIdWithChildrenAsync(string id)
        {
            var cellService = App.Container.Resolve<ICellService>();

           var result = await unitOfWork.GridRepository.GetAsync(id);

            if (result == null)
            {
                return result;
            }

            foreach (var cellcont in result.CellContainers)
            {
                // A container with no chosen cell shows its first cell in list order; an empty
                // container keeps a null ID.
                cellcont.DisplayedCellID = cellcont.DisplayedCellID ?? cellcont.Cells.FirstOrDefault()?.ID;

                for (int i = 0; i < cellcont.Cells.Count; i++)
                {
                    var cell = cellcont.Cells[i];
                    // The execution plugins walked below come from the returned cell, not from the
                    // list element.
                    cell = await cellService.LoadAllExecutionPluginsByCellAsync(cell);

                    for (int j = 0; j < cell.ExecutionPlugins.Count; j++)
                    {
                        var ep = cell.ExecutionPlugins[j];
                        // The loader fills Configurations on the plugin it was given and returns
                        // that same object. The reassignment therefore only rebinds the local, and
                        // the plugin in the list already carries its configurations.
                        ep = await executionPluginService.LoadConfigurationByExecPluginAsync(ep);
                    }

                }
            }
            return result;

        }

        public async Task<Grid> GetByIdWithFirstCascadeAsync(string id)
        {
            var result = await unitOfWork.GridRepository.GetByIdFirstCascadeAsync(id);

            if (result == null)
            {
                return result;
            }

            foreach (var cellcont in result.CellContainers)
            {
                // Unlike the full load, this picks the cell with the lowest ZIndex as the default
                // shown cell; for example, cells with ZIndex 3 and 1 give the ZIndex 1 cell.
                cellcont.DisplayedCellID = cellcont.DisplayedCellID ?? cellcont.Cells.OrderBy(c => c.ZIndex).FirstOrDefault()?.ID;
            }

            return result;
        }

        public async Task<IEnumerable<Grid>> GetListByStructureIdAsync(string structureID)
        {
           return await repository.SearchAsync(g => g.Structure_ID == structureID);
        }

        public async Task<Grid> GetByIdWithoutChildrenAsync(string id)
        {
            return await repository.GetByIdAsync(id);  
        }

        /// <summary>
        /// Builds a grid with a new GUID and an empty name under the given structure; nothing is
        /// saved.
        /// </summary>
        public Grid GenerateDefault(string parrentID = null)
        {
            return new Grid
            {
                ID = System.Guid.NewGuid().ToString(),
                Structure_ID = parrentID,
                Name = string.Empty
            };

        }

        public async Task SaveAsync()
        {

        }


        /// <summary>
        /// Removes a grid and every row below it. The id must exist, because the loaded grid is
        /// used without a null check. Rows go in the order configurations, contents, execution
        /// plugins, cells, containers, grid, so each parent is deleted only after the rows that
        /// reference it.
        /// </summary>
        public async Task DeleteAsync(string id)
        {
            var configurationsToDelete = new List<Configuration>();
            var contentstoDelete = new List<Content>();
            var cellsToDelete = new List<Cell>();
            var cellContainerToDelte = new List<CellContainer>();
            var executionPluginsToDelete = new List<ExecutionPlugin>();
            var execPluginIdsForDeletingConfigurations = new List<string>();
            var cellIdsForDeletingContents = new List<string>();
            var cellIdsForDeletingexecPlugins = new List<string>();

         var  gridToDelete = await unitOfWork.GridRepository.GetByIdFirstCascadeAsync(id);

            if (gridToDelete.CellContainers != null)
            {
                // When the grid has no loaded containers this list stays empty, and no containers
                // or cells are deleted.
                cellContainerToDelte = gridToDelete.CellContainers.ToList();
            }

            // Plugins attached directly to the grid are used as loaded, otherwise fetched from the
            // database.
            if (gridToDelete.ExecutionPlugins != null && gridToDelete.ExecutionPlugins.Count() > 0)
            {
                executionPluginsToDelete.AddRange(gridToDelete.ExecutionPlugins);
            }
            else
            {
                // Grid-level plugins are the ones whose Entity_ID is the grid's own ID.
                var executionPlugins = await unitOfWork.ExecutionPluginRepository.GetListAsync(x => x.Entity_ID.Equals(id));
                executionPluginsToDelete.AddRange(executionPlugins);
            }


            foreach (var container in cellContainerToDelte)
            {
                if (container.Cells != null && container.Cells.Count() > 0)
                {
                    cellsToDelete.AddRange(container.Cells);
                }
                else
                {
                    // A container with no loaded cells has its cells fetched by CellContainer_ID,
                    // which also covers a container that truly has none.
                    var cells = await unitOfWork.CellRepository.GetListAsync(x => x.CellContainer_ID == container.ID);
                    cellsToDelete.AddRange(cells);

                }
            }
            foreach (var c in cellsToDelete)
            {
                if (c.Contents != null && c.Contents.Count() > 0)
                {
                    contentstoDelete.AddRange(c.Contents);
                }
                else
                {
                    // Cells without loaded contents are only recorded here, and one query below
                    // fetches the contents for all of them. For example, cell A with two loaded
                    // contents adds both directly, while cell B with none queues B's ID.
                    cellIdsForDeletingContents.Add(c.ID);
                }

                if (c.ExecutionPlugins != null && c.ExecutionPlugins.Count() > 0)
                {
                    executionPluginsToDelete.AddRange(c.ExecutionPlugins);
                }
                else
                {
                    // Execution plugins follow the same split and point at their cell through
                    // Entity_ID.
                    cellIdsForDeletingexecPlugins.Add(c.ID);
                }
            }

            var dbContentsByCells = await unitOfWork.ContentRepository.GetListAsync(x => cellIdsForDeletingContents.Contains(x.Cell_ID));
            var execPluginsByCells = await unitOfWork.ExecutionPluginRepository.GetListAsync(x => cellIdsForDeletingexecPlugins.Contains(x.Entity_ID));


            contentstoDelete.AddRange(dbContentsByCells);

            executionPluginsToDelete.AddRange(execPluginsByCells);


            // Runs after the cell loop so every plugin, from the grid and from each cell, loaded
            // or queried, is checked for configurations.
            foreach (var exp in executionPluginsToDelete)
            {
                if (exp.Configurations != null && exp.Configurations.Count() > 0)
                {
                    configurationsToDelete.AddRange(exp.Configurations);
                }
                else
                {
                    execPluginIdsForDeletingConfigurations.Add(exp.ID);
                }
            }

            // Configurations are matched to their plugin through ExecutionPlugin_ID.
            var dbConfigurationByExecPlugin = await unitOfWork.ConfigurationRepository.GetListAsync(x => execPluginIdsForDeletingConfigurations.Contains(x.ExecutionPlugin_ID));

            configurationsToDelete.AddRange(dbConfigurationByExecPlugin);

            // File deletion and the starting-grid handoff finish before the row deletions below.
            await deleteUselessImages(contentstoDelete, gridToDelete);


           // Each range is committed before the next one, so the deletes reach the store in
           // child-to-parent order.
           await unitOfWork.ConfigurationRepository.DeleteRangeAsync(configurationsToDelete);
           await unitOfWork.CompleteAsync();

           await unitOfWork.ContentRepository.DeleteRangeAsync(contentstoDelete);
           await unitOfWork.CompleteAsync();

           await unitOfWork.ExecutionPluginRepository.DeleteRangeAsync(executionPluginsToDelete);
           await unitOfWork.CompleteAsync();

           await unitOfWork.CellRepository.DeleteRangeAsync(cellsToDelete);
           await unitOfWork.CompleteAsync();

           await unitOfWork.CellContainerRepository.DeleteRangeAsync(cellContainerToDelte);
           await unitOfWork.CompleteAsync();

           await unitOfWork.GridRepository.DeleteAsync(gridToDelete);
           await unitOfWork.CompleteAsync();
        }

        /// <summary>
        /// Each grid goes through the full cascade in turn.
        /// </summary>
        public async Task DeleteByStructureIdAsync(string structureID)
        {
            var grids = await repository.SearchAsync(x => x.Structure_ID.Equals(structureID));
            foreach (var g in grids)
            {
                await DeleteAsync(g.ID); 
            }
        }

        /// <summary>
        /// Saves the flag on the given grid and returns that grid as updated. The other grids of
        /// the same structure are cleared only when the flag is set to true; setting it to false
        /// changes no other grid.
        /// </summary>
        public async Task<Grid> SetIsStartingFlag(string gridID, bool newFlag)
        {
           var grid = await repository.GetByIdAsync(gridID);
            grid.IsStartingGrid = newFlag;

            await repository.UpdateAsync(grid.ID, grid);
            if (newFlag)
            {
                await setAllExceptGridIdIsStartingGridToFalse(gridID, grid.Structure_ID);
            }

            return grid;
        }

        /// <summary>
        /// Removes image files that belong to the contents and the grid being deleted, and passes
        /// the starting role on. File errors are swallowed, so a missing file or unreadable content
        /// never stops the row deletions that follow.
        /// </summary>
        private async Task deleteUselessImages(List<Content> contentsToDelete, Grid gridToDelete)
        {
            foreach (var content in contentsToDelete)
            {
                // Only contents whose JSON text mentions SourceImagePath are parsed as text-image
                // settings. Symbol images stay on disk, and paths are resolved against the app
                // folder.
                if (content.Value.Contains("SourceImagePath"))
                {
                    try
                    {
                        var textImageConf = JsonConvert.DeserializeObject<TextImageConf>(content.Value);

                        if (!string.IsNullOrEmpty(textImageConf.SourceImagePath) && !textImageConf.IsSymbolImage)
                        {
                            File.Delete(Path.Combine(AppViewModel.Folder, textImageConf.SourceImagePath));
                        }
                    }
                    catch (Exception)
                    {
                    }

                }
            }

            if (!string.IsNullOrEmpty(gridToDelete.PreviewImage))
            {
                try
                {
                    File.Delete(Path.Combine(AppViewModel.Folder, gridToDelete.PreviewImage));
                }
                catch (Exception)
                {
                }
            }

                if (gridToDelete.IsStartingGrid)
                {
                    // The first other grid of the same structure, in search order, becomes the
                    // starting grid. If none is left, the fixed name AutoStructurePreview.png is
                    // used as the preview.
                    var grids = await repository.SearchAsync(x => x.Structure_ID == gridToDelete.Structure_ID && x.ID != gridToDelete.ID);

                    var newStartingGrid = grids.FirstOrDefault();

                    string newPreview = "AutoStructurePreview.png";
                    if (newStartingGrid != null)
                    {
                        newStartingGrid.IsStartingGrid = true;

                        await repository.UpdateAsync(newStartingGrid.ID, newStartingGrid);
                        newPreview = newStartingGrid.PreviewImage;
                    }

                    var structureService = App.Container.Resolve<IStructureService>();
                    var structureSetService = App.Container.Resolve<IStructureSetService>();


                    if (currentStateService.CurrentStructureSet != null)
                    {
                        // The preview is set on the current structure set held by the state
                        // service, and this step is skipped when none is set.
                        await structureSetService.SetPreviewImage(currentStateService.CurrentStructureSet.ID, newPreview);

                    }
                }

            if (!string.IsNullOrEmpty(gridToDelete.EntityBackgroundImage))
            {
                try
                {
                    File.Delete(Path.Combine(AppViewModel.Folder, gridToDelete.EntityBackgroundImage));
                }
                catch (Exception)
                {
                }
            }
        }

        private async Task setAllExceptGridIdIsStartingGridToFalse(string exceptGridID, string parentStructureID)
        {
            // The edits are staged on the unit of work and written together by the single
            // CompleteAsync after the loop.
            var gridsExpectOne = await repository.SearchAsync(x => x.ID != exceptGridID && x.Structure_ID == parentStructureID);

            for (int i = 0; i < gridsExpectOne.Count(); i++)
            {
                var grid = gridsExpectOne.ElementAt(i);

                grid.IsStartingGrid = false;

                await unitOfWork.GridRepository.EditAsync(grid);
            }

            await unitOfWork.CompleteAsync();

        }
    }
}
