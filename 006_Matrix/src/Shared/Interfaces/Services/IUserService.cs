/*
 * Internal user contract on top of the core-service and string-keyed delete contracts. It adds a
 * per-user favorite-flag setter and an OldUserIsFavoriteFlagChanged event whose args carry a
 * string.
 */
using Matrix.Shared.Interfaces.Generic;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Events;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services
{
    internal interface IUserService : IBaseCoreService, IDeletableAsync<string>
    {
        event System.EventHandler<PropertyValueChangedEventArgs<string>> OldUserIsFavoriteFlagChanged;

        Task SetIsFavoriteFlag(string userID, bool newFlag);
    }
}
