/*
 * Entity Framework Core repository over a MatrixDBContext for any EntityBase type. Reads use
 * AsNoTracking, so what they return is not held by the context. Writes go through the change
 * tracker and SaveChangesAsync, and most of them detach their entities afterwards, so the context
 * does not keep stale copies between calls. GetLocal searches the context's in-memory tracked set,
 * and DeleteAsync and UpdateAsync use it to settle clashes with a copy that is already tracked.
 * Dispose disposes the context that was passed in, so the repository and the context share one
 * lifetime.
 */
using Matrix.Shared.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Matrix.Shared.Models.DBModels;

namespace Matrix.DataAccess
{
    /// <summary>
    /// Entity Framework repository for EntityBase records; InsertAsync swallows exceptions, so its
    /// failures show only as a null result.
    /// </summary>
    public class GenericRepositoryService<TEntity> : BaseRepository<TEntity>, IGenericRepository<TEntity> where TEntity : EntityBase
    {
        /// <summary>
        /// Every method works through this context, and the repository's Dispose disposes it as
        /// well.
        /// </summary>
        protected readonly MatrixDBContext dbContext;

        public GenericRepositoryService(MatrixDBContext dBContext)
        {
            this.dbContext = dBContext;
        }


        #region CREATE
        public async Task<TEntity> InsertAsync(TEntity entity)
        {
            try
            {
                // For an ExecutionPlugin, the plugin is attached before its Cell reference is
                // cleared, so AddAsync below finds no Cell in the graph to add.
                if (entity is ExecutionPlugin)
                {
                    dbContext.Attach<TEntity>(entity);
                    (entity as ExecutionPlugin).Cell = null;
                }

                var insertedEntity = await dbContext.Set<TEntity>().AddAsync(entity);
                await dbContext.SaveChangesAsync();
                // Detaching after the save frees this key in the context, so a later call can
                // attach another instance with the same ID without a tracking clash.
                dbContext.Entry<TEntity>(insertedEntity.Entity).State = EntityState.Detached;
                return insertedEntity.Entity;
            }
            catch (Exception ex)
            {
                return default(TEntity);
            }

        }

        public async Task InsertRangeAsync(ICollection<TEntity> entities)
        {
            try
            {
                await dbContext.Set<TEntity>().AddRangeAsync(entities);
                await dbContext.SaveChangesAsync();

                // After a successful save every entity is detached, so none of them stays in the
                // context's Local view.
                foreach (var entity in entities)
                {
                    dbContext.Entry<TEntity>(entity).State = EntityState.Detached;
                }
            }
            catch (Exception ex)
            {
                // On failure the entities are detached before the exception is rethrown, so the
                // failed batch is not left marked Added and sent again by the next
                // SaveChangesAsync.
                foreach (var entity in entities)
                {
                    dbContext.Entry<TEntity>(entity).State = EntityState.Detached;
                }
                throw;
            }
        }

        #endregion

        #region DELETE
        /// <summary>
        /// When an entity is passed, id is not read. Otherwise the row is fetched by id, and when
        /// no row matches, the call returns without error.
        /// </summary>
        public async Task DeleteAsync(string id, TEntity entity = null)
        {
            try
            {
                if (entity == null)
                {
                    entity = await GetByIdAsync(id);
                }

                if (entity == null)
                {
                    return;
                }

                // The fetched entity is untracked, so Remove attaches it; where the context already
                // tracks a copy with the same key, that copy is removed instead.
                dbContext.Set<TEntity>().Remove(GetLocal(entity.ID) ?? entity);

                await dbContext.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// No tracked copies are looked up first, unlike DeleteAsync, so an instance whose key
        /// another tracked instance already holds makes RemoveRange fail.
        /// </summary>
        public async Task DeleteRangeAsync(ICollection<TEntity> entities)
        {
            try
            {
                dbContext.Set<TEntity>().RemoveRange(entities);
                await dbContext.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                throw;
            }

        }
        #endregion

        #region READ
        public async Task<IEnumerable<TEntity>> GetAllAsync()
        {
            return await dbContext.Set<TEntity>().AsNoTracking().ToListAsync();
        }

        /// <summary>
        /// AsNoTracking keeps the result out of the change tracker, so GetLocal will not find it,
        /// and it can be passed straight to UpdateAsync or DeleteAsync.
        /// </summary>
        public async Task<TEntity> GetByIdAsync(string id)
        {
            return await dbContext.Set<TEntity>().AsNoTracking().FirstOrDefaultAsync(e => e.ID == id);
        }

        public Task<TEntity> GetByNameAsync(string name)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A null query only tests whether the set holds any row at all.
        /// </summary>
        public async Task<bool> AnyAsync(Expression<Func<TEntity, bool>> query = null)
        {
            if (query == null)
            {
                return await GetEntities().AnyAsync();
            }

            return await GetEntities().AnyAsync(query);
        }

        /// <summary>
        /// On failure this returns null rather than an empty list, so callers must check for null
        /// as well as for zero rows.
        /// </summary>
        public async Task<IEnumerable<TEntity>> SearchAsync(Expression<Func<TEntity, bool>> query = null)
        {
            try
            {
                // A null query returns every row.
                return await (query == null ? GetEntities() : GetEntities().Where(query)).AsNoTracking().ToListAsync();
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        #endregion

        #region UPDATE
        public async Task UpdateAsync(string id, TEntity entity)
        {
            try
            {
                // The id argument is ignored; the entity's own key decides which row is updated.
                // A copy with the same key that the context already tracks is detached first, so
                // that this one can be attached.
                var tracked = GetLocal(entity.ID);
                if (tracked != null && tracked != entity)
                    dbContext.Entry<TEntity>(tracked).State = EntityState.Detached;
                // Setting the state to Modified marks every property as changed, so all columns
                // are written, not just the ones that differ.
                dbContext.Entry<TEntity>(entity).State = EntityState.Modified;
                dbContext.Set<TEntity>().Update(entity);
                await dbContext.SaveChangesAsync();
                // Detached again after the save, so the next update can attach another instance
                // with this key.
                dbContext.Entry<TEntity>(entity).State = EntityState.Detached;
            }
            catch (Exception ex)
            {
                // Detaching on failure stops the rejected changes from being sent again by a later
                // SaveChangesAsync.
                dbContext.Entry<TEntity>(entity).State = EntityState.Detached;
                throw;
            }
        }

        /// <summary>
        /// No tracked copies are detached first, unlike UpdateAsync, so Attach fails when the
        /// context already tracks another instance with the same key. These entities also stay
        /// tracked after the save.
        /// </summary>
        public async Task UpdateRangeAsync(ICollection<TEntity> entities)
        {
            try
            {
                foreach (var entity in entities)
                {
                    dbContext.Attach<TEntity>(entity);
                    dbContext.Entry<TEntity>(entity).State = EntityState.Modified;
                    dbContext.Set<TEntity>().Update(entity);

                }

                await dbContext.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Returns the context's live view of tracked entities. Instances detached by the insert
        /// and single-update methods are not in it.
        /// </summary>
        public LocalView<TEntity> GetLocalEntities()
        {
            return dbContext.Set<TEntity>().Local;
        }

        /// <summary>
        /// A tracked query over the whole set. AnyAsync uses it as it is, and SearchAsync adds
        /// AsNoTracking.
        /// </summary>
        protected override IQueryable<TEntity> GetEntities()
        {
            return dbContext.Set<TEntity>();
        }

        /// <summary>
        /// Disposes the shared context, so no method of this instance can be used afterwards.
        /// </summary>
        public void Dispose()
        {
            dbContext.Dispose();
        }

        protected override TEntity GetLocal(string id)
        {
            // Null if the id is not tracked locally.
            return dbContext.Set<TEntity>().Local.SingleOrDefault(x => x.ID == id);
        }
    }
}
