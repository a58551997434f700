using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces
{
    /// <summary>
    /// Represents a model with an asynchronous initialization capability.
    /// </summary>
    public interface IAsyncInitialization
    {
        /// <summary>
        /// Executes Pre-Initialize
        /// </summary>
        Task PreInitializeAsync();
    }
}
