using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations.Schema;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Utility;

namespace Matrix.Shared.Models
{
    /// <summary>
    /// Represent the global Configuration as Database access instance, DataBase CONFIGURATION.db3 contains:
    /// * StructureSet  (contains menu structure)
    /// * Users
    /// * Styles
    /// * Scans
    /// * Scans
    /// </summary>
    /// <seealso cref="Microsoft.EntityFrameworkCore.DbContext" />
    public class DBConfiguration : DbContext
    {
        private string _databasePath;
        private Microsoft.Data.Sqlite.SqliteConnection _connection;
        public DbSet<StructureSet> StructureSets { get; set; }

        public DbSet<User> Users { get; set; }

        public DbSet<Style> Styles { get; set; }

        public DbSet<Scan> NewScan { get; set; }

        public DbSet<Scans> NewScans { get; set; }


        [NotMapped]
        public static AppViewModel AppViewModel { get; set; }

        /// <summary>
        /// Static callback taking four strings and returning a bool, shared by every context.
        /// </summary>
        public static Func<string, string, string, string, bool> MessageBox { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="DBConfiguration"/> class.
        /// </summary>
        public DBConfiguration()
        {
            // Reads the static AppViewModel, so that must be set before this constructor is used.
            _databasePath = AppViewModel.ConfigurationDBPath;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DBConfiguration"/> class.
        /// </summary>
        /// <param name="databasePath">The database path.</param>
        public DBConfiguration(string databasePath = "")
        {
            _databasePath = databasePath;
        }

        /// <summary>
        /// Override riferite alla creazione e l'apertura della connessione per il database
        /// </summary>
        /// <param name="optionsBuilder">The options builder.</param>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The context opens its own connection and hands EF Core an already open connection.
            Microsoft.Data.Sqlite.SqliteConnection conn =
                new Microsoft.Data.Sqlite.SqliteConnection($"Filename={_databasePath}");


            conn.Open();
            _connection = conn;
            optionsBuilder.UseSqlite(conn);
        }

        public override void Dispose()
        {
            base.Dispose();
            _connection?.Dispose();
            _connection = null;
        }

        /// <summary>
        /// Extra method per la creazione di un nuovo database a partire da l'attuale identificato dalla classe
        /// </summary>
        /// <param name="Path">Path in cui il database va implementato/param>
        /// <param name="Query">The query.</param>
        /// <returns>Task&lt;DBConfiguration&gt;.</returns>
        public async Task<DBConfiguration> CloneNewFile(string Path, System.Linq.Expressions.Expression<Func<Structure, bool>> Query = null)
        {
            Query = Query == null ? x => x != null : Query;
            // An existing target file is neither overwritten nor cleaned; it is opened and
            // returned as it is.
            bool exist = System.IO.File.Exists(Path);
            if (!exist)
            {
                System.IO.File.Copy(_databasePath, Path);
            }

            var dbEdit = new DBConfiguration(Path);
            if (!exist)
            {
                // Runs only for a fresh copy. Layout rows of types Structure, Grid, CellContainer,
                // Cell and Content are then deleted from the shared Entity table by Discriminator,
                // while rows of other types stay in the copy.
                dbEdit.Database.EnsureCreated();
                //pulizia db copiato:

                string CleanStructuresQuery = $"delete from Entity WHERE Discriminator = 'Structure' ";

                string CleanGridssQuery = $"delete from Entity WHERE Discriminator = 'Grid' ";
                string CleanCellContainersQuery = $"delete from Entity WHERE Discriminator = 'CellContainer' ";
                string CleanCellsQuery = $"delete from Entity WHERE Discriminator = 'Cell' ";
                string CleanContentsQuery = $"delete from Entity WHERE Discriminator = 'Content' ";
                await dbEdit.Database.ExecuteSqlCommandAsync(CleanStructuresQuery);
                await dbEdit.Database.ExecuteSqlCommandAsync(CleanGridssQuery);
                await dbEdit.Database.ExecuteSqlCommandAsync(CleanCellContainersQuery);
                await dbEdit.Database.ExecuteSqlCommandAsync(CleanCellsQuery);

                await dbEdit.Database.ExecuteSqlCommandAsync(CleanContentsQuery);


                // The deletes above are raw SQL that has already run; this call only saves changes
                // tracked by the context.
                dbEdit.SaveChanges();
            }

            return dbEdit;
        }
    }
}
