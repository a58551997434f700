/*
 * Internal contract that adds a bulk delete by cell id to the core-service and string-keyed delete
 * contracts.
 */
using Matrix.Shared.Interfaces.Generic;
using Matrix.Shared.Models;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services.Core
{
    internal interface IPluginService : IBaseCoreService, IDeletableAsync<string>
    {
        Task DeleteAllByCellIdAsync(string cellID);
    }
}
