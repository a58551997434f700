/*
 * Generic async repository contract keyed by string IDs. It covers reads by ID, name or
 * expression, access to the context's tracked LocalView, and single or batch inserts, updates and
 * deletes.
 */
using Matrix.Shared.Models;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Matrix.DataAccess
{
    /// <summary>
    /// The IDisposable constraint applies to TEntity, so every entity type used here must be both
    /// EntityBase and disposable.
    /// </summary>
    public interface IGenericRepository<TEntity> where TEntity : EntityBase, IDisposable
    {
        Task<IEnumerable<TEntity>> GetAllAsync();

        Task<TEntity> GetByIdAsync(string id);

        Task<TEntity> GetByNameAsync(string name);

        LocalView<TEntity> GetLocalEntities();

        Task<bool> AnyAsync(Expression<Func<TEntity, bool>> query = null);

        Task<IEnumerable<TEntity>> SearchAsync(Expression<Func<TEntity, bool>> query = null);

        Task<TEntity> InsertAsync(TEntity entity);

        Task InsertRangeAsync(ICollection<TEntity> entities);

        Task UpdateAsync(string id, TEntity entity);

        Task UpdateRangeAsync(ICollection<TEntity> entities);

        Task DeleteAsync(string id, TEntity entity = null);

        Task DeleteRangeAsync(ICollection<TEntity> entities);

    }
}
