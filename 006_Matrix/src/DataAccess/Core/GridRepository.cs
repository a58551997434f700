/*
 * Grid repository over one shared Entity Framework context. Reads eager-load each grid with its
 * cell containers and their cells, plus the cells' contents everywhere except the first-cascade
 * read. Writes only stage changes in the context's change tracker, because no method here calls
 * SaveChanges, so they take effect only when that context is saved. Lookups by ID go through
 * FindAsync, which checks tracked entities before querying. InsertAsync recovers from a
 * key-tracking clash by detaching the copy found through GetLocal.
 */
using Matrix.DataAccess.Core;
using Matrix.DataAccess.UnitOfWork;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Matrix.DataAccess.Core
{
    internal class GridRepository : BaseRepository<Shared.Models.Grid>, Shared.Interfaces.Repository.IGridRepository
    {
        /// <summary>
        /// Context set by the constructor; every query and staged change in this class runs on it.
        /// </summary>
        readonly Shared.Models.DBModels.MatrixDBContext dbContext;

        public GridRepository(Shared.Models.DBModels.MatrixDBContext dBContext) => dbContext = dBContext;

        #region CRUD Operations

        /// <summary>
        /// A null query returns every grid.
        /// </summary>
        public async Task<IEnumerable<Shared.Models.Grid>> SearchAsync(System.Linq.Expressions.Expression<Func<Shared.Models.Grid, bool>> query = default) =>
            await GetEntities()
            .Where(query ?? (x => true))
            .AsNoTracking()
            .ToListAsync();

        /// <summary>
        /// Looks the grid up by the passed entity's ID instead of removing the passed instance, so
        /// the argument only needs its ID filled in.
        /// </summary>
        public async Task DeleteAsync(Shared.Models.Grid entity)
        {
            try
            {
                Matrix.Shared.Models.Grid grid = await dbContext.FindAsync<Matrix.Shared.Models.Grid>(entity.ID);

                dbContext.Grids.Remove(grid);
            }
            catch (Exception)
            {
            }
        }

        public async Task DeleteRangeAsync(IEnumerable<Shared.Models.Grid> list)
        {
            try
            {
                // Deferred projection: Entity Framework turns the Contains below into one query
                // over all IDs, so a repeated ID loads its row once and an empty list loads
                // nothing.
                var listIfIDs = list.Select(x => x.ID);

                var items = await dbContext.Grids.Where(x => listIfIDs.Contains(x.ID)).ToListAsync();

                foreach (Matrix.Shared.Models.Grid grid in items)
                {
                    dbContext.Entry(grid).State = EntityState.Deleted;

                    dbContext.Grids.Remove(grid);
                }


            }
            catch (Exception)
            {
            }
        }

        public async Task<Shared.Models.Grid> InsertAsync(Shared.Models.Grid data)
        {
            try
            {
                // AddAsync returns the entry, whose Entity is the same object that was passed in,
                // now in the Added state.
                var newGrid = await dbContext.Grids.AddAsync(data);

                // Detaching stops the context from tracking this instance, so a later add or
                // attach with the same key does not clash with it.
                dbContext.Entry(newGrid.Entity).State = EntityState.Detached;

                return newGrid.Entity;
            }
            catch (Exception ex)
            {
                // Matches the tracking-conflict message by its text; in that case the already
                // tracked copy with this ID is detached and the add is retried once, while any
                // other exception returns null.
                if (ex.Message.Contains("The instance of entity type 'Grid' cannot be tracked because another instance with the key"))
                {
                    var tracked = GetLocal(data.ID);

                    if (tracked != null)
                        dbContext.Entry(tracked).State = EntityState.Detached;

                    var newGrid = await dbContext.Grids.AddAsync(data);

                    dbContext.Entry(newGrid.Entity).State = EntityState.Detached;

                    return newGrid.Entity;
                }

                return default(Shared.Models.Grid);
            }
        }

        public async Task<Shared.Models.Grid> EditAsync(Shared.Models.Grid data)
        {
            string structureId = data.Structure_ID;

            try
            {
                // FindAsync returns the tracked instance if one is loaded, otherwise it queries by
                // key; an unknown ID gives null, Entry then throws, and the catch returns null.
                var dbGrid = await dbContext.FindAsync<Shared.Models.Grid>(data.ID);

                // Setting Modified flags every property of the grid for update, not just the ones
                // the copy below changes.
                dbContext.Entry(dbGrid).State = EntityState.Modified;

                populateGridEditing(ref dbGrid, data);

                dbGrid.Structure_ID = structureId;

                // The returned Entity is the tracked dbGrid, not the data object passed in.
                return dbContext.Grids.Update(dbGrid).Entity;
            }
            catch (Exception)
            {
                return default(Shared.Models.Grid);
            }
        }

        /// <summary>
        /// Tracked read, so the grid and its loaded children stay in the context and later edits to
        /// them are picked up on save.
        /// </summary>
        public async Task<Shared.Models.Grid> GetAsync(string id) =>
            await GetEntities()
            .FirstOrDefaultAsync(x => x.ID.Equals(id));

        /// <summary>
        /// Same lookup as GetAsync, but it stops at cells and leaves each cell's Contents unloaded.
        /// </summary>
        public async Task<Shared.Models.Grid> GetByIdFirstCascadeAsync(string id) =>
            await GetEntitiesFirstCascade()
            .FirstOrDefaultAsync(x => x.ID.Equals(id));

        /// <summary>
        /// SingleOrDefaultAsync returns null when nothing matches and throws
        /// InvalidOperationException when more than one grid matches.
        /// </summary>
        public async Task<Matrix.Shared.Models.Grid> GetSingleAsync(System.Linq.Expressions.Expression<Func<Shared.Models.Grid, bool>> query) =>
            await GetEntities()
            .AsNoTracking()
            .Where(query)
            .SingleOrDefaultAsync();

        /// <summary>
        /// A null query returns every grid, as in SearchAsync.
        /// </summary>
        public async Task<IEnumerable<Shared.Models.Grid>> GetListAsync(System.Linq.Expressions.Expression<Func<Shared.Models.Grid, bool>> query = null) =>
            await GetEntities()
            .AsNoTracking()
            .Where(query ?? (x => true))
            .ToListAsync();

        #endregion

        /// <summary>
        /// Base query for most reads; each ThenInclude goes one level deeper: grid, then
        /// containers, then cells, then contents.
        /// </summary>
        protected override IQueryable<Shared.Models.Grid> GetEntities() =>
            dbContext.Grids
            .Include(x => x.CellContainers)
            .ThenInclude(container => container.Cells)
            .ThenInclude(cell => cell.Contents);

        private IQueryable<Shared.Models.Grid> GetEntitiesFirstCascade() =>
            dbContext.Grids
            .Include(x => x.CellContainers)
            .ThenInclude(container => container.Cells);

        /// <summary>
        /// Searches only entities the context already tracks, and runs no database query.
        /// </summary>
        protected override Shared.Models.Grid GetLocal(string id) => dbContext.Grids.Local.SingleOrDefault(x => x.ID.Equals(id));

        /// <summary>
        /// Copies the editable scalar fields from data onto the tracked grid; collections such as
        /// CellContainers are left as they are.
        /// </summary>
        void populateGridEditing(ref Shared.Models.Grid dbGrid, Shared.Models.Grid data)
        {
            dbGrid.Name = data.Name;
            dbGrid.Rows = data.Rows;
            dbGrid.SpacingType = data.SpacingType;
            dbGrid.MinimumRows = data.MinimumRows;
            dbGrid.MinimumColumns = data.MinimumColumns;
            dbGrid.IsStartingGrid = data.IsStartingGrid;
            dbGrid.IsActive = data.IsActive;
            dbGrid.GridType = data.GridType;
            dbGrid.GridPosition = data.GridPosition;
            dbGrid.EntityBackgroundColor = data.EntityBackgroundColor;
            dbGrid.EntityBackgroundImage = data.EntityBackgroundImage;
            dbGrid.Columns = data.Columns;
            dbGrid.Rows = data.Rows;
            dbGrid.ActivateRowColumns = data.ActivateRowColumns;
            dbGrid.CreationDate = data.CreationDate;
            dbGrid.Structure_ID = data.Structure_ID;
            dbGrid.PreviewImage = data.PreviewImage;
            dbGrid.GridZoomFactor = data.GridZoomFactor;
            dbGrid.GridZoomPercentage = data.GridZoomPercentage;
        }
    }
}

namespace Matrix
{
    /// <summary>
    /// Five culture codes written with an underscore, since a C# identifier cannot contain the
    /// hyphen of a tag such as it-IT.
    /// </summary>
    public enum Cultures
    {
        it_IT,
        en_US,
        fr_FR,
        de_DE,
        zh_CN
    }
}
