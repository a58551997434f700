using Microsoft.EntityFrameworkCore.Migrations;

namespace Matrix.Migrations
{
    /// <inheritdoc />
    public partial class InitialMigration : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverting this first migration drops its tables and any rows stored in them.
            migrationBuilder.DropTable(
                name: "TextboxInfos");

            migrationBuilder.DropTable(
                name: "StructureSets");

            migrationBuilder.DropTable(
                name: "EntityBase");
        }
    }
}
