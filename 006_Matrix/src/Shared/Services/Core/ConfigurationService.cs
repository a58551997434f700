using Matrix.DataAccess;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Matrix.Shared.Services.Core
{
    /// <summary>
    /// Stores the configurations that belong to each action.
    /// </summary>
    internal class ConfigurationService : IConfigurationService
    {
        private readonly IGenericRepository<Configuration> repository;

        public ConfigurationService(IGenericRepository<Configuration> repository)
        {
            this.repository = repository;
        }

        public async Task<IEnumerable<Configuration>> GetConfigurationsByExecutionPluginIdAsync(string executionPluginID)
        {
            return await repository.SearchAsync(conf => conf.ExecutionPlugin_ID == executionPluginID);
        }

        public async Task DeleteAsync(string id)
        {
            await repository.DeleteAsync(id);
        }

        /// <summary>
        /// Deletes at most one configuration for the action, even when there are duplicates.
        /// </summary>
        public async Task DeleteSingleByExecutionPluginIdAsync(string exPluginID)
        {
            try
            {
                //Try first time to find the configuration related to the current execution plugin
                var toRemove = (await repository.SearchAsync(x => x.ExecutionPlugin_ID.Equals(exPluginID))).SingleOrDefault();
                if (toRemove != null)
                    await DeleteAsync(toRemove.ID);
            }
            catch (Exception ex)
            {
                //Second atempt to check if we find duplicated configs related to same exPlugin
                // we use FirstOrDefault to get just the first of them dismissing the duplicates
                var toRemove2 = (await repository.SearchAsync(x => x.ExecutionPlugin_ID.Equals(exPluginID))).FirstOrDefault();
                if (toRemove2 == null)
                    return;
                await DeleteAsync(toRemove2.ID);
            }
        }

        public Configuration GenerateDefault(string parentExPluginID = null)
        {
            // CreationDate uses local time.
            return new Configuration() { ID = Guid.NewGuid().ToString(), ExecutionPlugin_ID = parentExPluginID, Name = "Config", CreationDate = DateTime.Now };
        }
    }
}
