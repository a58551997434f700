using System;
using Matrix.Shared.Models.DBModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

namespace Matrix.Migrations
{
    [DbContext(typeof(MatrixDBContext))]
    [Migration("20240926145801_StyleUser3")]
    partial class StyleUser3
    {
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "3.1.32");

            modelBuilder.Entity("Matrix.Shared.Models.EntityBase", b =>
                {
                    b.Property<string>("ID")
                        .HasColumnType("TEXT");

                    b.Property<DateTime?>("CreationDate")
                        .HasColumnType("TEXT");

                    b.Property<string>("Discriminator")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("EntityBackgroundColor")
                        .HasColumnType("TEXT");

                    b.Property<string>("EntityBackgroundImage")
                        .HasColumnType("TEXT");

                    b.Property<double?>("H")
                        .HasColumnType("REAL");

                    b.Property<bool>("IsActive")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasDefaultValue(false);

                    b.Property<int>("JumpType")
                        .HasColumnType("INTEGER");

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

                    b.HasKey("ID");

                    b.ToTable("EntityBase");

                    b.HasDiscriminator<string>("Discriminator").HasValue("EntityBase");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Cell", b =>
                {
                    b.HasBaseType("Matrix.Shared.Models.EntityBase");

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

                    b.Property<string>("ContentType")
                        .HasColumnType("TEXT")
                        .HasColumnName("ContentType1");

                    b.Property<string>("Value")
                        .HasColumnType("TEXT")
                        .HasColumnName("Content_Value");

                    b.HasIndex("Cell_ID");

                    b.HasDiscriminator().HasValue("Content");
                });

            modelBuilder.Entity("Matrix.Shared.Models.ExecutionPlugin", b =>
                {
                    b.HasBaseType("Matrix.Shared.Models.EntityBase");

                    b.Property<string>("EntityID")
                        .HasColumnType("TEXT");

                    b.Property<string>("Entity_ID")
                        .IsRequired()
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

                    b.Property<string>("Style_ID")
                        .HasColumnType("TEXT")
                        .HasColumnName("Structure_Style_ID");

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

                    b.Property<string>("Path")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.Property<string>("UserCreator")
                        .HasColumnType("TEXT");

                    b.Property<string>("User_ID")
                        .HasColumnType("TEXT");

                    b.HasIndex("CreatedByUserID");

                    b.HasIndex("User_ID");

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

                    b.HasIndex("CellConteinerID")
                        .IsUnique();

                    b.HasDiscriminator().HasValue("Style");
                });

            modelBuilder.Entity("Matrix.Shared.Models.User", b =>
                {
                    b.HasBaseType("Matrix.Shared.Models.EntityBase");

                    b.Property<bool>("BreadCrumbsOpen")
                        .HasColumnType("INTEGER")
                        .HasColumnName("User_BreadCrumbsOpen");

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

                    b.Property<string>("Username")
                        .IsRequired()
                        .HasColumnType("TEXT");

                    b.HasDiscriminator().HasValue("User");
                });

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
                    b.HasOne("Matrix.Shared.Models.EntityBase", "Entity")
                        .WithMany()
                        .HasForeignKey("EntityID");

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
                    b.HasOne("Matrix.Shared.Models.Cell", null)
                        .WithMany("Plugins")
                        .HasForeignKey("CellID");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Structure", b =>
                {
                    b.HasOne("Matrix.Shared.Models.StructureSet", "ParentStructureSet")
                        .WithOne("ChildStructure")
                        .HasForeignKey("Matrix.Shared.Models.Structure", "ParentStructureSetId");

                    b.HasOne("Matrix.Shared.Models.User", "ParentUser")
                        .WithMany("Structures")
                        .HasForeignKey("ParentUserId");
                });

            modelBuilder.Entity("Matrix.Shared.Models.StructureSet", b =>
                {
                    b.HasOne("Matrix.Shared.Models.User", "CreatedByUser")
                        .WithMany()
                        .HasForeignKey("CreatedByUserID");

                    b.HasOne("Matrix.Shared.Models.User", "User")
                        .WithMany("StructureSets")
                        .HasForeignKey("User_ID");
                });

            modelBuilder.Entity("Matrix.Shared.Models.Style", b =>
                {
                    b.HasOne("Matrix.Shared.Models.CellContainer", "CellContainer")
                        .WithOne("Style")
                        .HasForeignKey("Matrix.Shared.Models.Style", "CellConteinerID");
                });
#pragma warning restore 612, 618
        }
    }
}
