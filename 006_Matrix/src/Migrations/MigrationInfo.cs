/*
 * One migration step: the SQL to run, the version it stamps, and which database it targets.
 */
using Matrix.Shared.Enums;

namespace Matrix.Migrations
{
    public class MigrationInfo
    {
        public int Version { get; set; }
        public MigrationTypeEnum MigrationType { get; set; }
        public DatabaseTypeEnum DatabaseType { get; set; }
        public string Query { get; set; }
        public string DatabaseName { get; set; }
    }
}
