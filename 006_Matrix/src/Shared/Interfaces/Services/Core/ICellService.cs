/*
 * Declares cell operations on top of the core-service and string-keyed delete contracts: filling a
 * given cell with its contents or execution plugins, listing and bulk-deleting cells by container
 * id, and building a default cell.
 */
using Matrix.Shared.Interfaces.Generic;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services.Core
{
    public interface ICellService : IBaseCoreService, IDeletableAsync<string>
	{
        Task<Cell> LoadAllContentsByCellAsync(Cell Cell);
        Task<Cell> LoadAllExecutionPluginsByCellAsync(Cell Cell);
        Task<IEnumerable<Cell>> GetCellsByCellContainerIdAsync(string containerID);
        Task DeleteAllByCellContainerIdAsync(string containerID);
        /// <summary>
        /// Synchronous; the caller supplies the owning container id and the z-index the new cell
        /// gets.
        /// </summary>
        Cell GenerateDefault(string cellContainerID, int zIndex);
    }
}
