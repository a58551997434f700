/*
 * Declares an asynchronous delete of a single entity of type T.
 */
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Generic;

public interface IDeletableAsync<T>
{
    Task DeleteAsync(T entity);
}
