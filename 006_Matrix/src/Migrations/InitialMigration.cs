using Microsoft.EntityFrameworkCore.Migrations;

namespace Matrix.Migrations
{
    /// <inheritdoc />
    public partial class InitialMigration : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Reverting this first migration drops the "EntityBase" table and any rows stored in
            // it.
            migrationBuilder.DropTable(
                name: "EntityBase");
        }
    }
}
