/*
 * Declares an asynchronous read of a T2 by a key of type T1.
 */
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Generic;

public interface IReadableAsync<in T1, T2>
{
    Task<T2> GetAsync(T1 id);
}
