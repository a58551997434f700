/*
 * Creates the app's SQLite schema in one step. First comes a single EntityBase table that stores
 * every entity type side by side, told apart by its Discriminator column. Then come the indexes on
 * its link columns, and then the TextboxInfos table. Entity rows link to each other only through
 * nullable text columns that hold another row's ID. Each of these is a foreign key back to
 * EntityBase.ID that blocks deleting a row still referenced. Unique indexes make the
 * ParentStructureSetId and CellConteinerID links one-to-one, while the other links are
 * many-to-one. The steps run in this order because each index needs its table to exist first.
 */
using System;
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
            // Columns of all entity types share this table, so only ID, Discriminator, Name,
            // IsActive, JumpType and ZIndex are required. Every type-specific column is nullable
            // and stays NULL on rows of other types. SQLite has no date or boolean type, so
            // DateTime columns are TEXT and bool columns are INTEGER (0 or 1). IsActive gets 0
            // when an insert leaves it out. Several columns come in pairs with close names
            // (EntityID and Entity_ID, PluginID and Plugin_ID, CellID and Cell_ID, StyleID and
            // Style_ID). Each is a separate column, and the database checks only those given a
            // foreign key below.
            migrationBuilder.CreateTable(
                name: "EntityBase",
                columns: table => new
                {
                    ID = table.Column<string>(type: "TEXT", nullable: false),
                    CreationDate = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Discriminator = table.Column<string>(type: "TEXT", nullable: false),
                    EntityBackgroundColor = table.Column<string>(type: "TEXT", nullable: true),
                    EntityBackgroundImage = table.Column<string>(type: "TEXT", nullable: true),
                    H = table.Column<double>(type: "REAL", nullable: true),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false, defaultValue: false),
                    JumpType = table.Column<int>(type: "INTEGER", nullable: false),
                    Name = table.Column<string>(type: "TEXT", nullable: false),
                    PreviewImage = table.Column<string>(type: "TEXT", nullable: true),
                    W = table.Column<double>(type: "REAL", nullable: true),
                    X = table.Column<double>(type: "REAL", nullable: true),
                    Y = table.Column<double>(type: "REAL", nullable: true),
                    ZIndex = table.Column<int>(type: "INTEGER", nullable: false),
                    CellContainer_ID = table.Column<string>(type: "TEXT", nullable: true),
                    PluginTags = table.Column<string>(type: "TEXT", nullable: true),
                    CanScan = table.Column<bool>(type: "INTEGER", nullable: true),
                    Column = table.Column<int>(type: "INTEGER", nullable: true),
                    ColumnSpan = table.Column<int>(type: "INTEGER", nullable: true),
                    GridPositionIndex = table.Column<int>(type: "INTEGER", nullable: true),
                    Grid_ID = table.Column<string>(type: "TEXT", nullable: true),
                    IsSpecial = table.Column<bool>(type: "INTEGER", nullable: true),
                    Row = table.Column<int>(type: "INTEGER", nullable: true),
                    RowSpan = table.Column<int>(type: "INTEGER", nullable: true),
                    StyleID = table.Column<string>(type: "TEXT", nullable: true),
                    Style_ID = table.Column<string>(type: "TEXT", nullable: true),
                    TypeOfCommand = table.Column<int>(type: "INTEGER", nullable: true),
                    ContentType = table.Column<string>(type: "TEXT", nullable: true),
                    ExecutionPlugin_ID = table.Column<string>(type: "TEXT", nullable: true),
                    Value = table.Column<string>(type: "TEXT", nullable: true),
                    Cell_ID = table.Column<string>(type: "TEXT", nullable: true),
                    ContentType1 = table.Column<string>(type: "TEXT", nullable: true),
                    Content_Value = table.Column<string>(type: "TEXT", nullable: true),
                    EntityID = table.Column<string>(type: "TEXT", nullable: true),
                    Entity_ID = table.Column<string>(type: "TEXT", nullable: true),
                    PluginID = table.Column<string>(type: "TEXT", nullable: true),
                    Plugin_ID = table.Column<string>(type: "TEXT", nullable: true),
                    ActivateRowColumns = table.Column<int>(type: "INTEGER", nullable: true),
                    Columns = table.Column<int>(type: "INTEGER", nullable: true),
                    GridPosition = table.Column<int>(type: "INTEGER", nullable: true),
                    GridType = table.Column<int>(type: "INTEGER", nullable: true),
                    GridZoomFactor = table.Column<double>(type: "REAL", nullable: true),
                    GridZoomPercentage = table.Column<string>(type: "TEXT", nullable: true),
                    IsStartingGrid = table.Column<bool>(type: "INTEGER", nullable: true),
                    MinimumColumns = table.Column<int>(type: "INTEGER", nullable: true),
                    MinimumRows = table.Column<int>(type: "INTEGER", nullable: true),
                    Rows = table.Column<int>(type: "INTEGER", nullable: true),
                    SpacingType = table.Column<string>(type: "TEXT", nullable: true),
                    Structure_ID = table.Column<string>(type: "TEXT", nullable: true),
                    CellID = table.Column<string>(type: "TEXT", nullable: true),
                    ConfigurationType = table.Column<string>(type: "TEXT", nullable: true),
                    ExecutionType = table.Column<int>(type: "INTEGER", nullable: true),
                    PluginIstanceType = table.Column<int>(type: "INTEGER", nullable: true),
                    ControllerScanMode = table.Column<int>(type: "INTEGER", nullable: true),
                    ControllerSelectionType = table.Column<int>(type: "INTEGER", nullable: true),
                    NumberOfCellOnScan = table.Column<int>(type: "INTEGER", nullable: true),
                    ParentStructureSetId = table.Column<string>(type: "TEXT", nullable: true),
                    ParentUserId = table.Column<string>(type: "TEXT", nullable: true),
                    StartingGridID = table.Column<string>(type: "TEXT", nullable: true),
                    Structure_Style_ID = table.Column<string>(type: "TEXT", nullable: true),
                    BreadCrumbsOpen = table.Column<bool>(type: "INTEGER", nullable: true),
                    ChildStructureId = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedByUserID = table.Column<string>(type: "TEXT", nullable: true),
                    DBName = table.Column<string>(type: "TEXT", nullable: true),
                    IsStartingStructure = table.Column<bool>(type: "INTEGER", nullable: true),
                    Key = table.Column<string>(type: "TEXT", nullable: true),
                    Path = table.Column<string>(type: "TEXT", nullable: true),
                    UserCreator = table.Column<string>(type: "TEXT", nullable: true),
                    User_ID = table.Column<string>(type: "TEXT", nullable: true),
                    BackgroundColor = table.Column<string>(type: "TEXT", nullable: true),
                    BorderColor = table.Column<string>(type: "TEXT", nullable: true),
                    BorderRadius = table.Column<int>(type: "INTEGER", nullable: true),
                    BorderThickness = table.Column<int>(type: "INTEGER", nullable: true),
                    BottomRowHeight = table.Column<string>(type: "TEXT", nullable: true),
                    CellConteinerID = table.Column<string>(type: "TEXT", nullable: true),
                    ContentTextAttributes = table.Column<int>(type: "INTEGER", nullable: true),
                    ContentTextColor = table.Column<string>(type: "TEXT", nullable: true),
                    ContentTextDecorations = table.Column<int>(type: "INTEGER", nullable: true),
                    FitToParent = table.Column<bool>(type: "INTEGER", nullable: true),
                    FontFamily = table.Column<string>(type: "TEXT", nullable: true),
                    Gradient = table.Column<int>(type: "INTEGER", nullable: true),
                    ImageAspect = table.Column<int>(type: "INTEGER", nullable: true),
                    ImageFilling = table.Column<double>(type: "REAL", nullable: true),
                    IsBlocked = table.Column<bool>(type: "INTEGER", nullable: true),
                    IsTextBold = table.Column<bool>(type: "INTEGER", nullable: true),
                    IsTextItalic = table.Column<bool>(type: "INTEGER", nullable: true),
                    IsTextStrikethrough = table.Column<bool>(type: "INTEGER", nullable: true),
                    IsTextUnderline = table.Column<bool>(type: "INTEGER", nullable: true),
                    LeftColumnWidth = table.Column<string>(type: "TEXT", nullable: true),
                    MainImageColumn = table.Column<int>(type: "INTEGER", nullable: true),
                    MainImageColumnSpan = table.Column<int>(type: "INTEGER", nullable: true),
                    MainImageRow = table.Column<int>(type: "INTEGER", nullable: true),
                    MainImageRowSpan = table.Column<int>(type: "INTEGER", nullable: true),
                    MainLabelColumn = table.Column<int>(type: "INTEGER", nullable: true),
                    MainLabelColumnSpan = table.Column<int>(type: "INTEGER", nullable: true),
                    MainLabelRow = table.Column<int>(type: "INTEGER", nullable: true),
                    MainLabelRowSpan = table.Column<int>(type: "INTEGER", nullable: true),
                    NewProp = table.Column<string>(type: "TEXT", nullable: true),
                    PrimaryGradientColor = table.Column<string>(type: "TEXT", nullable: true),
                    RightColumnWidth = table.Column<string>(type: "TEXT", nullable: true),
                    SecondaryGradientColor = table.Column<string>(type: "TEXT", nullable: true),
                    SelectedGradient = table.Column<string>(type: "TEXT", nullable: true),
                    SelectedShape = table.Column<int>(type: "INTEGER", nullable: true),
                    SelectedTextPosition = table.Column<int>(type: "INTEGER", nullable: true),
                    SourceImagePath = table.Column<string>(type: "TEXT", nullable: true),
                    TextOverImage = table.Column<bool>(type: "INTEGER", nullable: true),
                    TextPosition = table.Column<string>(type: "TEXT", nullable: true),
                    TextSize = table.Column<double>(type: "REAL", nullable: true),
                    TopRowHeight = table.Column<string>(type: "TEXT", nullable: true),
                    User_BreadCrumbsOpen = table.Column<bool>(type: "INTEGER", nullable: true),
                    EmailAddress = table.Column<string>(type: "TEXT", nullable: true),
                    FavouriteTheme = table.Column<string>(type: "TEXT", nullable: true),
                    IsFavoriteUser = table.Column<bool>(type: "INTEGER", nullable: true),
                    IsPasswordProtected = table.Column<bool>(type: "INTEGER", nullable: true),
                    Password = table.Column<string>(type: "TEXT", nullable: true),
                    ProfilePathID = table.Column<string>(type: "TEXT", nullable: true),
                    StartingSetID = table.Column<string>(type: "TEXT", nullable: true),
                    SwitchScanPeriod = table.Column<int>(type: "INTEGER", nullable: true),
                    UserGender = table.Column<int>(type: "INTEGER", nullable: true),
                    UserLanguage = table.Column<string>(type: "TEXT", nullable: true),
                    UserSettings = table.Column<string>(type: "TEXT", nullable: true),
                    Username = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The text ID is the only key, and every foreign key below points back at it,
                    // so all links between entities are row-to-row references inside this one
                    // table.
                    table.PrimaryKey("PK_EntityBase", x => x.ID);
                    // Restrict makes SQLite refuse to delete a row while any row's
                    // CellContainer_ID still holds its ID. The referencing rows must first be
                    // deleted or have the column set to NULL, and no cascade ever removes them.
                    // The same holds for every foreign key in this block.
                    table.ForeignKey(
                        name: "FK_EntityBase_EntityBase_CellContainer_ID",
                        column: x => x.CellContainer_ID,
                        principalTable: "EntityBase",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Restrict);
                    // Grid_ID links a row to another EntityBase row, and many rows may share the
                    // same Grid_ID because its index below is not unique.
                    table.ForeignKey(
                        name: "FK_EntityBase_EntityBase_Grid_ID",
                        column: x => x.Grid_ID,
                        principalTable: "EntityBase",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Restrict);
                    // ExecutionPlugin_ID is checked against EntityBase.ID, so while foreign keys
                    // are enforced, inserting a value that matches no existing row's ID fails.
                    table.ForeignKey(
                        name: "FK_EntityBase_EntityBase_ExecutionPlugin_ID",
                        column: x => x.ExecutionPlugin_ID,
                        principalTable: "EntityBase",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Restrict);
                    // Cell_ID and CellID each carry their own constraint and index, so one row can
                    // point at two different rows through them.
                    table.ForeignKey(
                        name: "FK_EntityBase_EntityBase_Cell_ID",
                        column: x => x.Cell_ID,
                        principalTable: "EntityBase",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Restrict);
                    // EntityID and Entity_ID are likewise two independent links, and either one
                    // blocks deletion of the row it names.
                    table.ForeignKey(
                        name: "FK_EntityBase_EntityBase_EntityID",
                        column: x => x.EntityID,
                        principalTable: "EntityBase",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_EntityBase_EntityBase_Entity_ID",
                        column: x => x.Entity_ID,
                        principalTable: "EntityBase",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Restrict);
                    // PluginID is constrained, while Plugin_ID is a plain text column with no
                    // foreign key, so only PluginID is checked against existing IDs.
                    table.ForeignKey(
                        name: "FK_EntityBase_EntityBase_PluginID",
                        column: x => x.PluginID,
                        principalTable: "EntityBase",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Restrict);
                    // Structure_ID is guarded here, while StartingGridID, ChildStructureId and
                    // Structure_Style_ID get no constraint and can hold any text.
                    table.ForeignKey(
                        name: "FK_EntityBase_EntityBase_Structure_ID",
                        column: x => x.Structure_ID,
                        principalTable: "EntityBase",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_EntityBase_EntityBase_CellID",
                        column: x => x.CellID,
                        principalTable: "EntityBase",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Restrict);
                    // ParentStructureSetId is the first of two links made one-to-one by a unique
                    // index below: a row can be named as parent set by at most one other row.
                    table.ForeignKey(
                        name: "FK_EntityBase_EntityBase_ParentStructureSetId",
                        column: x => x.ParentStructureSetId,
                        principalTable: "EntityBase",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Restrict);
                    // ParentUserId, CreatedByUserID and User_ID are three independent links from a
                    // row to other EntityBase rows. Each blocks deletion of the row it references.
                    table.ForeignKey(
                        name: "FK_EntityBase_EntityBase_ParentUserId",
                        column: x => x.ParentUserId,
                        principalTable: "EntityBase",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_EntityBase_EntityBase_CreatedByUserID",
                        column: x => x.CreatedByUserID,
                        principalTable: "EntityBase",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Restrict);
                    table.ForeignKey(
                        name: "FK_EntityBase_EntityBase_User_ID",
                        column: x => x.User_ID,
                        principalTable: "EntityBase",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Restrict);
                    // CellConteinerID and CellContainer_ID are different columns. This one is
                    // unique-indexed below and so one-to-one, while the other is not.
                    table.ForeignKey(
                        name: "FK_EntityBase_EntityBase_CellConteinerID",
                        column: x => x.CellConteinerID,
                        principalTable: "EntityBase",
                        principalColumn: "ID",
                        onDelete: ReferentialAction.Restrict);
                });

            // Each foreign key column gets an index. This lets a lookup of the rows pointing at a
            // given ID use the index instead of reading the whole table. The same applies to the
            // check SQLite runs under Restrict before deleting that ID.
            migrationBuilder.CreateIndex(
                name: "IX_EntityBase_CellContainer_ID",
                table: "EntityBase",
                column: "CellContainer_ID");

            // Non-unique, like the other plain indexes here, so any number of rows may share one
            // Grid_ID value.
            migrationBuilder.CreateIndex(
                name: "IX_EntityBase_Grid_ID",
                table: "EntityBase",
                column: "Grid_ID");

            migrationBuilder.CreateIndex(
                name: "IX_EntityBase_ExecutionPlugin_ID",
                table: "EntityBase",
                column: "ExecutionPlugin_ID");

            migrationBuilder.CreateIndex(
                name: "IX_EntityBase_Cell_ID",
                table: "EntityBase",
                column: "Cell_ID");

            migrationBuilder.CreateIndex(
                name: "IX_EntityBase_EntityID",
                table: "EntityBase",
                column: "EntityID");

            migrationBuilder.CreateIndex(
                name: "IX_EntityBase_Entity_ID",
                table: "EntityBase",
                column: "Entity_ID");

            migrationBuilder.CreateIndex(
                name: "IX_EntityBase_PluginID",
                table: "EntityBase",
                column: "PluginID");

            migrationBuilder.CreateIndex(
                name: "IX_EntityBase_Structure_ID",
                table: "EntityBase",
                column: "Structure_ID");

            migrationBuilder.CreateIndex(
                name: "IX_EntityBase_CellID",
                table: "EntityBase",
                column: "CellID");

            // With unique: true, each ParentStructureSetId value may sit on at most one row, and
            // an insert or update that repeats a value fails. SQLite treats NULLs in a unique
            // index as distinct, so any number of rows can leave the link empty.
            migrationBuilder.CreateIndex(
                name: "IX_EntityBase_ParentStructureSetId",
                table: "EntityBase",
                column: "ParentStructureSetId",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_EntityBase_ParentUserId",
                table: "EntityBase",
                column: "ParentUserId");

            migrationBuilder.CreateIndex(
                name: "IX_EntityBase_CreatedByUserID",
                table: "EntityBase",
                column: "CreatedByUserID");

            migrationBuilder.CreateIndex(
                name: "IX_EntityBase_User_ID",
                table: "EntityBase",
                column: "User_ID");

            // The same rule as ParentStructureSetId applies: a CellConteinerID value may appear on
            // only one row and NULL on any number, so at most one row points at a given row
            // through this column.
            migrationBuilder.CreateIndex(
                name: "IX_EntityBase_CellConteinerID",
                table: "EntityBase",
                column: "CellConteinerID",
                unique: true);

            // TextboxInfos gives no SQL types, so the provider derives them from the CLR types
            // (int and bool become INTEGER, string becomes TEXT). The Sqlite:Autoincrement
            // annotation makes Number an AUTOINCREMENT key, so SQLite assigns it on insert and
            // never reuses the numbers of deleted rows. Collapsed and TextboxNumber are required,
            // while the other columns may be NULL.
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
    }
}
