/*
 * Declares an asynchronous query for the T values matching an expression; the predicate parameter
 * defaults to null.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Generic;

public interface ISearchableListAsync<T>
{
    Task<IEnumerable<T>> GetListAsync(Expression<Func<T, bool>> query = null);
}
