/*
 * Stores cell styles not as rows but as a JSON-serialized list in each user's Styles column, so
 * every read fetches that one string and deserializes it, and every change rewrites the whole
 * list. Reads query the database by user ID, while insert and delete prefer the user held by the
 * current state service and otherwise load the user by ID. Changes mark the user entity Modified
 * and reach the database only when the shared context is saved. The base class's queryable and
 * local lookups throw NotSupportedException, as there is no style entity set to query.
 */
using Autofac;
using Matrix.Shared.Interfaces.Repository;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Models.DBModels;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Matrix.DataAccess.Core
{
    internal class CellStyleRepository : BaseRepository<CellStyle>, ICellStyleRepository
    {
        private readonly MatrixDBContext dbContext;
        private readonly ICurrentStateService currentStateService;

        public CellStyleRepository(MatrixDBContext dbContext)
        {
            this.dbContext = dbContext;
            // The state service is resolved from App.Container when the repository is built rather
            // than passed into the constructor.
            currentStateService = App.Container.Resolve<ICurrentStateService>();
        }

        public async Task<CellStyle> GetByIdAndUserIdAsync(string id, string userID)
        {
            // Only the Styles string is selected; null means there is either no such user or a
            // user with no stored styles.
            var stringCellStyleList = await dbContext.Users.Where(x=> x.ID.Equals(userID))
                .Select(x=> x.Styles).FirstOrDefaultAsync();

            if (stringCellStyleList == null)
            {
                return null;
            }

            // Matching uses ordinal string equality on ID and returns the first match, or null.
            return JsonConvert.DeserializeObject<List<CellStyle>>(stringCellStyleList)
                .FirstOrDefault(x=> x.ID.Equals(id));
        }

        public async Task<IEnumerable<CellStyle>> GetFilteredListAndUserIdAsync(string userID, Expression<Func<CellStyle, bool>> query = null)
        {
            var stringCellStyleList = await dbContext.Users.Where(x => x.ID.Equals(userID))
                .Select(x => x.Styles).FirstOrDefaultAsync();

            if (stringCellStyleList == null)
            {
                return new List<CellStyle>();
            }

            var finalList = JsonConvert.DeserializeObject<List<CellStyle>>(stringCellStyleList);

            if (query == null)
            {
                return finalList;
            }


            // The filter runs in memory on the deserialized list; AsQueryable lets the expression
            // be applied without compiling it separately.
            return finalList.AsQueryable().Where(query).ToList();
        }

        public async Task<CellStyle> GetSingleAsync(string userId, Expression<Func<CellStyle, bool>> query = null)
        {
            var stringCellStyleList = await dbContext.Users.Where(x => x.ID.Equals(userId))
                .Select(x => x.Styles).FirstOrDefaultAsync();

            if (stringCellStyleList == null)
            {
                return null;
            }

            // As in the filtered list method, a null query applies no filter.
            var cellStyleList = JsonConvert.DeserializeObject<List<CellStyle>>(stringCellStyleList);
            // Compile turns the expression into a delegate for filtering the in-memory list.
            return query == null ? cellStyleList.FirstOrDefault() : cellStyleList.Where(query.Compile()).FirstOrDefault();
        }

        public async Task<CellStyle> InsertAsync(string userId, CellStyle data)
        {
            var stringCellStyleList = new List<CellStyle>();
            User currentUser;
            string currentStyles = string.Empty;

            // When a current user exists, that instance is changed and the userId argument is not
            // used.
            if (currentStateService?.CurrentUser != null)
            {
                currentUser = currentStateService.CurrentUser;
            }
            else
            {
                currentUser = dbContext.Users.Where(x => x.ID.Equals(userId)).FirstOrDefault();
            }

            currentStyles = currentUser.Styles;
            // An empty or whitespace Styles value starts a new list instead of being deserialized.
            if (!string.IsNullOrWhiteSpace(currentStyles))
            {
                stringCellStyleList = JsonConvert.DeserializeObject<List<CellStyle>>(currentStyles);
            }

            // The style is appended as given, with no check for an existing ID, so inserting the
            // same style twice stores two entries.
            stringCellStyleList.Add(data);

            currentStyles = JsonConvert.SerializeObject(stringCellStyleList);

            currentUser.Styles = currentStyles;

            // Marking the user Modified makes the next save write the whole row, including the
            // rewritten Styles string.
            dbContext.Entry(currentUser).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
            dbContext.Users.Update(currentUser);

            return data;


        }

        public async Task DeleteAsync(string userId, string entityId)
        {
            User currentUser = null;
      

            if (currentStateService?.CurrentUser != null)
            {
                currentUser = currentStateService.CurrentUser;
            }
            else
            {
                currentUser = await dbContext.Users.Where(x => x.ID.Equals(userId)).FirstOrDefaultAsync();
            }


            if(string.IsNullOrWhiteSpace(currentUser.Styles))
            {
                return;
            }

            var deserializedList = JsonConvert.DeserializeObject<List<CellStyle>>(currentUser.Styles);
            // Only the first style with this ID is removed; an unknown ID, like empty Styles,
            // returns with nothing staged.
            var entityToRemove = deserializedList.Find(x=> x.ID.Equals(entityId));
            if(entityToRemove == null)
            {
                return;
            }

            deserializedList.Remove(entityToRemove);
            currentUser.Styles = JsonConvert.SerializeObject(deserializedList);

            dbContext.Entry(currentUser).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
            dbContext.Users.Update(currentUser);
        }

        /// <summary>
        /// Base-class query paths throw, so styles are reached only through the user-scoped methods
        /// above.
        /// </summary>
        protected override IQueryable<CellStyle> GetEntities()
        {
            throw new NotSupportedException();
        }

        protected override CellStyle GetLocal(string id)
        {
            throw new NotSupportedException();
        }
    }
}
