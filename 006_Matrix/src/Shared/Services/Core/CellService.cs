/*
 * Loads, builds and deletes cells, passing each cell's contents to the content service and its
 * execution plugins to the plugin service. The load methods fill a child collection on the passed
 * cell and return that same instance. Deletion removes the children before the cell record.
 */
using Matrix.DataAccess;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Matrix.Shared.Services.Core
{
    internal class CellService : ICellService
    {
        private readonly IGenericRepository<Cell> repository;
        private readonly IContentService contentService;
        private readonly IExecutionPluginService executionPluginService;

        public CellService(IGenericRepository<Cell> repository, IContentService contentService, IExecutionPluginService executionPluginService)
        {
            this.repository = repository;
            this.contentService = contentService;
            this.executionPluginService = executionPluginService;
        }

        public async Task<Cell> LoadAllContentsByCellAsync(Cell cell)
        {
            if (cell == null) return null;
            var contents = await contentService.GetContentsByCellId(cell.ID);
            cell.Contents = new TableSource<Content>(contents);
            return cell;
        }

        /// <summary>
        /// Plugins are ordered by ascending CreationDate, so the earliest-created one comes first;
        /// a null cell returns null without a lookup.
        /// </summary>
        public async Task<Cell> LoadAllExecutionPluginsByCellAsync(Cell cell)
        {
            if (cell == null) return null;
            var plugins = await executionPluginService.GetListByEntityId(cell.ID);
            cell.ExecutionPlugins = new TableSource<ExecutionPlugin>(plugins.OrderBy(x => x.CreationDate));
            return cell;
        }

        public async Task<IEnumerable<Cell>> GetCellsByCellContainerIdAsync(string containerID)
        {
            return await repository.SearchAsync(c => c.CellContainer_ID == containerID);
        }

        /// <summary>
        /// The cell ID is assigned before the content is generated so that the default content can
        /// point at it; nothing is saved here.
        /// </summary>
        public Cell GenerateDefault(string parrentID, int zIndex)
        {
            var cell = new Cell() { ID = Guid.NewGuid().ToString(), CellContainer_ID = parrentID, Name = "Cell", ZIndex = zIndex };
            cell.Contents = new TableSource<Content>(null) { contentService.GenerateDefault(cell.ID) };
            return cell;
        }

        /// <summary>
        /// The content step expects at most one content per cell: with two or more, SingleOrDefault
        /// throws and both the plugins and the cell stay in place.
        /// </summary>
        public async Task DeleteAsync(string id)
        {
            //As is requested to remove all elements associated to this cell, we need also to remove the content first and the execution plugins
            await contentService.DeleteSingleByCellIdAsync(id);
            await executionPluginService.DeleteAllByParentIdAsync(id);

            //In the last step remove the cell
            await repository.DeleteAsync(id);
        }

        /// <summary>
        /// Each matching cell is deleted one at a time through DeleteAsync, so its content and
        /// plugins go with it.
        /// </summary>
        public async Task DeleteAllByCellContainerIdAsync(string containerID)
        {
            var listOfCellsToRemove = await repository.SearchAsync(x => x.CellContainer_ID.Equals(containerID));
            foreach (var cell in listOfCellsToRemove)
            {
                await DeleteAsync(cell.ID);
            }
        }
    }
}
