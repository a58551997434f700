/*
 * Serves cell styles through the unit of work's cell style repository, scoping each lookup by a
 * user ID. Reads take that ID from the caller, while inserts and deletes take it from the current
 * user of the current state service, so a current user must be set before either write. A default
 * style can also be built in memory without being stored.
 */
using Matrix.DataAccess;
using Matrix.DataAccess.UnitOfWork;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Matrix.Shared.Services.Core
{
    internal class StyleService : IStyleService
    {
        private readonly IUnitOfWork unitOfWork;
        private readonly IGenericRepository<User> userRepository;
        private readonly ICurrentStateService currentStateService;

        public StyleService(IUnitOfWork unitOfWork, IGenericRepository<User> userRepository, ICurrentStateService currentStateService)
        {
            this.unitOfWork = unitOfWork;
            this.userRepository = userRepository;
            this.currentStateService = currentStateService;
        }

        public async Task<IEnumerable<CellStyle>> GetAllByUserId(string userID)
        {
            return await unitOfWork.CellStyleRepository.GetFilteredListAndUserIdAsync(userID);
        }

        public async Task<CellStyle> GetSingle(string id, string userId)
        {
            // Matches the style by exact, case-sensitive ID, searching only among the given user's
            // styles.
            return await unitOfWork.CellStyleRepository.GetSingleAsync(userId, X => X.ID.Equals(id));
        }

        /// <summary>
        /// Returns an unsaved style that is marked as not erasable and has a fresh GUID as its ID;
        /// it is stored only if passed to InsertAsync.
        /// </summary>
        public CellStyle GenerateDefault(string userID)
        {
            var newCellStyle = new CellStyle()
            {
                UserID = userID,
                ID = Guid.NewGuid().ToString(),
                Name = "Default",
                IsErasable = false,
            };
            return newCellStyle;

        }

        public async Task<CellStyle> InsertAsync(CellStyle newCellStyle)
        {
            return await unitOfWork.CellStyleRepository.InsertAsync(currentStateService.CurrentUser.ID, newCellStyle);
        }

        public async Task DeleteAsync(string id)
        {
            await unitOfWork.CellStyleRepository.DeleteAsync(currentStateService.CurrentUser.ID, id);
        }
    }
}
