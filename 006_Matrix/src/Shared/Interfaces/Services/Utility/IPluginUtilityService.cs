/*
 * Internal contract that builds a ConfigurationViewModel from an execution plugin plus a
 * configuration value held as a string.
 */
using Matrix.Shared.ViewModels;
using Matrix.Shared.Models;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services.Utility
{
    internal interface IPluginUtilityService
    {
        Task<ConfigurationViewModel> GetSpecificConfigurationViewModel(ExecutionPlugin pluginSelected, string confStringValue);
    }
}
