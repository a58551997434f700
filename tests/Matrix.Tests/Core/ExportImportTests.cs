/*
 * Exports a structure set built in the shared app's database and imports it back for the same
 * user. It then checks the copy's chain of structure, grid, container and cell. Last it runs
 * Export all and reads the alert it prints. Services are reached by name through reflection on the
 * app's assembly and resolved from App.Container.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Xunit;
using Cell = Matrix.Shared.Models.Cell;
using Grid = Matrix.Shared.Models.Grid;

namespace Matrix.Tests
{
    [Collection("Process environment")]
    public class ExportImportTests
    {
        /// <summary>Calls a method of one of the app's internal services as its view-models do.</summary>
        static Task Call(string service, string method, object argument)
        {
            // The type is looked up by full name in the App assembly and resolved from the
            // container. The named method is invoked with the one argument, and its result is
            // returned as a Task to await.
            var type = typeof(App).Assembly.GetType("Matrix.Shared.Interfaces.Services." + service);
            return (Task)type.GetMethod(method).Invoke(App.Container.Resolve(type), new[] { argument });
        }

        [Fact]
        public async Task StructureSetExportedAndImportedBackHasTheSameGridsAndCells()
        {
            // The shared app must be up before its container and database are used.
            await HeadTests.SharedApp.Value;
            T Repo<T>() => App.Container.Resolve<T>();
            // A unique name keeps this run's rows and files apart from other runs; every ID below
            // is derived from it with a one-letter prefix.
            var name = "Set" + Guid.NewGuid().ToString("N");
            var set = new StructureSet { ID = Guid.NewGuid().ToString(), Name = name, User_ID = "U-" + name, PreviewImage = "AutoStructurePreview.png" };
            set.DBName = "Set_" + set.ID;
            var user = await Repo<IGenericRepository<User>>().InsertAsync(new User { ID = set.User_ID, Name = name, PreviewImage = "AutoUserPreview.png" });
            await Repo<IGenericRepository<StructureSet>>().InsertAsync(set);
            await Repo<IGenericRepository<Structure>>().InsertAsync(new Structure { ID = "S-" + name, Name = "Home", ParentStructureSetId = set.ID, ParentUserId = set.User_ID });
            await Repo<IGenericRepository<Grid>>().InsertAsync(new Grid { ID = "G-" + name, Name = "Main", Structure_ID = "S-" + name, PreviewImage = "AutoGridPreview.jpg", IsStartingGrid = true });
            await Repo<IGenericRepository<CellContainer>>().InsertAsync(new CellContainer { ID = "C-" + name, Name = "Box", Grid_ID = "G-" + name });
            await Repo<IGenericRepository<Cell>>().InsertAsync(new Cell { ID = "X-" + name, Name = "yes", CellContainer_ID = "C-" + name });
            // The set's DBName folder is created under AppViewModel.Folder before the export.
            Directory.CreateDirectory(Path.Combine(AppViewModel.Folder, set.DBName));

            // The path where the export is expected, under Documents/Matrix/Exports.
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Matrix", "Exports", name + ".ssmtx");
            await Call("IEntityExportService", "ExportStructureSet", set);
            // PICK_FILE is set only around the import. It is cleared in finally, and the exported
            // file deleted, whether or not the import succeeds.
            Environment.SetEnvironmentVariable("PICK_FILE", file);
            try { await Call("IEntityImportService", "ImportStructureSetFromFile", set.User_ID); }
            finally { Environment.SetEnvironmentVariable("PICK_FILE", null); File.Delete(file); }

            // The copy is the user's one set besides the original; Single fails if the import made
            // none or several.
            var copy = (await Repo<IGenericRepository<StructureSet>>().SearchAsync(s => s.User_ID == set.User_ID && s.ID != set.ID)).Single();
            var structure = (await Repo<IGenericRepository<Structure>>().SearchAsync(s => s.ParentStructureSetId == copy.ID)).Single();
            var grid = (await Repo<IGenericRepository<Grid>>().SearchAsync(g => g.Structure_ID == structure.ID)).Single();
            var container = (await Repo<IGenericRepository<CellContainer>>().SearchAsync(c => c.Grid_ID == grid.ID)).Single();
            var cell = (await Repo<IGenericRepository<Cell>>().SearchAsync(c => c.CellContainer_ID == container.ID)).Single();
            // The copy's name is the original's with 1 appended, and its cell gets a new ID.
            Assert.Equal(new[] { name + "1", "Main", "Box", "yes" }, new[] { copy.Name, grid.Name, container.Name, cell.Name });
            Assert.NotEqual("X-" + name, cell.ID);

            // The sets page's Export all: the alert shown after it names the file written; a set whose structure has no grid goes too.
            await Repo<IGenericRepository<StructureSet>>().InsertAsync(new StructureSet { ID = "E-" + name, DBName = "Set_E-" + name, Name = "Empty", User_ID = set.User_ID, PreviewImage = "AutoStructurePreview.png" });
            await Repo<IGenericRepository<Structure>>().InsertAsync(new Structure { ID = "T-" + name, Name = "Empty", ParentStructureSetId = "E-" + name, ParentUserId = set.User_ID });
            var console = Console.Out;
            var printed = new StringWriter();
            // Console output is captured to read the alert text, then restored, and the .mtxproj
            // file is deleted.
            Console.SetOut(printed);
            try { await Call("IEntityExportService", "ExportAllStructureSets", user); }
            finally { Console.SetOut(console); File.Delete(Path.ChangeExtension(file, ".mtxproj")); }
            // The message must name the exported file's path followed by an opening bracket.
            Assert.Contains("Success: The file was exported to " + Path.ChangeExtension(file, ".mtxproj") + " [", printed.ToString());
        }
    }
}
