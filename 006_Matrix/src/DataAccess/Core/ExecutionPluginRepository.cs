/*
 * Keeps ExecutionPlugin rows in the shared MatrixDBContext, and every read goes through
 * GetEntities, so plugins come back with their Configurations loaded. When Entity_ID is null,
 * inserts and edits await MainPage.DisplayAlert and then go on with the write. Writes only change
 * what the context tracks and take effect when it is saved. Edits copy fields onto the row loaded
 * by key, inserts retry once after a same-key tracking conflict, edit and insert failures return
 * null, and delete failures are swallowed.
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
    internal class ExecutionPluginRepository : BaseRepository<ExecutionPlugin>, IExecutionPluginRepository
    {
        private readonly MatrixDBContext dbContext;
        public ExecutionPluginRepository(MatrixDBContext dBContext)
        {
            dbContext = dBContext;
        }

        public async Task<ExecutionPlugin> EditAsync(ExecutionPlugin data)
        {
            string parentEntityID = data.Entity_ID;
            // The alert runs before the try, and execution continues to the edit afterwards, so a
            // null Entity_ID is still written.
            if (parentEntityID == null)
            {
                await MainPage.DisplayAlert("Atention!", "You tried to insert an executionPlugin without Entity_ID. Memorize your steps and contact developers", "OK");
            }
            try
            {
                // Unknown IDs make FindAsync yield null; Entry then throws and the catch returns
                // null.
                ExecutionPlugin searchedEntity = await dbContext.FindAsync<ExecutionPlugin>(data.ID);
                dbContext.Entry(searchedEntity).State = EntityState.Modified;
                populateExecPluginEdit(ref searchedEntity, data);
                // Puts back the Entity_ID read at entry after populateExecPluginEdit has copied
                // the input's fields.
                searchedEntity.Entity_ID = parentEntityID;
                // Update marks every mapped property Modified, so the whole row is rewritten on
                // save.
                return dbContext.ExecutionPlugins.Update(searchedEntity).Entity;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<ExecutionPlugin> GetAsync(string id)
        {
            // Tracked read that also loads Configurations through GetEntities; yields null when no
            // plugin has the ID.
            ExecutionPlugin executionPlugin = await GetEntities().FirstOrDefaultAsync(x => x.ID == id);
            return executionPlugin;
        }

        public async Task<IEnumerable<ExecutionPlugin>> GetListAsync(Expression<Func<ExecutionPlugin, bool>> query = null)
        {
            // No tracking, so these results and their included Configurations cannot collide with
            // instances that later inserts add; a null query lists every plugin.
            IQueryable<ExecutionPlugin> entities = GetEntities().AsNoTracking();
            if (query != null)
                entities = entities.Where(query);
            IEnumerable<ExecutionPlugin> executionPluginList = await entities.ToListAsync();
            return executionPluginList;
        }

        public async Task<ExecutionPlugin> GetSingleAsync(Expression<Func<ExecutionPlugin, bool>> query)
        {
            // Throws if more than one plugin matches, since SingleOrDefaultAsync allows at most
            // one; no match yields null.
            ExecutionPlugin executionPlugin = await GetEntities().AsNoTracking().Where(query).SingleOrDefaultAsync();
            return executionPlugin;
        }

        public async Task<ExecutionPlugin> InsertAsync(ExecutionPlugin data)
        {
            try
            {
                // A null Entity_ID only triggers the alert; the add below still runs.
                if (data.Entity_ID == null)
                {
                    await MainPage.DisplayAlert("Atention!", "You tried to insert an executionPlugin without Entity_ID. Memorize your steps and contact developers", "OK");
                }
                return (await dbContext.ExecutionPlugins.AddAsync(data)).Entity;
            }
            catch (Exception ex)
            {
                // Only this tracking conflict leads to the single retry; the instance already tracked
                // under the same key is detached before the data is added again.
                if (ex.Message.Contains("The instance of entity type 'ExecutionPlugin' cannot be tracked because another instance with the key"))
                {
                    ExecutionPlugin tracked = GetLocal(data.ID);
                    if (tracked != null)
                        dbContext.Entry(tracked).State = EntityState.Detached;
                    // The retried add sits outside the try, so a second failure goes to the caller
                    // rather than returning null.
                    return (await dbContext.ExecutionPlugins.AddAsync(data)).Entity;
                }
                return null;
            }
        }

        public async Task DeleteAsync(ExecutionPlugin entity)
        {
            try
            {
                // Unknown IDs leave entityToDelete null, Remove throws, and the empty catch hides
                // it.
                ExecutionPlugin entityToDelete = await dbContext.FindAsync<ExecutionPlugin>(entity.ID);
                dbContext.ExecutionPlugins.Remove(entityToDelete);
            }
            catch (Exception)
            {
            }
        }

        public async Task DeleteRangeAsync(IEnumerable<ExecutionPlugin> list)
        {
            try
            {
                IEnumerable<string> idsToDelete = list.Select(x => x.ID);
                // Loads all listed plugins in one IN query; IDs with no row are skipped, and an
                // empty list removes nothing.
                List<ExecutionPlugin> entitiesToDelete = await dbContext.ExecutionPlugins.Where(x => idsToDelete.Contains(x.ID)).ToListAsync();
                foreach (ExecutionPlugin entityToDelete in entitiesToDelete)
                {
                    dbContext.Entry(entityToDelete).State = EntityState.Deleted;
                    dbContext.ExecutionPlugins.Remove(entityToDelete);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds Include on Configurations so each read through this method returns plugins with
        /// that collection filled.
        /// </summary>
        protected override IQueryable<ExecutionPlugin> GetEntities()
            => dbContext.ExecutionPlugins.Include(x => x.Configurations);

        protected override ExecutionPlugin GetLocal(string id)
        {
            // Searches tracked instances only, with no database round trip; the retry in
            // InsertAsync detaches what this finds.
            return dbContext.ExecutionPlugins.Local.SingleOrDefault(x => x.ID.Equals(id));
        }

        /// <summary>
        /// Copies Plugin_ID, Name, JumpType and Entity_ID; ID and the Configurations collection of
        /// the tracked row are not changed.
        /// </summary>
        private void populateExecPluginEdit(ref ExecutionPlugin returnData, ExecutionPlugin inputData)
        {
            returnData.Plugin_ID = inputData.Plugin_ID;
            returnData.Name = inputData.Name;
            returnData.JumpType = inputData.JumpType;
            returnData.Entity_ID = inputData.Entity_ID;
        }
    }
}
