using Matrix.Shared.Models.DBModels;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Matrix.Migrations
{
    [DbContext(typeof(MatrixDBContext))]
    [Migration("20240515150921_InitialMigration")]
    public partial class InitialMigration : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.CreateTable(
                name: "TextboxInfos",
                columns: table => new
                {
                    Number = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    TextContent = table.Column<string>(nullable: true),
                    SelectedTextboxTemplate = table.Column<string>(nullable: true),
                    SelectedTextboxVariant = table.Column<string>(nullable: true),
                    Collapsed = table.Column<bool>(nullable: false),
                    TextContentSet = table.Column<string>(nullable: true),
                    TextContentSetNumbers = table.Column<string>(nullable: true),
                    TextboxNumber = table.Column<int>(nullable: false)
                },
                constraints: table =>
                {
                    // Number is the auto-incremented key.
                    table.PrimaryKey("PK_TextboxInfos", x => x.Number);
                    // Deleting a row in Matrices removes all its entries; TextboxNumber is
                    // required, so an entry can never exist without a grid, and the Matrices table
                    // must already exist.
                    table.ForeignKey(
                        name: "FK_TextboxInfos_Matrices_TextboxNumber",
                        column: x => x.TextboxNumber,
                        principalTable: "Matrices",
                        principalColumn: "Number",
                        onDelete: ReferentialAction.Cascade);
                });

            // EF Core does not index foreign key columns on its own in SQLite; this index keeps
            // grid-to-entries lookups and the cascade delete from scanning the whole table.
            migrationBuilder.CreateIndex(
                name: "IX_TextboxInfos_TextboxNumber",
                table: "TextboxInfos",
                column: "TextboxNumber");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also drops its index and foreign key, so no separate steps are
            // needed to undo Up.
            migrationBuilder.DropTable(
                name: "TextboxInfos");
        }
    }
}
