/*
 * Reads, builds and deletes cell containers, the records that group cells under a grid. Cell
 * lookups, default cells and cell deletion go through the cell service. Removing a grid's
 * containers therefore walks from grid to container to cell to content and execution plugins,
 * awaiting each delete in turn. The generate methods only build objects in memory with fresh GUID
 * IDs and never call the repository.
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
    internal class CellContainerService : ICellContainerService
    {
        private readonly IGenericRepository<CellContainer> repository;
        private readonly ICellService cellService;

        public CellContainerService(IGenericRepository<CellContainer> repository, ICellService cellService)
        {
            this.repository = repository;
            this.cellService = cellService;
        }

            /// <summary>
            /// Fills the given container's Cells from storage and returns that same instance; a
            /// null container returns null without a lookup. Cells are ordered by ascending ZIndex,
            /// so stored ZIndex 2, 0, 1 come back as 0, 1, 2. List.Sort is not stable, so cells
            /// that share a ZIndex have no fixed order.
            /// </summary>
            public async Task<CellContainer> LoadAllCellsByCellContainerAsync(CellContainer cellContainer)
            {
                if (cellContainer == null) return null;
            var cellsList = (await cellService.GetCellsByCellContainerIdAsync(cellContainer.ID)).ToList();
        if (cellsList.Any() && cellsList.Count > 0)
            cellsList.Sort((a, b) => a.ZIndex.CompareTo(b.ZIndex));

        cellContainer.Cells = new TableSource<Cell>(cellsList);
            return cellContainer;
            }

        public async Task<IEnumerable<CellContainer>> GetCellContainersByGridIdAsync(string gridID)
        {
            return await repository.SearchAsync(cc => cc.Grid_ID == gridID);
        }

        public async Task DeleteAllByGridIdAsync(string gridID)
        {
            // Each matching container goes through DeleteAsync one at a time, so its cells and
            // their children are removed before the container itself.
            var listOfCellContainersToRemove = await repository.SearchAsync(x => x.Grid_ID.Equals(gridID));
            foreach (var cellContainer in listOfCellContainersToRemove)
            {
                //Since this cell container is going to be removed, we would need to remove all cells first and also execution plugins too
                await DeleteAsync(cellContainer.ID);
            }
        }

        /// <summary>
        /// Cells are removed first, each with its content and execution plugins, and the container
        /// record is deleted only after all of them have been awaited.
        /// </summary>
        public async Task DeleteAsync(string id)
        {
            await cellService.DeleteAllByCellContainerIdAsync(id);
            await repository.DeleteAsync(id);
        }

        /// <summary>
        /// Builds an unsaved container under the grid parrentID with one default cell at ZIndex 0,
        /// plus a second cell at ZIndex 1 when isFolder is true; each cell takes the new
        /// container's ID as its parent.
        /// </summary>
        public CellContainer GenerateDefault(bool isFolder, string parrentID = null)
        {
            List<Cell> cells = new List<Cell>();
            var cellContainer = new CellContainer() { ID = Guid.NewGuid().ToString(), Grid_ID = parrentID, Name = "CellContainer", Cells = new TableSource<Cell>(null) };

            //Creating the first default cell
            cells.Add(cellService.GenerateDefault(cellContainer.ID, 0));

            //Create the second default cell if this is a default folder
            if (isFolder)
                cells.Add(cellService.GenerateDefault(cellContainer.ID, 1));

            cellContainer.Cells = new TableSource<Cell>(cells);
            return cellContainer;
        }

        public CellContainer GenerateContainer(string parrentID = null)
        {
            return new CellContainer() { ID = Guid.NewGuid().ToString(), Grid_ID = parrentID, Name = "CellContainer", Cells = new TableSource<Cell>(null) };
        }
    }
}
