using Matrix.Shared.Interfaces.Repository;
using System.Threading.Tasks;

namespace Matrix.DataAccess.UnitOfWork
{
    /// <summary>
    /// Groups the repositories that share one workspace; their changes persist only when
    /// CompleteAsync is called.
    /// </summary>
    public interface IUnitOfWork
    {
        IGridRepository GridRepository { get; }

        ICellContainerRepository CellContainerRepository { get; }

        ICellRepository CellRepository { get; }

        IConfigurationRepository ConfigurationRepository { get; }

        IContentRepository ContentRepository { get; }

        IExecutionPluginRepository ExecutionPluginRepository { get; }

        ICellStyleRepository CellStyleRepository { get; }


        /// <summary>
        /// Saves all entries operated in Workspace (Thread) to the local database.
        /// </summary>
        /// <returns></returns>
        Task CompleteAsync();

        /// <summary>
        /// Releases/Ends the current workspace (thread).
        /// </summary>
        void Dispose();
    }
}
