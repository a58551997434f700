/*
 * Declares an asynchronous insert that takes T2 data and returns a T1.
 */
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Generic;

public interface IInsertableAsync<T1, in T2>
{
    Task<T1> InsertAsync(T2 data);
}
