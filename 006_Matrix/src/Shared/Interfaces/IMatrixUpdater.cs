/*
 * Declares one asynchronous Update call that takes no arguments and returns no result.
 */
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces
{
    public interface IMatrixUpdater
    {
        Task Update();
    }
}
