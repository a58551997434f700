using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Matrix.Shared.Enums;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Xamarin.Forms;
using Matrix.Shared.Models;

namespace Matrix.Migrations
{
    public class Migrator : DbContext
    {
        private SqliteConnection _connection;
        private DbSet<Shared.Models.Style> Styles { get; set; }

        private List<MigrationInfo> MigrationInfoList { get; set; }

        private string _databasePath { get; set; }
        private Versions ChangeVersion { get; }
        /// <summary>
        /// Holds what ExecuteScalar returned for user_version, which Microsoft.Data.Sqlite gives
        /// back as long, hence the (long) casts; only OnConfiguring and PostMigrationTask refresh
        /// it.
        /// </summary>
        private object _currentDbVersion { get; set; }
        public DbContext Context { get; private set; }
        /// <summary>
        /// The last entry in the order the resource lists them, taken before any sorting; both
        /// update methods do nothing unless its version is above the stored one.
        /// </summary>
        private MigrationInfo _lastUpdate { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            _connection = new SqliteConnection("Filename=" + _databasePath);
            _connection.Open();

            optionsBuilder.UseSqlite(_connection);

            GetDbVersion();

            Context = new DbContext(optionsBuilder.Options);

            _lastUpdate = MigrationInfoList.LastOrDefault();
        }

        private void GetDbVersion()
        {
            var command = new SqliteCommand("PRAGMA User_Version", _connection);
            _currentDbVersion = command.ExecuteScalar();
        }

        public async Task<int> UpdateSet()
        {
            int returnStatment = 0;
            try
            {
                // Example: stored 3 with a last-listed entry at 5 passes; if the last-listed entry
                // is 3 or lower nothing runs, whatever the other entries hold.
                if (_lastUpdate != null && _lastUpdate.Version > (long)_currentDbVersion)
                {
                    // Ascending order makes each stamp higher than the one before, so user_version
                    // ends at the last entry that succeeded.
                    MigrationInfoList = MigrationInfoList.OrderBy(mi => mi.Version).ToList();

                    foreach (MigrationInfo mig in MigrationInfoList)
	                {
                        try
                        {
                            // Compared with the version read at configuration: with stored 3 and
                            // Set entries 2, 4 and 5, entry 2 is skipped and 4 then 5 run, each
                            // followed by its own stamp.
                            if (mig.Version > (long)_currentDbVersion && mig.DatabaseType == DatabaseTypeEnum.Set)
                            {
                                await Database.ExecuteSqlCommandAsync(mig.Query);
                                // The result of the last stamp is what the method returns.
                                returnStatment = await Database.ExecuteSqlCommandAsync("PRAGMA User_Version =" + mig.Version.ToString() + ";");
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed entry is not stamped, so it is retried on the next
                            // start.
                            if (Database.CurrentTransaction != null)
                            {
                                Database.CommitTransaction();
                            }

                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure ends here with the connection closed and 0 returned; stamps already
                // written stay.
                _connection.Close();
                return 0;
            }

            if (Database.CurrentTransaction != null)
            {
                Database.CommitTransaction();
            }

            return returnStatment;
        }

        public async Task<int> UpdateUserDb()
        {
            int returnStatment = 0;
            try
            {
                if (_lastUpdate != null && _lastUpdate.Version > (long)_currentDbVersion)
                {
                    MigrationInfoList = MigrationInfoList.OrderBy(mi => mi.Version).ToList();

                    foreach (MigrationInfo mig in MigrationInfoList)
                    {
                        try
                        {
                            if ((mig.Version > (long)_currentDbVersion) && (mig.DatabaseType == DatabaseTypeEnum.UserDb))
                            {
                                await Database.ExecuteSqlCommandAsync(mig.Query);
                                returnStatment = await Database.ExecuteSqlCommandAsync("PRAGMA User_Version =" + mig.Version.ToString() + ";");
                            }
                        }
                        catch (Exception ex)
                        {
                            if (Database.CurrentTransaction != null)
                            {
                                Database.CommitTransaction();
                            }

                            throw;
                        }
                    }
                }
                // Runs whenever the user database opens; it converts the styles only below version 6.
                await PostMigrationTask();
            }
            catch (Exception ex)
            {
                // Failures from the style conversion land here too, so they also close the
                // connection and yield 0.
                _connection.Close();
                return 0;
            }

            if (Database.CurrentTransaction != null)
            {
                Database.CommitTransaction();
            }

            return returnStatment;
        }

        /// <summary>
        /// async void: callers cannot await it; UpdateUserDb awaits PostMigrationTask directly.
        /// </summary>
        public async void PostMigration()
        {
            await PostMigrationTask();
        }

        private async Task PostMigrationTask()
        {
            // Uses the version read at configuration, not one raised by UpdateUserDb, and needs a
            // UserDb entry numbered 5 in the list: stored 4 with such an entry converts, stored 6
            // skips.
            if((long)_currentDbVersion < 6 && MigrationInfoList.Any(mi => mi.Version == 5 && mi.DatabaseType == DatabaseTypeEnum.UserDb))
            {
                using DBConfiguration db = new DBConfiguration(_databasePath);
                // DBConfiguration opens its own context on the same file; its Styles property is
                // read by reflection and must enumerate as Style, or the cast below throws.
                var stylesSet = db.GetType().GetProperty("Styles").GetValue(db);

                List<Shared.Models.Style> styles = ((IEnumerable<Shared.Models.Style>)stylesSet).ToList();

                for (int i = 0; i < styles.Count(); i++)
                {
                    var style = styles[i];
                    TextPositionEnum textPositionEnum = TextPositionEnum.Left;
                    // Matching is case-sensitive: null, unknown or differently cased text such as
                    // "bottom" falls to Left.
                    switch (style.TextPosition)
                    {
                        case "Bottom":
                            textPositionEnum = TextPositionEnum.Bottom;
                            break;

                        case "Top":
                            textPositionEnum = TextPositionEnum.Top;
                            break;

                        case "Left":
                            textPositionEnum = TextPositionEnum.Left;
                            break;

                        case "Right":
                            textPositionEnum = TextPositionEnum.Right;
                            break;

                        case "Center":
                            textPositionEnum = TextPositionEnum.Center;
                            break;

                        default:
                            textPositionEnum = TextPositionEnum.Left;
                            break;
                    }
                    styles[i].SelectedTextPosition = textPositionEnum;
                }

                // Raises the version to 6 after the conversion, never lowering a later stamp.
                GetDbVersion();
                if ((long)_currentDbVersion < 6)
                {
                    await Database.ExecuteSqlCommandAsync("PRAGMA User_Version = 6;");
                }
                await db.SaveChangesAsync();
            }
        }

        public Migrator(string db)
        {
            _databasePath = db;
            // ChangeVersion is getter-only and still null here, so a new Versions is always
            // created.
            this.ChangeVersion = this.ChangeVersion ?? new Versions();
            // The resource under this key must be a List<MigrationInfo>, or the cast throws.
            this.MigrationInfoList = (List<MigrationInfo>)this.ChangeVersion["MigVersions"];
            // Comes after the path and list are set because touching Database makes EF Core call
            // OnConfiguring, which needs both.
            Database.GetDbConnection();
        }
    }
}
