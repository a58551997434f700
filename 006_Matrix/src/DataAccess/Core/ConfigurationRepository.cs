/*
 * Stages inserts, edits and deletes of Configuration rows on a shared MatrixDBContext and reads
 * them back: single lookups by ID are tracked, while lists and predicate queries are untracked. No
 * method here calls SaveChanges, so every write only changes what the context tracks until the
 * context is saved. Edits load the tracked row by key, copy fields from the input onto it and mark
 * it updated. Failures in edits return null, and failures in deletes are swallowed.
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
    public class ConfigurationRepository : BaseRepository<Configuration>, IConfigurationRepository
    {
        private readonly MatrixDBContext dbContext;
        public ConfigurationRepository(MatrixDBContext dbContext)
        {
            this.dbContext = dbContext;
        }

        /// <summary>
        /// Reads with tracking, so the returned instance is attached to dbContext and changes made
        /// to it are picked up on the next save; yields null when no row has the ID.
        /// </summary>
        public async Task<Configuration> GetAsync(string id)
        {
            Configuration configuration = await GetEntities().FirstOrDefaultAsync(x=>x.ID==id);
            return configuration;
        }

        public async Task<IEnumerable<Configuration>> GetListAsync(Expression<Func<Configuration, bool>> query = null)
        {
            // AsNoTracking keeps listed rows out of the change tracker, so they cannot clash with
            // an instance later added under the same key; a null query returns every row.
            IQueryable<Configuration> entities = GetEntities().AsNoTracking();
            if (query != null)
                entities = entities.Where(query);
            IEnumerable<Configuration> configurationList = await entities.ToListAsync();
            return configurationList;
        }

        public async Task<Configuration> GetSingleAsync(Expression<Func<Configuration, bool>> query)
        {
            // SingleOrDefaultAsync yields null on no match but throws when more than one row
            // matches, and that exception is not caught here.
            Configuration configuration = await GetEntities().AsNoTracking().Where(query).SingleOrDefaultAsync();
            return configuration;
        }

        public async Task<Configuration> EditAsync(Configuration data)
        {
            string explugID = data.ExecutionPlugin_ID;
            try
            {
                // FindAsync checks tracked instances before querying; if no row has data.ID it
                // yields null, Entry(null) throws, and the catch turns that into a null result.
                Configuration searchedEntity = await dbContext.FindAsync<Configuration>(data.ID);
                dbContext.Entry(searchedEntity).State = EntityState.Modified;
                populateConfigurationEdit(ref searchedEntity, data);
                // Writing back the ID captured before the copy keeps the foreign key equal to the
                // value data held when the call began.
                searchedEntity.ExecutionPlugin_ID = explugID;
                // Update marks the whole entity Modified, so every mapped column is written on
                // save, not only the four copied fields.
                return dbContext.Configurations.Update(searchedEntity).Entity;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public async Task<Configuration> InsertAsync(Configuration data)
        {
            try
            {
                return (await dbContext.Configurations.AddAsync(data)).Entity;
            }
            catch (Exception ex)
            {
                // Adding a second instance whose key is already tracked throws with this message;
                // any other failure makes the method return null.
                if (ex.Message.Contains("The instance of entity type 'Configuration' cannot be tracked because another instance with the key"))
                {
                    // The instance already tracked under the same key is detached before the
                    // data is added again.
                    Configuration tracked = GetLocal(data.ID);
                    if (tracked != null)
                        dbContext.Entry(tracked).State = EntityState.Detached;
                    // If this second add also fails, its exception reaches the caller, because it
                    // runs inside the catch block rather than the try.
                    return (await dbContext.Configurations.AddAsync(data)).Entity;
                }
                return null;
            }
        }

        public async Task DeleteAsync(Configuration entity)
        {
            try
            {
                // When no row matches, FindAsync yields null and Remove throws; the empty catch
                // swallows that, so deleting an unknown ID finishes without any effect.
                Configuration entityToDelete = await dbContext.FindAsync<Configuration>(entity.ID);
                dbContext.Configurations.Remove(entityToDelete);
            }
            catch (Exception)
            {
            }
        }
        public async Task DeleteRangeAsync(IEnumerable<Configuration> list)
        {
            try
            {
                // EF Core turns the ID list into an IN filter, so all matching rows load in one
                // query; an empty list loads and removes nothing, and IDs with no row are skipped.
                IEnumerable<string> idsToDelete = list.Select(x => x.ID);
                List<Configuration> entitiesToDelete = await dbContext.Configurations.Where(x => idsToDelete.Contains(x.ID)).ToListAsync();
                foreach (Configuration entityToDelete in entitiesToDelete)
                {
                    // Setting Deleted and then calling Remove both leave the row marked for
                    // deletion on the next save.
                    dbContext.Entry(entityToDelete).State = EntityState.Deleted;
                    dbContext.Configurations.Remove(entityToDelete);
                }
            }
            catch (Exception)
            {
            }
        }

        protected override IQueryable<Configuration> GetEntities()
        {
            return dbContext.Configurations;
        }

        protected override Configuration GetLocal(string id)
        {
            // Searches only instances already in the change tracker, with no database query;
            // SingleOrDefault expects at most one local instance per ID.
            return dbContext.Configurations.Local.SingleOrDefault(x => x.ID.Equals(id));
        }

        /// <summary>
        /// Copies the four editable fields onto the tracked entity; its ID and any other properties
        /// stay as loaded.
        /// </summary>
        private void populateConfigurationEdit(ref Configuration returnEntity, Configuration inputEntity)
        {
            returnEntity.ContentType = inputEntity.ContentType;
            returnEntity.ExecutionPlugin_ID = inputEntity.ExecutionPlugin_ID;
            returnEntity.Name = inputEntity.Name;
            returnEntity.Value = inputEntity.Value;
        }
    }
}
