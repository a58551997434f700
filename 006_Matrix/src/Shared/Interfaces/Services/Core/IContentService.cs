/*
 * Declares content operations on top of the core-service and string-keyed delete contracts:
 * listing and deleting contents by cell id, and building a default content with an optional parent
 * id.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.Generic;
using Matrix.Shared.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services.Core
{
    public interface IContentService : IBaseCoreService, IDeletableAsync<string>
	{
        /// <summary>
        /// Returns a Task even though the name has no Async suffix, so callers must await it.
        /// </summary>
        Task<IEnumerable<Content>> GetContentsByCellId(string cellID);
        Task DeleteSingleByCellIdAsync(string cellID);
        Content GenerateDefault(string parrentID = null);
    }
}
