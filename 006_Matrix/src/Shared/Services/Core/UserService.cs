/*
 * Manages users, including deleting a user together with their structure sets and moving the
 * favorite flag between users. Setting the flag first clears it on every user that currently has
 * it, then saves the target user, then raises OldUserIsFavoriteFlagChanged once for each of those
 * earlier favorites so listeners can update.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Matrix.DataAccess;
using Matrix.Shared.Interfaces.Generic;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.Utility.Events;

namespace Matrix.Shared.Services.Core
{
    internal class UserService : IUserService
    {
        public event EventHandler<PropertyValueChangedEventArgs<string>> OldUserIsFavoriteFlagChanged;

        private readonly IGenericRepository<User> repository;
        private readonly IStructureSetService structureSetService;
        public UserService(IGenericRepository<User> repository, IStructureSetService structureSetService)
        {
            this.repository = repository;
            this.structureSetService = structureSetService;
        }
        public async Task DeleteAsync(string id)
        {
            // The user's structure sets are removed before the user record itself.
            await structureSetService.DeleteAllByUserIdAsync(id);
            await repository.DeleteAsync(id);
        }

        public async Task SetIsFavoriteFlag(string userID, bool newFlag)
        {
            // Earlier favorites are read before any update, so a user who is already a favorite
            // appears in this list too: it is reset to false, set back to true, and the event is
            // raised with its own ID in both arguments.
            var oldFavoriteUsers = await repository.SearchAsync(x => x.IsFavoriteUser);
            var thisUser = await repository.GetByIdAsync(userID);

            // Passing false changes only this user; other users' flags are left as they are and no
            // event is raised.
            if (newFlag == true)
            {
                await resetCurrentFavoriteUsers(oldFavoriteUsers);
            }

            thisUser.IsFavoriteUser = newFlag;
            await repository.UpdateAsync(thisUser.ID, thisUser);
            if (newFlag == true)
            {
                foreach (var oldUser in oldFavoriteUsers)
                {
                    OldUserIsFavoriteFlagChanged?.Invoke(this, new PropertyValueChangedEventArgs<string>(oldUser.ID, thisUser.ID));
                }
            }
        }
        /// <summary>
        /// A null list is skipped; each user is saved by its own UpdateAsync call.
        /// </summary>
        private async Task resetCurrentFavoriteUsers(IEnumerable<User> currentFavoriteUsers)
        {
            if (currentFavoriteUsers != null)
            {
                foreach (var user in currentFavoriteUsers)
                {
                    user.IsFavoriteUser = false;
                    await repository.UpdateAsync(user.ID, user);
                }
            }
        }
    }
}
