using Microsoft.EntityFrameworkCore.Migrations;

namespace Matrix.Migrations
{
    /// <inheritdoc />
    public partial class EmptyMigration10 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {

        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {

        }
    }
}
