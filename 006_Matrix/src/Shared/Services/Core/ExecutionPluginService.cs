/*
 * Finds, loads and deletes execution plugins, which belong to a parent entity through Entity_ID,
 * and attaches their configurations on request. Deleting a plugin goes through the configuration
 * service first, so the configurations keyed by its ID are cleared before the plugin row. Deleting
 * by parent repeats that for each plugin. The single lookup uses the dedicated plugin repository,
 * while the list queries use the generic one.
 */
using Matrix.DataAccess;
using Matrix.Shared.Interfaces.Repository;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Matrix.Shared.Services.Core
{
    internal class ExecutionPluginService : IExecutionPluginService
    {
        private readonly IGenericRepository<ExecutionPlugin> repository;
        private readonly IExecutionPluginRepository executionPluginRepository;
        private readonly IConfigurationService configurationService;

        public ExecutionPluginService(IGenericRepository<ExecutionPlugin> repository,IExecutionPluginRepository executionPluginRepository, IConfigurationService configurationService)
        {
            this.repository = repository;
            this.executionPluginRepository = executionPluginRepository;
            this.configurationService = configurationService;
        }

        public async Task<ExecutionPlugin> GetSingleByID(string id)
        {
            return await executionPluginRepository.GetAsync(id);
        }

        public async Task<IEnumerable<ExecutionPlugin>> GetListByEntityId(string entityID)
        {
            return await repository.SearchAsync(e => e.Entity_ID == entityID);
        }

        public async Task<IEnumerable<ExecutionPlugin>> GetByListOfCellIds(List<string> cell_Ids)
        {
            // An empty list matches no plugin, so the result is empty.
            return await repository.SearchAsync(e => cell_Ids.Contains(e.Entity_ID));
        }

        public async Task DeleteAsync(string id)
        {
            // Configurations are removed before the plugin so none are left pointing at a plugin
            // ID that no longer exists.
            await configurationService.DeleteSingleByExecutionPluginIdAsync(id);
            await repository.DeleteAsync(id);
        }

        public async Task<ExecutionPlugin> LoadConfigurationByExecPluginAsync(ExecutionPlugin executionPlugin)
        {
            if (executionPlugin == null)
            {
                return null;
            }

            var configurations = await configurationService.GetConfigurationsByExecutionPluginIdAsync(executionPlugin.ID);
            // Replaces any configurations already loaded on this instance and returns the same
            // object, so a caller holding it in a list sees the change too.
            executionPlugin.Configurations = new TableSource<Configuration>(configurations);

            return executionPlugin;
        }

        public async Task DeleteAllByParentIdAsync(string parentId)
        {
            var executionPlugins = await repository.SearchAsync(x => x.Entity_ID.Equals(parentId));
            foreach (var ep in executionPlugins)
            {
                // Plugins are deleted one at a time, so a failure partway leaves the earlier ones
                // already gone.
                await DeleteAsync(ep.ID);
            }
        }

        public ExecutionPlugin GenerateDefault(string parentPluginID, string parentEntityID = null)
        {
            // Builds a plugin with a fresh GUID and the local creation time; nothing is persisted
            // here.
            return new ExecutionPlugin
            {
                ID = System.Guid.NewGuid().ToString(),
                Plugin_ID = parentPluginID,
                CreationDate = System.DateTime.Now,
                Name = "ExecutionPlugin",
                Entity_ID = parentEntityID
            };
        }

     
    }
}
