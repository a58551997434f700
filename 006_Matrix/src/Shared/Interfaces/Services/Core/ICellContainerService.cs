/*
 * Declares the cell container operations on top of the shared core-service and string-keyed async
 * delete contracts: filling a given container with its cells, listing and bulk-deleting containers
 * by grid id, and building new containers in memory.
 */
using Matrix.Shared.Interfaces.Generic;
using Matrix.Shared.Models;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services.Core
{
    public interface ICellContainerService : IBaseCoreService, IDeletableAsync<string>
    {
        Task<CellContainer> LoadAllCellsByCellContainerAsync(CellContainer cellContainer);
        Task<IEnumerable<CellContainer>> GetCellContainersByGridIdAsync(string gridID);
        /// <summary>
        /// Both generators are synchronous, and their parent id defaults to null; only
        /// GenerateDefault takes a folder flag.
        /// </summary>
        CellContainer GenerateDefault(bool isFolder, string parrentID = null);
        CellContainer GenerateContainer(string parrentID = null);
        Task DeleteAllByGridIdAsync(string gridID);
    }
}
