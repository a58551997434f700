/*
 * Owns one database context and hands that same instance to every repository it creates, so
 * changes staged through any of them are saved together by one CompleteAsync call. Repositories
 * only stage work, CompleteAsync commits it, and Dispose disposes the shared context, after which
 * none of these repositories can use it.
 */
using Matrix.DataAccess.Core;
using Matrix.Shared.Interfaces.Repository;
using Matrix.Shared.Models.DBModels;
using System;
using System.Threading.Tasks;

namespace Matrix.DataAccess.UnitOfWork
{
    public class UnitOfWork : IUnitOfWork
    {
        #region Data members

        private readonly MatrixDBContext dBContext;

        #endregion

        #region Repositories

        public IGridRepository GridRepository { get; private set; }

        public ICellContainerRepository CellContainerRepository { get; private set; }

        public ICellRepository CellRepository { get; private set; }

        public IConfigurationRepository ConfigurationRepository { get; private set; }

        public IContentRepository ContentRepository { get; private set; }

        public IExecutionPluginRepository ExecutionPluginRepository { get; private set; }

        public ICellStyleRepository CellStyleRepository { get; private set; }

        #endregion  

        /// <summary>
        /// Each repository is built once here on the same context, so they share one change tracker
        /// for the life of this unit of work.
        /// </summary>
        public UnitOfWork(MatrixDBContext dBContext)
        {            
            this.dBContext = dBContext;

            this.GridRepository = new GridRepository(this.dBContext);
            this.CellContainerRepository = new CellContainerRepository(this.dBContext);
            this.ConfigurationRepository = new ConfigurationRepository(this.dBContext);
            this.CellRepository = new CellRepository(this.dBContext);
            this.ContentRepository = new ContentRepository(this.dBContext);
            this.ExecutionPluginRepository = new ExecutionPluginRepository(this.dBContext);            
            this.CellStyleRepository = new CellStyleRepository(this.dBContext);
        }

        public async Task CompleteAsync()
        {
            try
            {
                // A failed save is shown to the user and then rethrown, so callers
                // can tell from this call whether anything was saved.
                await dBContext.SaveChangesAsync();
            }
            catch(Exception ex)
            {
             // The message and inner exception are shown in an awaited alert, which completes
             // before the exception is rethrown.
             await MainPage.DisplayAlert ("Error SaveChangesAsync",String.Format("{0}.\n {1}",ex.Message,ex.InnerException), "Ok");
             throw;
            }

            return;
        }


        /// <summary>
        /// Disposing the context ends its use by every repository above, since they all hold this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            dBContext.Dispose();
            return;
        }
    }
}
