/*
 * Keeps Content rows in the shared MatrixDBContext in the same way as the Configuration
 * repository. It reads single rows by ID with tracking, and lists and predicate queries without
 * it. Inserts, edits and deletes only change tracking state until the context is saved. Before
 * adding, an insert stamps CreationDate with local time, and it recovers once from a same-key
 * tracking conflict by detaching the tracked copy. Edits copy Value, Cell_ID, ContentType and Name
 * onto the tracked row and return null on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Generic;
using Matrix.Shared.Interfaces.Repository;
using Matrix.Shared.Models;
using Matrix.Shared.Models.DBModels;
using Microsoft.EntityFrameworkCore;

namespace Matrix.DataAccess.Core
{
    internal class ContentRepository : BaseRepository<Content>, IContentRepository
    {
        private readonly MatrixDBContext dbContext;
        public ContentRepository(MatrixDBContext dbContext)
        {
            this.dbContext = dbContext;
        }

        public async Task DeleteAsync(Content entity)
        {
            try
            {
                // A missing ID makes FindAsync yield null, so Remove throws and the empty catch
                // hides it; the call then completes having staged nothing.
                Content entityToDelete = await dbContext.FindAsync<Content>(entity.ID);
                dbContext.Contents.Remove(entityToDelete);
            }
            catch (Exception)
            {
            }
        }

        public async Task DeleteRangeAsync(IEnumerable<Content> list)
        {
            try
            {
                IEnumerable<string> idsToDelete = list.Select(x => x.ID);
                // One query loads every row whose ID is in the input; an empty input loads
                // nothing, and a null input throws in Select, which the catch swallows.
                List<Content> entitiesToDelete = await dbContext.Contents.Where(x => idsToDelete.Contains(x.ID)).ToListAsync();
                foreach (Content entityToDelete in entitiesToDelete)
                {
                    // The Deleted state and the Remove call both stage the same deletion, which
                    // only happens when the context is saved.
                    dbContext.Entry(entityToDelete).State = EntityState.Deleted;
                    dbContext.Contents.Remove(entityToDelete);
                }
            }
            catch (Exception)
            {
            }
        }

        public async Task<Content> EditAsync(Content data)
        {
            string cellID = data.Cell_ID;
            try
            {
                // If data.ID matches no row, searchedEntity is null, Entry throws, and the catch
                // returns null to the caller.
                Content searchedEntity = await dbContext.FindAsync<Content>(data.ID);
                dbContext.Entry(searchedEntity).State = EntityState.Modified;
                populateContentEdit(ref searchedEntity, data);
                // Restores the Cell_ID read before the copy, so the foreign key matches the value
                // data carried on entry.
                searchedEntity.Cell_ID = cellID;
                return dbContext.Contents.Update(searchedEntity).Entity;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<Content> GetAsync(string id)
        {
            // Tracked read, unlike the list queries below, so the result can be changed and saved
            // through this context.
            Content content = await GetEntities().FirstOrDefaultAsync(x=>x.ID==id);
            return content;
        }

        public async Task<IEnumerable<Content>> GetListAsync(Expression<Func<Content, bool>> query = null)
        {
            // Untracked, so returned rows never conflict with tracked instances that inserts or
            // edits add; without a query every row is returned.
            IQueryable<Content> entities = GetEntities().AsNoTracking();
            if (query != null)
                entities = entities.Where(query);
            IEnumerable<Content> content = await entities.ToListAsync();
            return content;
        }

        public async Task<Content> GetSingleAsync(Expression<Func<Content, bool>> query)
        {
            // Yields null for no match but throws, uncaught, if two or more rows satisfy the
            // query.
            Content content = await GetEntities().AsNoTracking().Where(query).SingleOrDefaultAsync();
            return content;
        }

        public async Task<Content> InsertAsync(Content data)
        {
            try
            {
                // Set on the caller's object before adding, so a retry after a tracking conflict
                // keeps this same timestamp.
                data.CreationDate = DateTime.Now;
                return (await dbContext.Contents.AddAsync(data)).Entity;
            }
            catch (Exception ex)
            {
                // Only a same-key tracking conflict is retried: the tracked instance is detached
                // and data is added again, and any other error returns null.
                if (ex.Message.Contains("The instance of entity type 'Content' cannot be tracked because another instance with the key"))
                {
                    Content tracked = GetLocal(data.ID);
                    if (tracked != null)
                        dbContext.Entry(tracked).State = EntityState.Detached;
                    // A failure of this retry is not caught and propagates to the caller.
                    return (await dbContext.Contents.AddAsync(data)).Entity;
                }
                return null;
            }
        }

        protected override IQueryable<Content> GetEntities()
        {
            return dbContext.Contents;
        }

        protected override Content GetLocal(string id)
        {
            // Looks only at instances the context already tracks, without querying; it throws if
            // two tracked instances share the ID.
            return dbContext.Contents.Local.SingleOrDefault(x => x.ID.Equals(id));
        }

        

        /// <summary>
        /// Overwrites the four editable fields; ID and CreationDate on the tracked row are left
        /// untouched.
        /// </summary>
        private void populateContentEdit(ref Content returnData, Content inputData)
        {
            returnData.Value = inputData.Value;
            returnData.Cell_ID = inputData.Cell_ID;
            returnData.ContentType = inputData.ContentType;
            returnData.Name = inputData.Name;
        }
    }
}
