/*
 * Abstract base for repositories that supply a queryable entity source and a lookup of local
 * entities by id.
 */
using System.Linq;

namespace Matrix.DataAccess
{
    public abstract class BaseRepository<T>
    {
        protected abstract IQueryable<T> GetEntities();

        protected abstract T GetLocal(string id);

    }
}
