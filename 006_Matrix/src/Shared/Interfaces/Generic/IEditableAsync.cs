/*
 * Declares an asynchronous edit that takes T2 data and returns a T1.
 */
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Generic;

public interface IEditableAsync<T1, in T2>
{
    Task<T1> EditAsync(T2 data);
}
