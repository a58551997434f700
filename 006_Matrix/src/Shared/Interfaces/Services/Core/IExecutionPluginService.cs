/*
 * Declares execution plugin operations on top of the core-service and string-keyed delete
 * contracts: fetching one plugin by id, listing plugins by an entity id or by a list of cell ids,
 * filling a plugin with its configuration, and deleting all plugins under a parent id.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces.Generic;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Matrix.Shared.Interfaces.Services.Core
{
    public interface IExecutionPluginService : IBaseCoreService, IDeletableAsync<string>
    {
        Task<ExecutionPlugin> GetSingleByID(string id);
        Task<IEnumerable<ExecutionPlugin>> GetListByEntityId(string entityID);
        Task<IEnumerable<ExecutionPlugin>> GetByListOfCellIds(List<string> cell_Ids);
        Task<ExecutionPlugin> LoadConfigurationByExecPluginAsync(ExecutionPlugin executionPlugin);
        Task DeleteAllByParentIdAsync(string parentId);
        /// <summary>
        /// Needs both a parent plugin id and a parent entity id, and neither has a default value.
        /// </summary>
        ExecutionPlugin GenerateDefault(string parentPluginID, string parentEntityID);
    }
}
