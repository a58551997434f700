/*
 * Records the entity model of MatrixDBContext as EF Core migrations last saw it, so the next
 * migration can be worked out as the difference between this snapshot and the current model. Every
 * entity type derives from Matrix.Shared.Models.EntityBase and shares its string ID key, so all
 * types form one table-per-hierarchy set, told apart by the Discriminator column. BuildModel first
 * declares each type's properties, indexes and discriminator value, then in a second pass wires
 * the relationships: users own structures and structure sets, structures own grids, grids own cell
 * containers, containers own cells and one style, and cells own contents and plugins. Column types
 * are the SQLite affinities TEXT, INTEGER and REAL.
 */
using System;
using Matrix.Shared.Models.DBModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Matrix.Migrations
{
    [DbContext(typeof(MatrixDBContext))]
    partial class MatrixDBContextModelSnapshot : ModelSnapshot
    {
        /// <summary>
        /// EF Core runs this override to rebuild the snapshot model, so any change here changes
        /// what the next migration assumes the database already holds, and it shifts the difference
        /// that migration computes.
        /// </summary>
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // The annotation only records the EF Core product version as metadata and adds no
            // table or column; warnings 612 and 618, about obsolete members, are silenced from
            // just above this call to the end of the method.
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.32");

            // EntityBase is the root of the hierarchy: every later type names it in HasBaseType,
            // so their properties become extra columns of this one table, and columns a row's type
            // does not map stay null on that row.
            modelBuilder.Entity("Matrix.Shared.Models.EntityBase", b =>
                {
                    // ID is a string stored as TEXT, which is why every foreign key column
                    // declared later is TEXT as well.
                    b.Property<string>("ID")
                        .HasColumnType("TEXT");

                    // DateTime is kept as TEXT in SQLite, and being nullable a row may have no
                    // creation date at all.
                    b.Property<DateTime?>("CreationDate")
                        .HasColumnType("TEXT");

                    // Discriminator holds the value each type sets with HasValue below, for
                    // example "Grid" for a grid row; being required, every row must carry one.
                    b.Property<string>("Discriminator")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("EntityBackgroundColor")
                        .HasColumnType("TEXT");

                    b.Property<string>("EntityBackgroundImage")
                        .HasColumnType("TEXT");

                    // H, W, X and Y are nullable doubles stored as REAL, so each can be absent
                    // independently of the others.
                    b.Property<double?>("H")
                        .HasColumnType("REAL");

                    // IsActive gets a database default of false; because it is also marked
                    // value-generated-on-add, an insert whose value is the CLR default false
                    // leaves the column to that database default, and the stored result is false
                    // either way.
                    b.Property<bool>("IsActive")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(false);

                    b.Property<int>("JumpType")
                        .HasColumnType("INTEGER");

                    // Name is required on the root type, so entities of every subtype need one.
                    b.Property<string>("Name")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("PreviewImage")
                        .HasColumnType("TEXT");

                    b.Property<double?>("W")
                        .HasColumnType("REAL");

                    b.Property<double?>("X")
                        .HasColumnType("REAL");

                    b.Property<double?>("Y")
                        .HasColumnType("REAL");

                    b.Property<int>("ZIndex")
                        .HasColumnType("INTEGER");

                    // ID is the single primary key of the shared table, so two entities can never
                    // have the same ID even when they are of different types.
                    b.HasKey("ID");

                    // The table takes the root's name; StructureSet is the only subtype below that
                    // makes its own ToTable call.
                    b.ToTable("EntityBase");

                    // The root's own discriminator value is "EntityBase"; each subtype later calls
                    // HasDiscriminator() with no type and only supplies its value.
                    b.HasDiscriminator<string>("Discriminator").HasValue("EntityBase");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Cell", b =>
                {
                    b.HasBaseType("Matrix.Shared.Models.EntityBase");

                    // CellContainer_ID is the nullable foreign key used by the
                    // Cell-to-CellContainer relationship in the second pass; the index on it backs
                    // loading a container's Cells.
                    b.Property<string>("CellContainer_ID")
                        .HasColumnType("TEXT");

                    b.Property<string>("Cell_StyleId")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginTags")
                        .HasColumnType("TEXT");

                    b.HasIndex("CellContainer_ID");

                    b.HasDiscriminator().HasValue("Cell");
                });

            // A cell container sits in its grid by Row, Column and their spans and points at the
            // grid through Grid_ID, indexed for the Grid.CellContainers collection.
            modelBuilder.Entity("Matrix.Shared.Models.CellContainer", b =>
                {
                    b.HasBaseType("Matrix.Shared.Models.EntityBase");

                    b.Property<bool>("CanScan")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Column")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ColumnSpan")
                        .HasColumnType("INTEGER");

                    b.Property<int>("GridPositionIndex")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Grid_ID")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsSpecial")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Row")
                        .HasColumnType("INTEGER");

                    b.Property<int>("RowSpan")
                        .HasColumnType("INTEGER");

                    // StyleID and Style_ID are plain TEXT columns here; the one-to-one link to
                    // Style is held on the Style side, in CellConteinerID.
                    b.Property<string>("StyleID")
                        .HasColumnType("TEXT");

                    b.Property<string>("Style_ID")
                        .HasColumnType("TEXT");

                    b.Property<int>("TypeOfCommand")
                        .HasColumnType("INTEGER");

                    b.HasIndex("Grid_ID");

                    b.HasDiscriminator().HasValue("CellContainer");
                });

            // Configuration maps its ContentType and Value properties to columns of the same
            // names, and Content below renames its own same-named properties to keep them apart.
            modelBuilder.Entity("Matrix.Shared.Models.Configuration", b =>
                {
                    b.HasBaseType("Matrix.Shared.Models.EntityBase");

                    b.Property<string>("ContentType")
                        .HasColumnType("TEXT");

                    // ExecutionPlugin_ID is the foreign key that places a configuration in an
                    // ExecutionPlugin's Configurations collection.
                    b.Property<string>("ExecutionPlugin_ID")
                        .HasColumnType("TEXT");

                    b.Property<string>("Value")
                        .HasColumnType("TEXT");

                    b.HasIndex("ExecutionPlugin_ID");

                    b.HasDiscriminator().HasValue("Configuration");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Content", b =>
                {
                    b.HasBaseType("Matrix.Shared.Models.EntityBase");

                    b.Property<string>("Cell_ID")
                        .HasColumnType("TEXT");

                    // Becomes column ContentType1 because Configuration already maps a ContentType
                    // property to the ContentType column of this shared table; without the rename
                    // both types would share one column.
                    b.Property<string>("ContentType")
                        .HasColumnName("ContentType1")
                        .HasColumnType("TEXT");

                    // Value likewise becomes Content_Value so it stays apart from Configuration's
                    // Value column.
                    b.Property<string>("Value")
                        .HasColumnName("Content_Value")
                        .HasColumnType("TEXT");

                    b.HasIndex("Cell_ID");

                    b.HasDiscriminator().HasValue("Content");
                });

            modelBuilder.Entity("Matrix.Shared.Models.ExecutionPlugin", b =>
                {
                    b.HasBaseType("Matrix.Shared.Models.EntityBase");

                    // EntityID and Entity_ID are separate columns: EntityID is the key for a link
                    // to any EntityBase, while Entity_ID is the key used by both the Cell and the
                    // Grid relationships declared later.
                    b.Property<string>("EntityID")
                        .HasColumnType("TEXT");

                    // Required, so an ExecutionPlugin row cannot be saved without an Entity_ID
                    // value.
                    b.Property<string>("Entity_ID")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    // PluginID, not Plugin_ID, is the column the relationship pass uses as the
                    // foreign key to Plugin.
                    b.Property<string>("PluginID")
                        .HasColumnType("TEXT");

                    b.Property<string>("Plugin_ID")
                        .HasColumnType("TEXT");

                    // Each of the three foreign key columns gets its own non-unique index, so many
                    // execution plugins may point at the same entity or plugin.
                    b.HasIndex("EntityID");

                    b.HasIndex("Entity_ID");

                    b.HasIndex("PluginID");

                    b.HasDiscriminator().HasValue("ExecutionPlugin");
                });

            // A grid carries its row and column counts with their minimums, zoom and spacing
            // settings, and belongs to a Structure through Structure_ID.
            modelBuilder.Entity("Matrix.Shared.Models.Grid", b =>
                {
                    b.HasBaseType("Matrix.Shared.Models.EntityBase");

                    b.Property<int>("ActivateRowColumns")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Columns")
                        .HasColumnType("INTEGER");

                    b.Property<int>("GridPosition")
                        .HasColumnType("INTEGER");

                    b.Property<int>("GridType")
                        .HasColumnType("INTEGER");

                    // GridZoomFactor is a REAL column and GridZoomPercentage a TEXT column; the
                    // model stores the two independently.
                    b.Property<double>("GridZoomFactor")
                        .HasColumnType("REAL");

                    b.Property<string>("GridZoomPercentage")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsStartingGrid")
                        .HasColumnType("INTEGER");

                    b.Property<int>("MinimumColumns")
                        .HasColumnType("INTEGER");

                    b.Property<int>("MinimumRows")
                        .HasColumnType("INTEGER");

                    b.Property<int>("Rows")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SpacingType")
                        .HasColumnType("TEXT");

                    b.Property<string>("Structure_ID")
                        .HasColumnType("TEXT");

                    // The index on Structure_ID backs the Structure.Grids collection.
                    b.HasIndex("Structure_ID");

                    b.HasDiscriminator().HasValue("Grid");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Plugin", b =>
                {
                    b.HasBaseType("Matrix.Shared.Models.EntityBase");

                    // CellID is the foreign key behind Cell.Plugins; the relationship gives Plugin
                    // no navigation back to its cell.
                    b.Property<string>("CellID")
                        .HasColumnType("TEXT");

                    b.Property<string>("ConfigurationType")
                        .HasColumnType("TEXT");

                    b.Property<int>("ExecutionType")
                        .HasColumnType("INTEGER");

                    // The column name follows the property name PluginIstanceType, so renaming the
                    // property would appear as a column change in the next migration.
                    b.Property<int>("PluginIstanceType")
                        .HasColumnType("INTEGER");

                    b.HasIndex("CellID");

                    b.HasDiscriminator().HasValue("Plugin");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Structure", b =>
                {
                    b.HasBaseType("Matrix.Shared.Models.EntityBase");

                    b.Property<int>("ControllerScanMode")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ControllerSelectionType")
                        .HasColumnType("INTEGER");

                    b.Property<int>("NumberOfCellOnScan")
                        .HasColumnType("INTEGER");

                    b.Property<string>("ParentStructureSetId")
                        .HasColumnType("TEXT");

                    b.Property<string>("ParentUserId")
                        .HasColumnType("TEXT");

                    // StartingGridID is a plain TEXT column; no relationship below uses it as a
                    // foreign key.
                    b.Property<string>("StartingGridID")
                        .HasColumnType("TEXT");

                    // Mapped to Structure_Style_ID because CellContainer's Style_ID property
                    // already uses the Style_ID column of this shared table.
                    b.Property<string>("Style_ID")
                        .HasColumnName("Structure_Style_ID")
                        .HasColumnType("TEXT");

                    // The unique index makes the StructureSet link one-to-one: at most one
                    // structure per ParentStructureSetId value, though SQLite still allows several
                    // rows with NULL in it.
                    b.HasIndex("ParentStructureSetId")
                        .IsUnique();

                    // Not unique, so one user can own many structures.
                    b.HasIndex("ParentUserId");

                    b.HasDiscriminator().HasValue("Structure");
                });

            modelBuilder.Entity("Matrix.Shared.Models.StructureSet", b =>
                {
                    b.HasBaseType("Matrix.Shared.Models.EntityBase");

                    b.Property<bool>("BreadCrumbsOpen")
                        .HasColumnType("INTEGER");

                    // ChildStructureId is stored as plain text; the ChildStructure navigation is
                    // carried by Structure.ParentStructureSetId instead.
                    b.Property<string>("ChildStructureId")
                        .HasColumnType("TEXT");

                    b.Property<string>("CreatedByUserID")
                        .HasColumnType("TEXT");

                    b.Property<string>("DBName")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsStartingStructure")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Key")
                        .HasColumnType("TEXT");

                    b.Property<string>("Path")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("UserCreator")
                        .HasColumnType("TEXT");

                    b.Property<string>("User_ID")
                        .HasColumnType("TEXT");

                    // The two indexes back the two separate links to User: CreatedByUserID for
                    // CreatedByUser and User_ID for the StructureSets collection.
                    b.HasIndex("CreatedByUserID");

                    b.HasIndex("User_ID");

                    // StructureSet alone names a table of its own, StructureSets.
                    b.ToTable("StructureSets");

                    b.HasDiscriminator().HasValue("StructureSet");
                });

            // A style holds the look of one cell container: colors, borders, text flags, gradient
            // and the placement of its main image and label.
            modelBuilder.Entity("Matrix.Shared.Models.Style", b =>
                {
                    b.HasBaseType("Matrix.Shared.Models.EntityBase");

                    b.Property<string>("BackgroundColor")
                        .HasColumnType("TEXT");

                    b.Property<string>("BorderColor")
                        .HasColumnType("TEXT");

                    b.Property<int>("BorderRadius")
                        .HasColumnType("INTEGER");

                    b.Property<int>("BorderThickness")
                        .HasColumnType("INTEGER");

                    b.Property<string>("BottomRowHeight")
                        .HasColumnType("TEXT");

                    // CellConteinerID keeps that spelling because it is the foreign key named in
                    // the Style relationship at the end of this method.
                    b.Property<string>("CellConteinerID")
                        .HasColumnType("TEXT");

                    b.Property<int>("ContentTextAttributes")
                        .HasColumnType("INTEGER");

                    b.Property<string>("ContentTextColor")
                        .HasColumnType("TEXT");

                    b.Property<int>("ContentTextDecorations")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("FitToParent")
                        .HasColumnType("INTEGER");

                    b.Property<string>("FontFamily")
                        .HasColumnType("TEXT");

                    b.Property<int>("Gradient")
                        .HasColumnType("INTEGER");

                    b.Property<int>("ImageAspect")
                        .HasColumnType("INTEGER");

                    b.Property<double>("ImageFilling")
                        .HasColumnType("REAL");

                    b.Property<bool>("IsBlocked")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsTextBold")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsTextItalic")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsTextStrikethrough")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsTextUnderline")
                        .HasColumnType("INTEGER");

                    b.Property<string>("LeftColumnWidth")
                        .HasColumnType("TEXT");

                    // The MainImage and MainLabel row, column and span values are nullable ints,
                    // so each may be left unset on its own.
                    b.Property<int?>("MainImageColumn")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("MainImageColumnSpan")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("MainImageRow")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("MainImageRowSpan")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("MainLabelColumn")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("MainLabelColumnSpan")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("MainLabelRow")
                        .HasColumnType("INTEGER");

                    b.Property<int?>("MainLabelRowSpan")
                        .HasColumnType("INTEGER");

                    b.Property<string>("NewProp")
                        .HasColumnType("TEXT");

                    b.Property<string>("PrimaryGradientColor")
                        .HasColumnType("TEXT");

                    b.Property<string>("RightColumnWidth")
                        .HasColumnType("TEXT");

                    b.Property<string>("SecondaryGradientColor")
                        .HasColumnType("TEXT");

                    b.Property<string>("SelectedGradient")
                        .HasColumnType("TEXT");

                    b.Property<int>("SelectedShape")
                        .HasColumnType("INTEGER");

                    b.Property<int>("SelectedTextPosition")
                        .HasColumnType("INTEGER");

                    b.Property<string>("SourceImagePath")
                        .HasColumnType("TEXT");

                    b.Property<bool>("TextOverImage")
                        .HasColumnType("INTEGER");

                    b.Property<string>("TextPosition")
                        .HasColumnType("TEXT");

                    b.Property<double?>("TextSize")
                        .HasColumnType("REAL");

                    b.Property<string>("TopRowHeight")
                        .HasColumnType("TEXT");

                    // The unique index lets each cell container have at most one style; it sits on
                    // Style because Style is the dependent side of that one-to-one link.
                    b.HasIndex("CellConteinerID")
                        .IsUnique();

                    b.HasDiscriminator().HasValue("Style");
                });

            modelBuilder.Entity("Matrix.Shared.Models.User", b =>
                {
                    b.HasBaseType("Matrix.Shared.Models.EntityBase");

                    // Renamed to User_BreadCrumbsOpen because StructureSet maps its own
                    // BreadCrumbsOpen property to the plain column name.
                    b.Property<bool>("BreadCrumbsOpen")
                        .HasColumnName("User_BreadCrumbsOpen")
                        .HasColumnType("INTEGER");

                    b.Property<string>("EmailAddress")
                        .HasColumnType("TEXT");

                    b.Property<string>("FavouriteTheme")
                        .HasColumnType("TEXT");

                    b.Property<bool>("IsFavoriteUser")
                        .HasColumnType("INTEGER");

                    b.Property<bool>("IsPasswordProtected")
                        .HasColumnType("INTEGER");

                    b.Property<string>("Password")
                        .HasColumnType("TEXT");

                    b.Property<string>("ProfilePathID")
                        .HasColumnType("TEXT");

                    b.Property<string>("StartingSetID")
                        .HasColumnType("TEXT");

                    b.Property<string>("Styles")
                        .HasColumnType("TEXT");

                    b.Property<int>("SwitchScanPeriod")
                        .HasColumnType("INTEGER");

                    b.Property<int>("UserGender")
                        .HasColumnType("INTEGER");

                    b.Property<string>("UserLanguage")
                        .HasColumnType("TEXT");

                    b.Property<string>("UserSettings")
                        .HasColumnType("TEXT");

                    // Username is required, so a user row cannot be stored without one.
                    b.Property<string>("Username")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasDiscriminator().HasValue("User");
                });

            // The second pass wires relationships once every type's properties are declared; a
            // cell belongs to at most one container, and since CellContainer_ID is nullable a cell
            // may have none.
            modelBuilder.Entity("Matrix.Shared.Models.Cell", b =>
                {
                    b.HasOne("Matrix.Shared.Models.CellContainer", "CellContainer")
                        .WithMany("Cells")
                        .HasForeignKey("CellContainer_ID");
                });

            modelBuilder.Entity("Matrix.Shared.Models.CellContainer", b =>
                {
                    // Many containers per grid, linked by the nullable Grid_ID.
                    b.HasOne("Matrix.Shared.Models.Grid", "Grid")
                        .WithMany("CellContainers")
                        .HasForeignKey("Grid_ID");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Configuration", b =>
                {
                    // The navigation is named Plugin but targets ExecutionPlugin, whose
                    // Configurations collection it fills.
                    b.HasOne("Matrix.Shared.Models.ExecutionPlugin", "Plugin")
                        .WithMany("Configurations")
                        .HasForeignKey("ExecutionPlugin_ID");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Content", b =>
                {
                    // Many contents per cell, linked by Cell_ID.
                    b.HasOne("Matrix.Shared.Models.Cell", "Cell")
                        .WithMany("Contents")
                        .HasForeignKey("Cell_ID");
                });

            modelBuilder.Entity("Matrix.Shared.Models.ExecutionPlugin", b =>
                {
                    // Entity targets the root type, so EntityID can hold the ID of an entity of
                    // any subtype, with no collection on the other side.
                    b.HasOne("Matrix.Shared.Models.EntityBase", "Entity")
                        .WithMany()
                        .HasForeignKey("EntityID");

                    // Cell.ExecutionPlugins and Grid.ExecutionPlugins are both keyed by the same
                    // Entity_ID column, whose value is an ID from the shared EntityBase table.
                    b.HasOne("Matrix.Shared.Models.Cell", "Cell")
                        .WithMany("ExecutionPlugins")
                        .HasForeignKey("Entity_ID");

                    b.HasOne("Matrix.Shared.Models.Grid", "Grid")
                        .WithMany("ExecutionPlugins")
                        .HasForeignKey("Entity_ID");

                    // A plain reference to Plugin through PluginID, with no inverse collection on
                    // Plugin.
                    b.HasOne("Matrix.Shared.Models.Plugin", "Plugin")
                        .WithMany()
                        .HasForeignKey("PluginID");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Grid", b =>
                {
                    // Many grids per structure, linked by Structure_ID.
                    b.HasOne("Matrix.Shared.Models.Structure", "Structure")
                        .WithMany("Grids")
                        .HasForeignKey("Structure_ID");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Plugin", b =>
                {
                    // The null navigation name means only Cell.Plugins is navigable; a Plugin
                    // reaches its cell only through the CellID value.
                    b.HasOne("Matrix.Shared.Models.Cell", null)
                        .WithMany("Plugins")
                        .HasForeignKey("CellID");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Structure", b =>
                {
                    // In a one-to-one EF cannot infer which side holds the key, so HasForeignKey
                    // names Structure as the dependent holding ParentStructureSetId, matching its
                    // unique index.
                    b.HasOne("Matrix.Shared.Models.StructureSet", "ParentStructureSet")
                        .WithOne("ChildStructure")
                        .HasForeignKey("Matrix.Shared.Models.Structure", "ParentStructureSetId");

                    // Many structures per user through ParentUserId, filling User.Structures.
                    b.HasOne("Matrix.Shared.Models.User", "ParentUser")
                        .WithMany("Structures")
                        .HasForeignKey("ParentUserId");
                });

            modelBuilder.Entity("Matrix.Shared.Models.StructureSet", b =>
                {
                    // Two independent links to User: CreatedByUser has no inverse collection,
                    // while User fills User.StructureSets.
                    b.HasOne("Matrix.Shared.Models.User", "CreatedByUser")
                        .WithMany()
                        .HasForeignKey("CreatedByUserID");

                    b.HasOne("Matrix.Shared.Models.User", "User")
                        .WithMany("StructureSets")
                        .HasForeignKey("User_ID");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Style", b =>
                {
                    // Style is named as the dependent, so the one-to-one key lives in
                    // Style.CellConteinerID and the unique index on it keeps one style per
                    // container.
                    b.HasOne("Matrix.Shared.Models.CellContainer", "CellContainer")
                        .WithOne("Style")
                        .HasForeignKey("Matrix.Shared.Models.Style", "CellConteinerID");
                });
#pragma warning restore 612, 618
        }
    }
}
