/*
 * Adds the User Styles text column to the shared EntityBase table, and drops it on rollback.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Matrix.Migrations
{
    public partial class StyleUser3 : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing rows of every entity type get NULL.
            migrationBuilder.AddColumn<string>(
                name: "Styles",
                table: "EntityBase",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "Styles",
                table: "EntityBase");
        }
    }
}
