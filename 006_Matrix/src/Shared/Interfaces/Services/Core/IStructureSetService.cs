/*
 * Declares structure set operations on top of the core-service and string-keyed delete contracts:
 * filling a set with its structures, fetching by id, and listing or bulk-deleting sets by user id.
 */
using Matrix.Shared.Interfaces.Generic;
using Matrix.Shared.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services.Core
{
    public interface IStructureSetService : IBaseCoreService, IDeletableAsync<string>
    {
        Task<StructureSet> LoadAllStructuresByStructureSetAsync(StructureSet structureSet);
        Task<IEnumerable<StructureSet>> GetStructureSetsByUserIdAsync(string userID);
        Task<StructureSet> GetByIdAsync(string structureSetId);
        Task DeleteAllByUserIdAsync(string userID);
        /// <summary>
        /// Takes the preview image as a path string rather than as image bytes.
        /// </summary>
        Task SetPreviewImage(string ssID, string imagePath);
    }
}
