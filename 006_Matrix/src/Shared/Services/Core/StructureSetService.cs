/*
 * Manages a user's structure sets: lookup, loading their structure, cascading deletes, and the
 * set's preview image file. Deleting a set runs the structure cascade before removing the row, and
 * deleting by user also removes each set's folder under the app folder. A preview image is copied
 * to its own file under a GUID name, so deleting a grid's image file later leaves the set's
 * preview intact.
 */
using Matrix.DataAccess;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Matrix.Shared.Services.Core
{
    internal class StructureSetService : IStructureSetService
    {
        private readonly IGenericRepository<StructureSet> repository;
        private readonly IStructureService structureService;

        public StructureSetService(IGenericRepository<StructureSet> repository, IStructureService structureService)
        {
            this.repository = repository;
            this.structureService = structureService;
        }

        public async Task<System.Collections.Generic.IEnumerable<StructureSet>> GetStructureSetsByUserIdAsync(string userID)
        {
            return await repository.SearchAsync(ss => ss.User_ID == userID);
        }

        public async Task<StructureSet> GetByIdAsync(string structureSetId)
        {
            return await repository.GetByIdAsync(structureSetId);
        }

        public async Task<StructureSet> LoadAllStructuresByStructureSetAsync(StructureSet structureSet)
        {
            if (structureSet == null)
            {
                return null;
            }

            var structures = await structureService.GetStructuresByStructureSetIdAsync(structureSet.ID);
            // Only the first structure returned is kept as the child; any others are not attached.
            structureSet.ChildStructure = structures.ToList().FirstOrDefault();

            return structureSet;
        }

        public async Task DeleteAllByUserIdAsync(string userID)
        {
            var folderManager = DependencyService.Get<IFolderManager>();
            var structureSets = await repository.SearchAsync(x => x.User_ID.Equals(userID));

            foreach (var ss in structureSets)
            {
                // The rows are removed first, and then the folder named by the set's DBName is
                // deleted through the platform folder manager.
                await DeleteAsync(ss.ID);

                var folderToDeletePath = Path.Combine(AppViewModel.Folder, ss.DBName);
                await folderManager.DeleteFolderAsync(folderToDeletePath);
            }
        }

        public async Task DeleteAsync(string id)
        {
            await structureService.DeleteAllByStructureSetIdAsync(id);
            await repository.DeleteAsync(id);
        }

        /// <summary>
        /// Sets the preview of a structure set and does nothing when the set is missing. The names
        /// AutoStructurePreview.png and AutoGridPreview.jpg are stored as they are; any other image
        /// is copied to a new file first.
        /// </summary>
        public async Task SetPreviewImage(string ssID, string gridImagePathToClone)
        {
            try
            {
                var structureSet = await repository.GetByIdAsync(ssID);

                if (structureSet == null)
                {
                    return;
                }

                if (gridImagePathToClone != "AutoStructurePreview.png" && gridImagePathToClone != "AutoGridPreview.jpg")
                {
                    var imageName = Path.GetFileNameWithoutExtension(gridImagePathToClone);
                    var newGuid = System.Guid.NewGuid().ToString();

                    // Only the base name is swapped, so the extension and any folder part stay;
                    // for example, images/preview.png becomes images/<new guid>.png.
                    var newFileName = gridImagePathToClone.Replace(imageName, newGuid);

                    var sourcePath = Path.Combine(AppViewModel.Folder, gridImagePathToClone);
                    var destPath = Path.Combine(AppViewModel.Folder, newFileName);

                    // The GUID name keeps the copy from landing on an existing file, which
                    // File.Copy without overwrite refuses.
                    File.Copy(sourcePath, destPath);


                    try
                    {
                        // The old preview file is removed only after the copy succeeds; a failed
                        // delete is ignored and the new name is still saved.
                        File.Delete(Path.Combine(AppViewModel.Folder, structureSet.PreviewImage));
                    }
                    catch (Exception)
                    {

                    }

                    structureSet.PreviewImage = newFileName;
                    await repository.UpdateAsync(ssID, structureSet);

                    return;
                }

                // For the two fixed names, the set's previous preview file is deleted and the
                // fixed name itself is stored, with no copy.
                var pathToDelete = Path.Combine(AppViewModel.Folder, structureSet.PreviewImage);

                try
                {
                    File.Delete(pathToDelete);
                }
                catch (Exception)
                {

                }

                structureSet.PreviewImage = gridImagePathToClone;

                await repository.UpdateAsync(ssID, structureSet);
            }
            catch (Exception e)
            {
                throw e;
            }

        }
    }
}
