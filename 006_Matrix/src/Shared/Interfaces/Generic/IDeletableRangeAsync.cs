/*
 * Declares asynchronous deletion of many entities; T is contravariant, used only as input.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Generic;

public interface IDeletableRangeAsync<in T>
{
    Task DeleteRangeAsync(IEnumerable<T> list);
}
