/*
 * Declares configuration operations on top of the core-service and string-keyed delete contracts:
 * listing and deleting configurations by execution plugin id, and building a default configuration
 * whose parent plugin id may be null.
 */
using Matrix.Shared.Interfaces.Generic;
using Matrix.Shared.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services.Core
{
    public interface IConfigurationService : IBaseCoreService, IDeletableAsync<string>
	{
        Task<IEnumerable<Configuration>> GetConfigurationsByExecutionPluginIdAsync(string executionPluginID);
        Task DeleteSingleByExecutionPluginIdAsync(string executionPluginID);
        Configuration GenerateDefault(string parentExPluginID = null);
    }
}
