using Matrix.Shared.Interfaces.Generic;
using Matrix.Shared.Models;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Repository;

/// <summary>
/// Cell styles are always looked up together with a user id.
/// </summary>
public interface ICellStyleRepository
{
    /// <summary>
    /// Retrieves a CellStyle by its Id and UserID asynchronously.
    /// </summary>
    Task<CellStyle> GetByIdAndUserIdAsync(string id, string userID);
    /// <summary>
    /// Retrieves a list of entities by userId asynchronously.
    /// </summary>
    Task<IEnumerable<CellStyle>> GetFilteredListAndUserIdAsync(string userID, Expression<System.Func<CellStyle, bool>> query = null);
    /// <summary>
    /// Retrieves a single entity by id asynchronously.
    /// </summary>
    Task<CellStyle> GetSingleAsync(string userId, Expression<System.Func<CellStyle, bool>> query = null);
    /// <summary>
    /// Inserts a new CellStyle entity asynchronously.
    /// </summary>
    Task<CellStyle> InsertAsync(string userId, CellStyle data);

    /// <summary>
    /// Deletes the style only within the given user's data.
    /// </summary>
    Task DeleteAsync(string userId, string entityId);
}

/// <summary>
/// Full grid repository built from the generic asynchronous operations.
/// </summary>
public interface IGridRepository: IDeletableAsync<Grid>, IDeletableRangeAsync<Grid>, IInsertableAsync<Grid, Grid>, IEditableAsync<Grid, Grid>, IReadableAsync<string, Grid>, ISearchableAsync<Grid>, ISearchableListAsync<Grid>
{
    /// <summary>
    /// Retrieves a Grid from the database, including linked Cells and all associated relationships in cascade.
    /// </summary>
    /// <param name="Id">The unique identifier of the Grid.</param>
    /// <returns>A Task containing the matching Grid entity or null.</returns>
    Task<Grid> GetByIdFirstCascadeAsync(string Id);
}
