/*
 * An Entity Framework Core migration that adds a nullable string Cell_StyleId column to the
 * EntityBase table in Up and drops it again in Down.
 */
using Microsoft.EntityFrameworkCore.Migrations;

namespace Matrix.Migrations
{
    public partial class StyleIdInCell : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Because the column is nullable, existing rows simply get null and no default value
            // is needed.
            migrationBuilder.AddColumn<string>(
                name: "Cell_StyleId",
                table: "EntityBase",
                nullable: true);
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "Cell_StyleId",
                table: "EntityBase");
        }
    }
}
