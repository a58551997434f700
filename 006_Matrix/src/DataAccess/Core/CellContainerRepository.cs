/*
 * Reads and stages changes to cell container rows on a database context shared with the unit of
 * work that creates the repository; nothing here saves, so staged adds, edits and removals reach
 * the database only when that shared context is saved. Reads go through GetEntities, which
 * eager-loads each container's cells and their contents, and most reads are untracked while
 * GetAsync returns tracked entities. Insert and edit copy Grid_ID aside before changing the entity
 * and write it back afterward. On an exception, the delete methods return without change and
 * insert or edit return null.
 */
using Matrix.Shared.Interfaces.Repository;
using Matrix.Shared.Models;
using Matrix.Shared.Models.DBModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Matrix.DataAccess.Core
{
    internal class CellContainerRepository : BaseRepository<CellContainer>, ICellContainerRepository
    {
        private readonly MatrixDBContext dbContext;


        public CellContainerRepository(MatrixDBContext dBContext)
        {
            this.dbContext = dBContext;
        }

        /// <summary>
        /// A null query is replaced by an always-true predicate, so every container is returned;
        /// results are untracked, so changing them stages nothing.
        /// </summary>
        public async Task<IEnumerable<CellContainer>> SearchAsync(Expression<Func<CellContainer, bool>> query = null)
        {
            return await GetEntities().AsNoTracking()
                .Where(query ?? (x => true)).ToListAsync();
        }



        public async Task DeleteAsync(CellContainer entity)
        {
            try
            {
                // FindAsync checks the entities the context already tracks before querying and
                // returns the tracked instance that Remove needs; an unknown ID gives null, Remove
                // then throws, and the catch ends the call with nothing staged.
                var tracker = await dbContext.FindAsync<CellContainer>(entity.ID);

                dbContext.CellContainers.Remove(tracker);
            }
            catch (Exception)
            {

            }
        }

        public async Task DeleteRangeAsync(IEnumerable<CellContainer> list)
        {
            try
            {
                // The IDs are matched in one query, and the loaded rows become tracked; IDs with
                // no row are simply not found.
                IEnumerable<string> idsToDelete = list.Select(x => x.ID);
                IReadOnlyList<CellContainer> tracker = await dbContext.CellContainers.Where(x => idsToDelete.Contains(x.ID)).ToListAsync();
                foreach (CellContainer ent in tracker)
                {
                    // Setting Deleted and calling Remove both stage the same deletion, which
                    // happens only when the context is saved.
                    dbContext.Entry(ent).State = Microsoft.EntityFrameworkCore.EntityState.Deleted;
                    dbContext.CellContainers.Remove(ent);
                }
            }
            catch (Exception)
            {

            }
        }

        public async Task<CellContainer> InsertAsync(CellContainer data)
        {
            // Grid_ID is copied before the Grid navigation is cleared, so AddAsync does not also
            // add or attach the referenced grid, and it is restored on the added entity so the
            // foreign key keeps the caller's value.
            var gridID = data.Grid_ID;
            try
            {
                data.Grid = null;                

                var entry = await dbContext.CellContainers.AddAsync(data);
                entry.Entity.Grid_ID = gridID;

                return entry.Entity;
            }
            catch (Exception ex)
            {
           
                // The retry applies only when the context already tracks another container with
                // the same key: that copy is detached and the caller's instance is added in its
                // place; any other exception yields null.
                if (ex.Message.Contains("The instance of entity type 'CellContainer' cannot be tracked because another instance with the key"))
                {
                    var tracked = GetLocal(data.ID);
                    if (tracked != null)
                        dbContext.Entry(tracked).State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                    var entry = await dbContext.CellContainers.AddAsync(data);
                    return entry.Entity;
                }

                return null;
            }
        }

        public async Task<CellContainer> EditAsync(CellContainer data)
        {
            var gridID = data.Grid_ID;
            try
            {
                // Edits are applied to the instance the context tracks rather than to the caller's
                // object, so no second tracked instance with the same key appears; an unknown ID
                // gives null, Entry throws, and the method returns null.
                var tracker = await dbContext.FindAsync<CellContainer>(data.ID);
                dbContext.Entry(tracker).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                populateCellContainer(ref tracker, data);
                tracker.Grid_ID = gridID;
                
                // Update on an entity that is already tracked keeps it Modified and returns that
                // same instance.
                return dbContext.CellContainers.Update(tracker).Entity;
            }
            catch (Exception)
            {
                return null;
            }

        }


        /// <summary>
        /// Unlike the other reads this query is tracked, so the returned container and its loaded
        /// cells are in the change tracker; null is returned when no ID matches.
        /// </summary>
        public async Task<CellContainer> GetAsync(string id)
        {
            return await GetEntities()
                                         .FirstOrDefaultAsync(x => x.ID == id);
        }

        /// <summary>
        /// SingleOrDefaultAsync throws if more than one container matches and returns null for
        /// none; the query has no null default here.
        /// </summary>
        public async Task<CellContainer> GetSingleAsync(Expression<Func<CellContainer, bool>> query)
        {
            return await GetEntities().AsNoTracking()
                                     .Where(query)
                                     .SingleOrDefaultAsync();
        }

        public async Task<IEnumerable<CellContainer>> GetListAsync(Expression<Func<CellContainer, bool>> query = null)
        {
            return await GetEntities().AsNoTracking().Where(query ?? (x => true)).ToListAsync();
        }

        /// <summary>
        /// Every read in this class goes through this query, so each result carries its Cells and
        /// each cell's Contents.
        /// </summary>
        protected override IQueryable<CellContainer> GetEntities()
        {
            return dbContext.CellContainers.Include(x => x.Cells).ThenInclude(cell => cell.Contents);
        }

        /// <summary>
        /// Local only searches entities already tracked, so no database query runs; SingleOrDefault
        /// throws if two tracked containers share the ID.
        /// </summary>
        protected override CellContainer GetLocal(string id)
        {
            return dbContext.CellContainers.Local.SingleOrDefault(x => x.ID.Equals(id));
        }

        /// <summary>
        /// Copies only the listed scalar columns; the ID and the Cells collection stay as they are
        /// on the tracked entity.
        /// </summary>
        private void populateCellContainer(ref CellContainer returnContainer, CellContainer inputContainer)
        {
            returnContainer.DisplayedCellID = inputContainer.DisplayedCellID;
            returnContainer.Column = inputContainer.Column;
            returnContainer.ColumnSpan = inputContainer.ColumnSpan;
            returnContainer.Row = inputContainer.Row;
            returnContainer.RowSpan = inputContainer.RowSpan;
            returnContainer.Grid_ID = inputContainer.Grid_ID;

            returnContainer.Style_ID = inputContainer.Style_ID;
            returnContainer.EntityBackgroundColor = inputContainer.EntityBackgroundColor;
            returnContainer.EntityBackgroundImage = inputContainer.EntityBackgroundImage;
            returnContainer.Name = inputContainer.Name;
            returnContainer.GridPositionIndex = inputContainer.GridPositionIndex;
            returnContainer.IsActive = inputContainer.IsActive;
            returnContainer.IsSpecial = inputContainer.IsSpecial;

        }
    }
}
