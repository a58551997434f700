/*
 * Declares cell style operations scoped by user: listing a user's styles, fetching one by style id
 * and user id, building a default style, inserting, and deleting by id. Unlike the core services
 * above, it extends no shared base contract.
 */
using Matrix.Shared.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Matrix.Shared.Interfaces.Services.Core
{
    public interface IStyleService
    {
        Task<IEnumerable<CellStyle>> GetAllByUserId(string userID);
        Task<CellStyle> GetSingle(string id, string userId);
        CellStyle GenerateDefault(string userID);
        Task<CellStyle> InsertAsync(CellStyle data);
        Task DeleteAsync(string id);
    }
}
