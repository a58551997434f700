/*
 * Reads and stages changes to cell rows on the database context shared through the unit of work,
 * with the same pattern as the container repository: untracked reads with contents eager-loaded,
 * adds and edits staged on the context, and no save until the context is saved. Edits copy fields
 * onto the instance the context tracks, and a duplicate-key error on insert is handled by
 * detaching the tracked copy and adding again. Unlike container insertion, no navigation is
 * cleared before adding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Matrix.Shared.Interfaces.Generic;
using Matrix.Shared.Interfaces.Repository;
using Matrix.Shared.Models;
using Matrix.Shared.Models.DBModels;
using Microsoft.EntityFrameworkCore;

namespace Matrix.DataAccess.Core
{
    internal class CellRepository : BaseRepository<Cell>, ICellRepository
    {
        private readonly MatrixDBContext dbContext;


        public CellRepository(MatrixDBContext dBContext)
        {
            this.dbContext = dBContext;
        }

        /// <summary>
        /// A null query becomes an always-true predicate, so all cells with their contents are
        /// returned, untracked.
        /// </summary>
        public async Task<IEnumerable<Cell>> SearchAsync(Expression<Func<Cell, bool>> query = null)
        {
            return await GetEntities().AsNoTracking().Where(query ?? (x => true))
                .ToListAsync();
        }



        public async Task DeleteAsync(Cell entity)
        {
            try
            {
                // FindAsync returns the tracked instance Remove needs, loading it if needed; an
                // unknown ID gives null and the exception is caught with nothing staged.
                var tracker = await dbContext.FindAsync<Cell>(entity.ID);
                dbContext.Cells.Remove(tracker);
            }
            catch (Exception)
            {

            }
        }

        public async Task DeleteRangeAsync(IEnumerable<Cell> list)
        {
            try
            {
                IEnumerable<string> idsToDelete = list.Select(x => x.ID);
                // Only rows whose ID appears in the list are loaded and tracked; IDs with no row
                // are not found and cause no change.
                IReadOnlyList<Cell> tracker = await dbContext.Cells.Where(x => idsToDelete.Contains(x.ID)).ToListAsync();
                foreach (Cell ent in tracker)
                {
                    // Both the Deleted state and Remove stage the same deletion, applied at the
                    // next save.
                    dbContext.Entry(ent).State = Microsoft.EntityFrameworkCore.EntityState.Deleted;
                    dbContext.Cells.Remove(ent);
                }
            }
            catch (Exception)
            {

            }
        }

        public async Task<Cell> InsertAsync(Cell data)
        {

            try
            {
                // The cell is added as given, including any navigation it carries, and is written
                // only when the context is saved.
                var entry = await dbContext.Cells.AddAsync(data);
                return entry.Entity;
            }
            catch (Exception ex)
            {

                // Only the duplicate-key case is retried: the tracked cell with this ID is
                // detached so the caller's instance can be added; other failures return null.
                if (ex.Message.Contains("The instance of entity type 'Cell' cannot be tracked because another instance with the key"))
                {
                    var tracked = GetLocal(data.ID);
                    if (tracked != null)
                        dbContext.Entry(tracked).State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                    var entry = await dbContext.Cells.AddAsync(data);
                    return entry.Entity;
                }

                return null;
            }
        }

        public async Task<Cell> EditAsync(Cell data)
        {
            // The caller's CellContainer_ID is kept and set again after the copy, so the tracked
            // cell ends with that container.
            var ccID = data.CellContainer_ID;
            try
            {
                // The tracked instance is edited in place; an unknown ID makes Entry throw and the
                // method returns null.
                var tracker = await dbContext.FindAsync<Cell>(data.ID);
                dbContext.Entry(tracker).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                populateEntityForEdit(ref tracker, data);
                tracker.CellContainer_ID = ccID;                

                return dbContext.Cells.Update(tracker).Entity;
            }
            catch (Exception)
            {
                return null;
            }

        }


        /// <summary>
        /// This read is tracked and returns null when no cell has the ID.
        /// </summary>
        public async Task<Cell> GetAsync(string id)
        {
            return await GetEntities()
                                         .FirstOrDefaultAsync(x => x.ID == id);
        }

        /// <summary>
        /// Throws if several cells match, returns null for none.
        /// </summary>
        public async Task<Cell> GetSingleAsync(Expression<Func<Cell, bool>> query)
        {
            return await GetEntities().AsNoTracking()
                                     .Where(query)
                                     .SingleOrDefaultAsync();
        }

        public async Task<IEnumerable<Cell>> GetListAsync(Expression<Func<Cell, bool>> query = null)
        {
            return await GetEntities().AsNoTracking().Where(query ?? (x => true)).ToListAsync();
        }

        protected override IQueryable<Cell> GetEntities()
        {
            // Eager-loads each cell's Contents for every read in this class.
            return dbContext.Cells.Include(x => x.Contents);
        }

        protected override Cell GetLocal(string id)
        {
            // Searches only tracked cells, without a database query.
            return dbContext.Cells.Local.SingleOrDefault(x => x.ID.Equals(id));
        }

        /// <summary>
        /// The ID and Contents are not copied, so the tracked cell keeps its key and loaded
        /// contents.
        /// </summary>
        private void populateEntityForEdit(ref Cell returnCell, Cell inputCell)
        {
            returnCell.Name = inputCell.Name;
            returnCell.CellContainer_ID = inputCell.CellContainer_ID;
            returnCell.Cell_StyleId = inputCell.Cell_StyleId;
            returnCell.ZIndex = inputCell.ZIndex;   
            returnCell.JumpType = inputCell.JumpType;
            returnCell.PluginTags = inputCell.PluginTags;
         }
    }
}
