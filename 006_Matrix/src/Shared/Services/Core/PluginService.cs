/*
 * Holds a plugin repository plus cell and configuration services, supplied through the
 * constructor, behind the IPluginService interface.
 */
using Matrix.DataAccess;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using System.Threading.Tasks;

namespace Matrix.Shared.Services.Core
{
    using Plugin = Matrix.Shared.Models.Plugin;

    /// <summary>
    /// Inside this namespace, Plugin refers to the model type through the alias above. The alias
    /// takes precedence over Plugin types from imported namespaces.
    /// </summary>
    internal class PluginService : IPluginService
    {
        private readonly IGenericRepository<Plugin> repository;
        private readonly ICellService cellService;
        private readonly IConfigurationService configurationService;

        public PluginService(IGenericRepository<Plugin> repository, ICellService cellService, IConfigurationService configurationService)
        {
            this.repository = repository;
            this.cellService = cellService;
            this.configurationService = configurationService;
        }

        public async Task DeleteAsync(string id)
        {
        }

        public async Task DeleteAllByCellIdAsync(string cellID)
        {
        }
    }
}
