/*
 * Looks up and removes the contents attached to cells through the content repository, and builds
 * default contents in memory.
 */
using Matrix.DataAccess;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Matrix.Shared.Services.Core
{
    internal class ContentService : IContentService
    {
        private readonly IGenericRepository<Content> repository;

        public ContentService(IGenericRepository<Content> repository)
        {
            this.repository = repository;
        }

        public async Task<IEnumerable<Content>> GetContentsByCellId(string cellID)
        {
            return await repository.SearchAsync(c => c.Cell_ID == cellID);
        }

        public async Task DeleteAsync(string id)
        {
            await repository.DeleteAsync(id);
        }

        /// <summary>
        /// Removes the single content of a cell and does nothing when the cell has none; two or
        /// more matches make SingleOrDefault throw InvalidOperationException to the caller.
        /// </summary>
        public async Task DeleteSingleByCellIdAsync(string cellID)
        {
            var toRemove = (await repository.SearchAsync(x => x.Cell_ID.Equals(cellID))).SingleOrDefault();
            if (toRemove == null)
                return;
            await DeleteAsync(toRemove.ID);
        }

        /// <summary>
        /// Builds an unsaved content with a fresh GUID ID and the fixed default ContentType name;
        /// parrentID becomes Cell_ID and may be null.
        /// </summary>
        public Content GenerateDefault(string parrentID = null)
        {
            return new Content() { ID = Guid.NewGuid().ToString(), Cell_ID = parrentID, ContentType = "Matrix.View.Controls.IControls.TextImage.TextImage", Name = "Content" };
        }
    }
}
