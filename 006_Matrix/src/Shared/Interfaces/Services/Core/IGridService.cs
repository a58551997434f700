/*
 * Declares grid operations on top of the core-service and string-keyed delete contracts. It has
 * three fetch-by-id variants that differ in how much of the child hierarchy they load, plus
 * listing and deleting by structure id and setting the starting flag.
 */
using Matrix.Shared.Interfaces.Generic;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services.Core
{
    public interface IGridService : IBaseCoreService, IDeletableAsync<string>
	{
        Task<Grid> GetByIdWithoutChildrenAsync(string id);
        Task<Grid> GetByIdWithChildrenAsync(string id);
        Task<Grid> GetByIdWithFirstCascadeAsync(string id);
        Task<IEnumerable<Grid>> GetListByStructureIdAsync(string structureID);
        Grid GenerateDefault(string parrentID = null);
        Task DeleteByStructureIdAsync(string structureID);
        Task<Grid> SetIsStartingFlag(string gridID, bool newFlag);
    }

}
