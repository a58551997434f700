using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Matrix.Migrations
{
    public partial class InitialMigration : Microsoft.EntityFrameworkCore.Migrations.Migration
    {
        /// <summary>
        /// This method records the model as it stood when this migration was made. EF Core compares
        /// it with the current model to work out the next migration, so editing it changes what
        /// later migrations generate rather than the database itself.
        /// </summary>
        protected override void BuildTargetModel(Microsoft.EntityFrameworkCore.ModelBuilder modelBuilder)
        {
            // This records the EF Core version that produced this model.
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.32");

            // Every entity below derives from EntityBase and is stored in the single EntityBase
            // table (table-per-hierarchy). Each row's type is told apart by the Discriminator
            // column.
            modelBuilder.Entity("Matrix.Shared.Models.EntityBase", b =>
                {
                    // ID is a string key stored as TEXT, shared by every derived type. So an ID is
                    // unique across all entity kinds, not just within one kind.
                    b.Property<string>("ID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("CreationDate")
                        .HasColumnType("TEXT");

                    // This column is required because EF Core needs it to pick the CLR type when
                    // reading a row. Each entity type further down sets its own value.
                    b.Property<string>("Discriminator")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("EntityBackgroundColor")
                        .HasColumnType("TEXT");

                    b.Property<string>("EntityBackgroundImage")
                        .HasColumnType("TEXT");

                    b.Property<double?>("H")
                        .HasColumnType("REAL");

                    // When the value is left at false, EF Core omits it on insert and the column
                    // default applies. The stored result is false either way.
                    b.Property<bool>("IsActive")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(false);

                    b.Property<int>("JumpType")
                        .HasColumnType("INTEGER");

                    // Name is required for every entity kind, since all of them share this column.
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

                    // The key is declared only on the base type and is inherited by every derived
                    // type.
                    b.HasKey(
                        "ID");

                    b.ToTable("EntityBase");

                    b.HasDiscriminator<string>("Discriminator").HasValue("EntityBase");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Cell", b =>
                {
                    // As a derived type, Cell adds nullable columns to the shared table. Rows of
                    // other kinds leave them null.
                    b.HasBaseType("Matrix.Shared.Models.EntityBase");

                    // This foreign key makes each Cell belong to at most one CellContainer (see
                    // the relationship further down). It is indexed for lookups by container.
                    b.Property<string>("CellContainer_ID")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginTags")
                        .HasColumnType("TEXT");

                    b.HasIndex("CellContainer_ID");

                    b.HasDiscriminator().HasValue("Cell");
                });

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

                    // Both StyleID and Style_ID are mapped as separate plain columns. Neither is
                    // the key that links a container to its Style, because that link is held in
                    // Style.CellConteinerID.
                    b.Property<string>("StyleID")
                        .HasColumnType("TEXT");

                    b.Property<string>("Style_ID")
                        .HasColumnType("TEXT");

                    b.Property<int>("TypeOfCommand")
                        .HasColumnType("INTEGER");

                    b.HasIndex("Grid_ID");

                    b.HasDiscriminator().HasValue("CellContainer");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Configuration", b =>
                {
                    b.HasBaseType("Matrix.Shared.Models.EntityBase");

                    // Configuration keeps the plain column names ContentType and Value. Content,
                    // which shares the same table, therefore maps its own properties to other
                    // column names.
                    b.Property<string>("ContentType")
                        .HasColumnType("TEXT");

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

                    // This is renamed to ContentType1 because Configuration already owns a
                    // ContentType column in the shared table.
                    b.Property<string>("ContentType")
                        .HasColumnName("ContentType1")
                        .HasColumnType("TEXT");

                    // This is stored as Content_Value so it does not collide with Configuration's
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

                    // EntityID and Entity_ID are separate columns. EntityID points at any
                    // EntityBase row, while Entity_ID is the key used by both the Cell and the
                    // Grid relationships further down.
                    b.Property<string>("EntityID")
                        .HasColumnType("TEXT");

                    b.Property<string>("Entity_ID")
                        .HasColumnType("TEXT");

                    b.Property<string>("PluginID")
                        .HasColumnType("TEXT");

                    b.Property<string>("Plugin_ID")
                        .HasColumnType("TEXT");

                    b.HasIndex("EntityID");

                    b.HasIndex("Entity_ID");

                    b.HasIndex("PluginID");

                    b.HasDiscriminator().HasValue("ExecutionPlugin");
                });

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

                    b.HasIndex("Structure_ID");

                    b.HasDiscriminator().HasValue("Grid");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Plugin", b =>
                {
                    b.HasBaseType("Matrix.Shared.Models.EntityBase");

                    b.Property<string>("CellID")
                        .HasColumnType("TEXT");

                    b.Property<string>("ConfigurationType")
                        .HasColumnType("TEXT");

                    b.Property<int>("ExecutionType")
                        .HasColumnType("INTEGER");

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

                    b.Property<string>("StartingGridID")
                        .HasColumnType("TEXT");

                    // This is renamed to Structure_Style_ID so it does not share the CellContainer
                    // Style_ID column in the shared table.
                    b.Property<string>("Style_ID")
                        .HasColumnName("Structure_Style_ID")
                        .HasColumnType("TEXT");

                    // The unique index makes the StructureSet-to-Structure link one-to-one: no two
                    // Structures may name the same parent set. In SQLite, several nulls are still
                    // allowed.
                    b.HasIndex("ParentStructureSetId")
                        .IsUnique();

                    b.HasIndex("ParentUserId");

                    b.HasDiscriminator().HasValue("Structure");
                });

            modelBuilder.Entity("Matrix.Shared.Models.StructureSet", b =>
                {
                    b.HasBaseType("Matrix.Shared.Models.EntityBase");

                    b.Property<bool>("BreadCrumbsOpen")
                        .HasColumnType("INTEGER");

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

                    // Path is required, so a StructureSet cannot be saved without one.
                    b.Property<string>("Path")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("UserCreator")
                        .HasColumnType("TEXT");

                    b.Property<string>("User_ID")
                        .HasColumnType("TEXT");

                    b.HasIndex("CreatedByUserID");

                    b.HasIndex("User_ID");

                    // StructureSet is mapped with the table name StructureSets while still taking
                    // part in the EntityBase hierarchy through its discriminator value.
                    b.ToTable("StructureSets");

                    b.HasDiscriminator().HasValue("StructureSet");
                });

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

                    // The unique index lets each CellContainer have at most one Style, which backs
                    // the one-to-one relationship declared at the end.
                    b.HasIndex("CellConteinerID")
                        .IsUnique();

                    b.HasDiscriminator().HasValue("Style");
                });

            modelBuilder.Entity("Matrix.Shared.Models.User", b =>
                {
                    b.HasBaseType("Matrix.Shared.Models.EntityBase");

                    // This is stored as User_BreadCrumbsOpen so it does not clash with the
                    // StructureSet column of the same name.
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

                    b.Property<int>("SwitchScanPeriod")
                        .HasColumnType("INTEGER");

                    b.Property<int>("UserGender")
                        .HasColumnType("INTEGER");

                    b.Property<string>("UserLanguage")
                        .HasColumnType("TEXT");

                    b.Property<string>("UserSettings")
                        .HasColumnType("TEXT");

                    // Username is required, but only for User rows. The shared column is still
                    // declared required for the whole table.
                    b.Property<string>("Username")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasDiscriminator().HasValue("User");
                });

            // The relationships are declared after all entity types, because each side must
            // already be defined. None of them sets a delete behaviour here, so every foreign key
            // is optional and nullable.
            modelBuilder.Entity("Matrix.Shared.Models.Cell", b =>
                {
                    b.HasOne("Matrix.Shared.Models.CellContainer", "CellContainer")
                        .WithMany("Cells")
                        .HasForeignKey("CellContainer_ID");
                });

            modelBuilder.Entity("Matrix.Shared.Models.CellContainer", b =>
                {
                    b.HasOne("Matrix.Shared.Models.Grid", "Grid")
                        .WithMany("CellContainers")
                        .HasForeignKey("Grid_ID");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Configuration", b =>
                {
                    b.HasOne("Matrix.Shared.Models.ExecutionPlugin", "Plugin")
                        .WithMany("Configurations")
                        .HasForeignKey("ExecutionPlugin_ID");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Content", b =>
                {
                    b.HasOne("Matrix.Shared.Models.Cell", "Cell")
                        .WithMany("Contents")
                        .HasForeignKey("Cell_ID");
                });

            modelBuilder.Entity("Matrix.Shared.Models.ExecutionPlugin", b =>
                {
                    // This is a one-way link to any entity, with no inverse collection on
                    // EntityBase.
                    b.HasOne("Matrix.Shared.Models.EntityBase", "Entity")
                        .WithMany()
                        .HasForeignKey("EntityID");

                    // The Cell and Grid relationships both use the Entity_ID column. A given value
                    // therefore resolves as a Cell or as a Grid depending on which kind of row
                    // holds that ID.
                    b.HasOne("Matrix.Shared.Models.Cell", "Cell")
                        .WithMany("ExecutionPlugins")
                        .HasForeignKey("Entity_ID");

                    b.HasOne("Matrix.Shared.Models.Grid", "Grid")
                        .WithMany("ExecutionPlugins")
                        .HasForeignKey("Entity_ID");

                    b.HasOne("Matrix.Shared.Models.Plugin", "Plugin")
                        .WithMany()
                        .HasForeignKey("PluginID");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Grid", b =>
                {
                    b.HasOne("Matrix.Shared.Models.Structure", "Structure")
                        .WithMany("Grids")
                        .HasForeignKey("Structure_ID");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Plugin", b =>
                {
                    // This relationship has no navigation on Plugin. It is reached only through
                    // Cell.Plugins.
                    b.HasOne("Matrix.Shared.Models.Cell")
                        .WithMany("Plugins")
                        .HasForeignKey("CellID");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Structure", b =>
                {
                    // This one-to-one link is held on the Structure side through
                    // ParentStructureSetId. It pairs with the unique index declared earlier.
                    b.HasOne("Matrix.Shared.Models.StructureSet", "ParentStructureSet")
                        .WithOne("ChildStructure")
                        .HasForeignKey("Matrix.Shared.Models.Structure", "ParentStructureSetId");

                    b.HasOne("Matrix.Shared.Models.User", "ParentUser")
                        .WithMany("Structures")
                        .HasForeignKey("ParentUserId");
                });

            modelBuilder.Entity("Matrix.Shared.Models.StructureSet", b =>
                {
                    // StructureSet points at User twice. CreatedByUser has no inverse collection,
                    // while User is the owner reached through User.StructureSets.
                    b.HasOne("Matrix.Shared.Models.User", "CreatedByUser")
                        .WithMany()
                        .HasForeignKey("CreatedByUserID");

                    b.HasOne("Matrix.Shared.Models.User", "User")
                        .WithMany("StructureSets")
                        .HasForeignKey("User_ID");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Style", b =>
                {
                    // CellConteinerID is the dependent key kept on Style, as spelled in the
                    // property name. Renaming it requires a new migration.
                    b.HasOne("Matrix.Shared.Models.CellContainer", "CellContainer")
                        .WithOne("Style")
                        .HasForeignKey("Matrix.Shared.Models.Style", "CellConteinerID");
                });
        }
    }
}
