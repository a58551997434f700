/*
 * Declares structure operations on top of the core-service and string-keyed delete contracts:
 * filling a structure with its grids, fetching one by id, and listing or bulk-deleting structures
 * by structure set id.
 */
using Matrix.Shared.Interfaces.Generic;
using Matrix.Shared.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services.Core
{
    public interface IStructureService : IBaseCoreService, IDeletableAsync<string>
	{
        Task<Structure> LoadAllGridsByStructureAsync(Structure structure);
        Task<IEnumerable<Structure>> GetStructuresByStructureSetIdAsync(string structureSetID);
        Task<Structure> GetByIdAsync(string structureId);
        Task DeleteAllByStructureSetIdAsync(string setID);
    }
}
