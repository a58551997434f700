/*
 * Declares an asynchronous lookup of one T matching an expression predicate.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Generic;

public interface ISearchableAsync<T>
{
    Task<T> GetSingleAsync(Expression<Func<T, bool>> query);
}
