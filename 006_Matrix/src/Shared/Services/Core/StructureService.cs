/*
 * Reads structures by parent structure set or by ID, attaches their grids, and deletes them in
 * cascade. Deleting a structure first runs the grid service's full delete for each of its grids,
 * then removes the structure row. Deleting by structure set repeats that for each structure.
 */
using Matrix.DataAccess;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using System.Threading.Tasks;

namespace Matrix.Shared.Services.Core
{
    internal class StructureService : IStructureService
    {
        private readonly IGenericRepository<Structure> repository;
        private readonly IGridService gridService;

        public StructureService(IGenericRepository<Structure> repository, IGridService gridService)
        {
            this.repository = repository;
            this.gridService = gridService;
        }

        public async Task<System.Collections.Generic.IEnumerable<Structure>> GetStructuresByStructureSetIdAsync(string structureSetID)
        {
            return await repository.SearchAsync(s => s.ParentStructureSetId == structureSetID);
        }

        public async Task<Structure> GetByIdAsync(string structureId)
        {
            return await repository.GetByIdAsync(structureId);
        }

        public async Task<Structure> LoadAllGridsByStructureAsync(Structure structure)
        {
            if (structure == null)
            {
                return null;
            }

            var grids = await gridService.GetListByStructureIdAsync(structure.ID);
            // Replaces any grids already on the structure and returns the same instance; a null
            // structure yields null.
            structure.Grids = new TableSource<Grid>(grids);

            return structure;
        }

        public async Task DeleteAllByStructureSetIdAsync(string setID)
        {
            // Structures are matched by ParentStructureSetId and deleted one by one.
            var structures = await repository.SearchAsync(x => x.ParentStructureSetId.Equals(setID));
            foreach (var structure in structures)
            {
                await DeleteAsync(structure.ID);
            }
        }


        public async Task DeleteAsync(string id)
        {
            // Grids go first so none are left pointing at a removed structure.
            await gridService.DeleteByStructureIdAsync(id);
            await repository.DeleteAsync(id);
        }
    }
}
