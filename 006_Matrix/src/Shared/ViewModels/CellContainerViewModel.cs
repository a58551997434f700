/*
 * Manages the grid's cell containers (card folders) and keeps each container's cells, contents and
 * style in step with the rest of the app. Commands built in Init cast their parameter and call the
 * add, delete and style methods below. Adding goes through the Add override, which gives the new
 * container a style and, when allowed, its first cell through VMCells. Selecting a container in
 * OnCurrentChange reloads VMCells with that container's cells, and Load fills every container's
 * cells and contents through ManageCards. Much of the state is shared through AppViewModel.App:
 * StyleViewModel, StructureViewModel with its current grid, and Clipboards.
 */
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared;
using Matrix.Shared.Extensions;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.Jump;
using Matrix.Shared.Plugins.Multimedia;
using Matrix.Shared.Utility;
using Matrix.View.Controls.CustomGrid;
using Matrix.View.Controls.CustomGrid.ContentControls;
using Matrix.View.Controls.CustomGrid.Utilities.Generics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Cell = Matrix.Shared.Models.Cell;
using Style = Matrix.Shared.Models.Style;

namespace Matrix.Shared.ViewModels
{
    /// <summary>
    /// View model over CellContainer entities that owns a child CellViewModel for the cells of the
    /// selected container.
    /// </summary>
    public class CellContainerViewModel : ViewModelBase<CellContainer>
    {
        /// <summary>
        /// Each constructor fills these fields by resolving them from App.Container in
        /// initializeRepositories.
        /// </summary>
        private IGenericRepository<CellContainer> cellContainerRepository;
        private IGenericRepository<Cell> cellRepository;
        private IGenericRepository<Style> styleRepository;
        private IGenericRepository<Content> contentRepository;
        private IGenericRepository<Matrix.Shared.Models.Plugin> pluginRepository;
        private IGenericRepository<Matrix.Shared.Models.Configuration> configurationRepository;

        public ICommand DeleteCommand { get; set; }

        public ICommand AddCardFolderCommand { get; set; }
        public ICommand AddCardFolderByGridPositionCommand { get; set; }
        public ICommand AddCardFoldersByGridPositionCommand { get; set; }
        public ICommand ApplyStyleForAllCellsCommand { get; set; }
        public ICommand AddCellStyleCommand { get; set; }
        public ICommand RemoveCellStyleCommand { get; set; }
        public ICommand UpdateCurrentStyleCommand { get; set; }

        public ICommand AddCellContainersByGridPositionCommand { get; private set; }
        public ICommand DeleteCellContainerByGridPositionCommand { get; private set; }
        public ICommand DeleteCellContainersByGridPositionCommand { get; private set; }
        public ICommand DeleteCellContainersCommand { get; private set; }
        /// <summary>
        /// Raised by both delete-by-position methods after the container is deleted and dropped
        /// from the clipboards; the event args carry the removed container.
        /// </summary>
        public event ItemEventHandler CellContainerDeleted;

        /// <summary>
        /// Finds the plugin by its full type name in PluginViewModel.Items, so a plugin with
        /// exactly that name must be loaded; otherwise reading ID throws a NullReferenceException.
        /// </summary>
        string CurrentJumpPluginId => AppViewModel.App.PluginViewModel.Items.FirstOrDefault(p => p.Name == "Matrix.Shared.Plugins.Jump.JumpPlugin").ID;


        #region Properties
        /// <summary>
        /// Holds the cells of the selected container; OnCurrentChange changes its query and reloads
        /// it whenever the selection changes.
        /// </summary>
        private CellViewModel _VMCells;
        /// <summary>
        /// VMCells for cards
        /// </summary>
        public CellViewModel VMCells
        {
            get => _VMCells;
            set
            {
                // Assigning the same instance returns early, so no change notification is raised.
                if (_VMCells == value)
                    return;

                var backUpValue = _VMCells;
                _VMCells = value;
                // The previous value is passed so listeners get the old value; CallerMemberName
                // supplies the property name.
                OnPropertyChanged(backUpValue);
            }
        }



        private bool _isCellFolder;
        /// <summary>
        /// Recomputed at the end of OnCurrentChange: true only when the selected container holds
        /// more than one cell.
        /// </summary>
        public bool IsCellFolder
        {
            get => _isCellFolder;
            set
            {
                if (_isCellFolder == value)
                    return;

                var backUpValue = _isCellFolder;
                _isCellFolder = value;
                OnPropertyChanged(backUpValue);
            }
        }

        public double CurrentMinimumCellContainerSize { get => _currentMinimumCellContainerSize; set => _currentMinimumCellContainerSize = value; }

        /// <summary>
        /// The size starts at 216 until it is assigned.
        /// </summary>
        private double _currentMinimumCellContainerSize = 216;

        #endregion

        #region Constructors

        /// <summary>
        /// The only constructor that calls InitStaticCommands; all three resolve the repositories.
        /// </summary>
        public CellContainerViewModel() : base()
        {
            InitStaticCommands();
            initializeRepositories();
        }

        /// <summary>
        /// Passes null as the last base argument; when ViewModelTemplate is true, the instance
        /// registers itself as its own template.
        /// </summary>
        public CellContainerViewModel(System.Linq.Expressions.Expression<Func<Shared.Models.CellContainer, bool>> query = null, Includes<Shared.Models.CellContainer> Includes = null, bool NoSetCurrent = true, bool ViewModelTemplate = false)
            : base(query, Includes, NoSetCurrent, null)
        {
            if (ViewModelTemplate)
            {
                this.ViewModelTemplate = this;
            }

            initializeRepositories();
        }

        /// <summary>
        /// Takes only the query, includes and NoSetCurrent flag from the given view model.
        /// </summary>
        public CellContainerViewModel(CellContainerViewModel viewmodel)
            : base(viewmodel.Query, viewmodel.Includes, viewmodel.NoSetCurrent, null)
        {
            initializeRepositories();
        }

        private void initializeRepositories()
        {
            // Each Resolve returns whatever the Autofac registration in App.Container provides for
            // that entity type.
            cellContainerRepository = App.Container.Resolve<IGenericRepository<CellContainer>>();
            cellRepository = App.Container.Resolve<IGenericRepository<Cell>>();
            styleRepository = App.Container.Resolve<IGenericRepository<Style>>();
            contentRepository = App.Container.Resolve<IGenericRepository<Content>>();
            pluginRepository = App.Container.Resolve<IGenericRepository<Matrix.Shared.Models.Plugin>>();
            configurationRepository = App.Container.Resolve<IGenericRepository<Matrix.Shared.Models.Configuration>>();
        }
        #endregion

        #region Methods

        public override void Init()
        {
            // base.Init runs before the commands are created. Every command casts its parameter
            // with "as", so a parameter of the wrong type arrives as null, and several target
            // methods return early on null.
            base.Init();
            DeleteCommand = new Command(
                customGridCellPos =>
                {
                    DeleteCellContainer(customGridCellPos as GridPosition);
                });

            DeleteCellContainersCommand = new Command(itemsToDelete =>
            {
                DeleteItems(itemsToDelete as IEnumerable<object>);
            });

            AddCardFolderCommand = new Command(n => AddCardFolder(n));
            AddCardFolderByGridPositionCommand = new Command(gridPosition => AddCardFolderByGridPosition(gridPosition as GridPosition));
            AddCardFoldersByGridPositionCommand = new Command(gridPositions => AddCardFoldersByGridPosition(gridPositions as List<GridPosition>));
            ApplyStyleForAllCellsCommand = new Command(n => ApplyStyleForAllCells(n as Style));
            AddCellStyleCommand = new Command(n => AddCellStyle(n as Style));
            RemoveCellStyleCommand = new Command(n => RemoveCellStyle());
            UpdateCurrentStyleCommand = new Command(n => UpdateCurrentStyle());

            AddCellContainersByGridPositionCommand = new Command(gridPosition =>
            {
                AddCellContainersByGridPosition(gridPosition as List<GridPosition>);
            });

            DeleteCellContainerByGridPositionCommand = new Command(customGridCellPos =>
            {
                DeleteCellContainerByGridPosition(customGridCellPos as GridPosition);
            });

            DeleteCellContainersByGridPositionCommand = new Command(gridPositions =>
            {
                DeleteCellContainersByGridPosition(gridPositions as List<GridPosition>);
            });

            // VMCells is created only when unset. Its query x => false keeps it empty until
            // OnCurrentChange sets a real query. NoSetCurrent is taken from the app-wide
            // structure's cell view model when that chain exists, otherwise from this view model.
            VMCells ??= new CellViewModel(x => false, null, AppViewModel.App.StructureViewModel?.VMGrids?.VMCellContainers?.VMCells?.NoSetCurrent ?? NoSetCurrent);
        }

        private void RemoveCellStyle()
        {
            // Does nothing without a selected container. Otherwise the style reference is cleared
            // and a white 1-radius-5 rectangle style, built here and not stored in any repository,
            // is applied through AddCellStyle.
            if (Current != null)
            {
                Current.Style_ID = null;
                var s = new Style { SelectedShape = Style.Shape.Rectangle, BackgroundColor = "#FFFFFFFF", BorderColor = "#FFFFFFFF", BorderRadius = 5, BorderThickness = 0 };
                AddCellStyle(s);
            }
        }

        private void UpdateStyle(object parameter)
        {
            // Broadcasts "StyleAdded" through MessagingCenter with this view model as sender and
            // the restyled container as argument.
            MessagingCenter.Send(this, "StyleAdded", parameter);
        }

        private void AddCellStyle(Style style)
        {
            // Needs both a selected container and a style. The order is: link the style ID,
            // rewrite the TextImage contents' JSON, notify subscribers, then mirror the style into
            // the left panel's text/image editor.
            if (Current != null && style != null)
            {
                Current.Style_ID = style.ID;
                UpdateCellStyle(Current, style);
                UpdateStyle(Current);

                // The editor view model is resolved through DependencyService from
                // LeftPanelViewModel.TextImageViewModel.CurrentValue.
                var VMtextImage = DependencyService.Get<LeftPanelViewModel>()?.TextImageViewModel?.CurrentValue;
                VMtextImage.SelectedShape = style.SelectedShape;
                VMtextImage.SelectedGradient = style.SelectedGradient;
                VMtextImage.SecondaryGradientColor = style.SecondaryGradientColor;
                VMtextImage.BackgroundColor = style.BackgroundColor;
                VMtextImage.BorderColor = style.BorderColor;
                VMtextImage.BorderRadius = style.BorderRadius;
                VMtextImage.BorderThickness = style.BorderThickness;
                VMtextImage.ContentTextColor = style.ContentTextColor;
                VMtextImage.SelectedTextPosition = style.SelectedTextPosition;
                // The text position is set twice: once as the enum value and once as its string
                // form.
                VMtextImage.TextPosition = style.SelectedTextPosition.ToString();
                VMtextImage.TextOverImage = style.TextOverImage;
                // TextSize is read through .Value, so style.TextSize must have a value or an
                // InvalidOperationException is thrown.
                VMtextImage.TextSizePercentage = (double)style.TextSize.Value;
                VMtextImage.FontFamily = style.FontFamily;
                VMtextImage.ContentTextAttributes = style.ContentTextAttributes;
                VMtextImage.ContentTextDecorations = style.ContentTextDecorations;
                VMtextImage.IsTextBold = style.IsTextBold;
                VMtextImage.IsTextItalic = style.IsTextItalic;
                VMtextImage.IsTextStrikethrough = style.IsTextStrikethrough;
                VMtextImage.IsTextUnderline = style.IsTextUnderline;
                VMtextImage.ImageAspect = style.ImageAspect;
                VMtextImage.IsBlocked = style.IsBlocked;




            }

        }

        private void UpdateCurrentStyle()
        {
            // Selects the first style whose ID equals the selected container's Style_ID;
            // StyleViewModel.Current becomes null when none matches.
            AppViewModel.App.StyleViewModel.Current = AppViewModel.App.StyleViewModel.Items.Where(w => w.ID == Current?.Style_ID).FirstOrDefault();
        }
        private void ApplyStyleForAllCells(Style style)
        {
            // A null argument falls back to the style currently selected in StyleViewModel.
            if (style == null)
            {
                style = AppViewModel.App.StyleViewModel.Current;
            }

            if (Items != null && style != null)
            {
                // Each container gets the same treatment as in AddCellStyle, without the left
                // panel update.
                foreach (CellContainer cellContainer in Items)
                {
                    cellContainer.Style_ID = style.ID;
                    UpdateCellStyle(cellContainer, style);
                    UpdateStyle(cellContainer);
                }
            }
        }

        /// <summary>
        /// For each content whose ContentType contains "TextImage", the JSON in Value is parsed
        /// into a TextImageConf. Every public Style property is then copied by reflection onto the
        /// TextImageConf property of the same name, and the result is serialized back. For example,
        /// a style BackgroundColor of "#FFFFFFFF" replaces the one stored in the content's JSON;
        /// properties that exist on only one side are skipped. A null container returns at once; a
        /// null style leaves every content unchanged.
        /// </summary>
        public void UpdateCellStyle(CellContainer cellContainer, Style style)
        {
            if (cellContainer == null) return;
            foreach (var c in cellContainer.Cells)
            {
                foreach (var w in c.Contents)
                {
                    if (w.ContentType.Contains("TextImage") && style != null)
                    {
                        var styleJson = JsonConvert.DeserializeObject<TextImageConf>(w.Value);

                        PropertyInfo[] styleProperties = typeof(Style).GetProperties();
                        PropertyInfo[] styleJsonProperties = typeof(TextImageConf).GetProperties();

                        foreach (PropertyInfo styleProp in styleProperties)
                        {
                            PropertyInfo stylePropType = style.GetType().GetProperty(styleProp.Name);
                            PropertyInfo styleJsonPropType = styleJson.GetType().GetProperty(styleProp.Name);

                            // The try sits inside the loop, so a property whose SetValue fails,
                            // for example because the types differ, is skipped while the other
                            // properties are still copied.
                            try
                            {
                                if (stylePropType != null && styleJsonPropType != null)
                                {
                                    var _stylevalue = stylePropType.GetValue(style);

                                    styleJsonPropType.SetValue(styleJson, _stylevalue);
                                }
                            }
                            catch (Exception e)
                            {
                                //PROPERTIES THAT ISN'T COMPATIBLE. BRUTAL UPDATE IS ALLOWED IN THIS CASE.
                            }

                        }

                        // ID and ViewModel are cleared after the copy loop, so any values it
                        // copied from the style are not written into the content's JSON.
                        styleJson.ID = null;
                        styleJson.ViewModel = null;

                        w.Value = JsonConvert.SerializeObject(styleJson);


                    }
                }
            }
        }

        public void DefaultAdd(object item = null)
        {
            // Calls the base Add directly, skipping this class's override, so no style and no
            // first cell are assigned.
            base.Add(item);
        }

        /// <summary>
        /// Add a card folder by grid position.
        /// </summary>
        /// <param name="gridPosition"></param>
        /// <returns></returns>
        public CellContainer AddCellContainerByGridPosition(GridPosition gridPosition, CellContainer item = null)
        {
            // A null position returns null and adds nothing.
            if (gridPosition == null)
                return null;

            // A null item is replaced by Default. After that, the item only decides which Add is
            // used: in both branches the freshly created cardFolder is the one added.
            if (item == null)
            {
                item = Default;
            }

            // Create(true) generates the ID. The grid ID and name come from the structure's
            // current grid, which must be set. With 3 containers already on that grid, the name is
            // "4".
            var cardFolder = Create(true);
            cardFolder.Grid_ID = AppViewModel.App.StructureViewModel.VMGrids.Current.ID;
            cardFolder.Name = (AppViewModel.App.StructureViewModel.VMGrids.Current.CellContainers.Count + 1).ToString();
            cardFolder.Column = gridPosition.Column;
            cardFolder.Row = gridPosition.Row;
            cardFolder.ColumnSpan = gridPosition.ColumnSpan;
            cardFolder.RowSpan = gridPosition.RowSpan;
            cardFolder.GridPositionIndex = gridPosition.Index;

            CellContainer result;
            // A caller-supplied item (anything other than Default) uses the base Add, with no
            // style and no first cell; the default path goes through the override Add.
            if (item != Default)
            {
                result = base.Add(cardFolder);
            }
            else
            {
                result = Add(cardFolder);
            }

            return result;
        }

        /// <summary>
        /// Add a card folder by custom grid cell.
        /// </summary>
        /// <param name="cell"></param>
        /// <returns></returns>
        public CellContainer AddCellContainerByCustomGridCell(CustomGridCell cell)
        {
            // A null cell returns null. Otherwise Default is cloned, stamped with the current time
            // and the cell's CurrentGridPosition, and added through the override Add. No ID is
            // generated here.
            if (cell == null)
                return null;

            var gridPosition = cell.CurrentGridPosition;

            CellContainer cloned = CloneEntity(Default);
            cloned.CreationDate = DateTime.Now;
            cloned.Column = gridPosition.Column;
            cloned.Row = gridPosition.Row;
            cloned.ColumnSpan = gridPosition.ColumnSpan;
            cloned.RowSpan = gridPosition.RowSpan;
            cloned.GridPositionIndex = gridPosition.Index;

            return Add(cloned);
        }

        /// <summary>
        /// Add card folders by grid position for each grid position specified in the list.
        /// </summary>
        /// <param name="gridPositions"></param>
        /// <returns>the list of card folders added</returns>
        public List<CellContainer> AddCellContainersByGridPosition(List<GridPosition> gridPositions)
        {
            List<CellContainer> result = null;

            // Null or empty input returns null, not an empty list.
            if (gridPositions == null || gridPositions?.Count < 1)
                return result;

            if (gridPositions.Count >= 1)
            {
                // LastOrDefault takes the final entry of the list, and the method returns a
                // one-element list with the container added for it.
                var element = gridPositions.LastOrDefault();
                var added = AddCellContainerByGridPosition(element);
                result = result ?? new List<CellContainer>();
                result.Add(added);
            }

            return result;
        }

        public List<CellContainer> DeleteCellContainersByGridPosition(List<GridPosition> gridPositions)
        {
            List<CellContainer> result = null;

            // Null or empty input returns null. The result also stays null when no position
            // matches an existing container.
            if (gridPositions == null || gridPositions?.Count < 1)
                return result;

            foreach (var gridPosition in gridPositions)
            {
                // A container matches only when all four values agree: column, row, column span
                // and row span. A container at row 2, column 1 spanning 2x1 is not removed by a
                // 1x1 position at the same place. Only the first match per position is deleted.
                var itemToDelete = Items
                        .Where(element =>
                               element.Column == gridPosition.Column &&
                               element.Row == gridPosition.Row &&
                               element.ColumnSpan == gridPosition.ColumnSpan &&
                               element.RowSpan == gridPosition.RowSpan).FirstOrDefault();

                if (itemToDelete != null)
                {
                    result = result ?? new List<CellContainer>();
                    result.Add(itemToDelete);
                    Delete(itemToDelete);
                }
            }

            return result;
        }

        /// <summary>
        /// Add card folders by numberOfCards
        /// </summary>
        /// <param name="numberOfCards"></param>
        private void AddCardFolder(object numberOfCards)
        {
            // The base Add is used, so style and cell are handled here instead of by the override.
            base.Add();
            // When the style list is empty, a style is created and saved so the container always
            // has one to reference. A null list compares as not equal to 0, so in that case
            // nothing is created.
            if (AppViewModel.App.StyleViewModel.Items?.Count == 0)
            {
                AppViewModel.App.StyleViewModel.Add();
                AppViewModel.App.StyleViewModel.Save();
            }
            var style = AppViewModel.App.StyleViewModel.Items?.FirstOrDefault();

            if (style != null)
            {
                Current.Style_ID = style.ID;
                if (AppViewModel.App.StyleViewModel.Current?.ID != style.ID)
                {
                    AppViewModel.App.StyleViewModel.Current = style;
                }

            }
            // One cell is added through VMCells, then Refresh updates the view.
            VMCells.Add();

            Refresh();

        }

        /// <summary>
        /// Add card folders by grid position.
        /// </summary>
        /// <param name="gridPosition"></param>
        /// <param name="cardFolder"></param>
        public void AddCardFolderByGridPosition(GridPosition gridPosition, CellContainer cardFolder = null, int numberOfCards = 2)
        {
            // Adds the container for the position and then one cell through VMCells, followed by a
            // Refresh.
            AddCellContainerByGridPosition(gridPosition, cardFolder);
            VMCells.Add();

            Refresh();
        }

        /// <summary>
        /// Add card folders by grid position for each gridPosition element specified in the list
        /// </summary>
        /// <param name="gridPositions"></param>
        public void AddCardFoldersByGridPosition(List<GridPosition> gridPositions)
        {
            // Null or empty input returns without a Refresh.
            if (gridPositions == null || gridPositions?.Count < 1)
                return;

            // The list is copied so consuming it from the front leaves the caller's list
            // unchanged. Each position gets a container and one cell, and a single Refresh runs
            // after the loop.
            var ListOfGridPositions = new List<GridPosition>(gridPositions);

            while (ListOfGridPositions.Count > 0)
            {
                var element = ListOfGridPositions.FirstOrDefault();

                AddCellContainerByGridPosition(element);
                VMCells.Add();
                ListOfGridPositions.RemoveAt(0);
            }

            Refresh();
        }

        public override CellContainer Create(bool canGenerateId = false)
        {
            try
            {
                // CreationDate is always set; an ID is generated only when canGenerateId is true.
                var m = new CellContainer
                {
                    CreationDate = DateTime.Now
                };
                if (canGenerateId)
                {
                    m.ID = m.GenerateId();
                }
                return m;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override CellContainer Add(object item = null)
        {
            // After base.Add, Current is treated as the newly added container by every step below.
            base.Add(item);
            // The first style in StyleViewModel is assigned and selected. A non-empty Style_ID on
            // the current structure then overrides it, so the structure's style wins when both
            // exist.
            var style = AppViewModel.App.StyleViewModel.Items?.FirstOrDefault();
            if (style != null)
            {
                Current.Style_ID = style.ID;
                if (AppViewModel.App.StyleViewModel.Current?.ID != style.ID)
                {
                    AppViewModel.App.StyleViewModel.Current = style;
                }
            }
            // StructureViewModel.Current must be non-null here, since its Style_ID is read
            // directly.
            if (!string.IsNullOrEmpty(AppViewModel.App.StructureViewModel.Current.Style_ID))
            {
                Current.Style_ID = AppViewModel.App.StructureViewModel.Current.Style_ID;
            }

            // When VMCells allows adding, a first cell is created, and the container's Cells
            // becomes a new collection holding only that cell.
            if (VMCells.CanAdd())
            {
                VMCells.Add();
                Current.Cells = new TableSource<Cell>() { VMCells.Current };
            }

            return Current;
        }

        /// <summary>
        /// Delete a cell container by grid position.
        /// </summary>
        /// <param name="gridPosition"></param>
        public void DeleteCellContainer(GridPosition gridPosition)
        {
            // A null position returns at once. A position with no container at its row and column
            // falls back to the selected container.
            if (gridPosition == null)
                return;

            var cellContainer = GetCellContainerFromGridPosition(gridPosition);

            var item = cellContainer ?? Current;

            if (item != null)
            {
                Delete(item);
                // The deleted container is also removed from the app clipboards so it cannot be
                // pasted later.
                if (AppViewModel.App.Clipboards != null && AppViewModel.App.Clipboards.Contains(item))
                {
                    AppViewModel.App.Clipboards.Remove(item);
                }
                CellContainerDeleted?.Invoke(this, new ItemEventArgs(item));
                // After the event, the app-wide container selection is cleared.
                AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.Current = null;
            }
        }

        public override bool CanDelete(object item = null)
        {
            return base.CanDelete(item);
        }

        public override async void DeleteItem(object item = null)
        {
            if (item == null)
                item = Current;
        }

        /// <summary>
        /// Delete a cell container by grid position.
        /// </summary>
        /// <param name="gridPosition"></param>
        public void DeleteCellContainerByGridPosition(GridPosition gridPosition)
        {
            // Unlike DeleteCellContainer, the found container (which may be null) is made the
            // app-wide selection before deleting, and that selection is not cleared afterwards.
            if (gridPosition == null)
                return;

            var cellContainer = GetCellContainerFromGridPosition(gridPosition);
            AppViewModel.App.StructureViewModel.VMGrids.VMCellContainers.Current = cellContainer;

            var item = cellContainer ?? Current;

            if (item != null)
            {
                Delete(item);
                if (AppViewModel.App.Clipboards != null && AppViewModel.App.Clipboards.Contains(item))
                {
                    AppViewModel.App.Clipboards.Remove(item);
                }

                CellContainerDeleted?.Invoke(this, new ItemEventArgs(item));
            }

        }

        private void SetDefaultJumpToNext(CellViewModel vMCells)
        {
            for (int cellIndex = 0; cellIndex < vMCells.Items.Count - 1; cellIndex++)
            {
                var jumpInfo = new JumpInfo { JumpType = Plugins.Jump.JumpType.ToNextCard, Reverse = true, TargetIdsList = new Dictionary<string, string>() { { "Card", vMCells.Items.ElementAt(cellIndex + 1).ID } } };

                var jumpConf = JsonConvert.SerializeObject(new JumpConfiguration { JumpInfo = jumpInfo, IsExecute = true });

                var executionPlugin = new ExecutionPlugin()
                { ID = GenerateId(), Name = "Jump", Plugin_ID = this.CurrentJumpPluginId, Entity_ID = vMCells.Items.ElementAt(cellIndex).ID };

                if (!executionPlugin.Configurations.Any())
                {
                    executionPlugin.Configurations.Add(new Matrix.Shared.Models.Configuration { ExecutionPlugin_ID = executionPlugin.ID });
                }
                executionPlugin.Configurations[0].Value = jumpConf;

                vMCells.Items.ElementAt(cellIndex).ExecutionPlugins.Add(executionPlugin);
                vMCells.Items.ElementAt(cellIndex).JumpType = JumpTypeEnum.ToNextCard;

            }

            var jumpInfo2 = new JumpInfo
            {
                JumpType = Plugins.Jump.JumpType.ToNextCard,
                Reverse = true,
                TargetIdsList = new Dictionary<string, string>() { { "Card", vMCells.Items.First().ID } }
            };
            var jumpConf2 = JsonConvert.SerializeObject(new JumpConfiguration { JumpInfo = jumpInfo2, IsExecute = true });

            var executionPlugin2 = new ExecutionPlugin()
            {
                ID = GenerateId(),
                Name = "Jump",
                Plugin_ID = this.CurrentJumpPluginId,
                Entity_ID = vMCells.Items.Last().ID
            };

            if (!executionPlugin2.Configurations.Any())
            {
                executionPlugin2.Configurations.Add(new Matrix.Shared.Models.Configuration { ExecutionPlugin_ID = executionPlugin2.ID });
            }

            executionPlugin2.Configurations[0].Value = jumpConf2;

            vMCells.Items.Last().ExecutionPlugins.Add(executionPlugin2);
            vMCells.Items.Last().JumpType = JumpTypeEnum.ToNextCard;
        }

        public CellContainer GetCellContainerFromGridPosition(GridPosition gridPosition)
        {
            // Matches on row and column only, ignoring spans, and returns the first match or null.
            // Items and gridPosition must both be non-null.
            return Items.Where(container => container.Row == gridPosition.Row && container.Column == gridPosition.Column).ToList().FirstOrDefault();
        }

        public override void OnCurrentChange(CellContainer oldValue, CellContainer newValue)
        {
            // The container-dependent setup runs only for a non-null selection.
            if (newValue != null)
            {
                // The next default name uses the resource format with Items.Count + 1; with 4
                // items the index is 5.
                Default.Name = string.Format(Matrix.Resources.Resource.CellWithIndex, (Items?.Count + 1));

                VMCells ??= new CellViewModel(x => false, null, NoSetCurrent);


                // The query is narrowed to the selected container's ID and reloaded. This replaces
                // the x => false query set in Init.
                VMCells.Query = x => x.CellContainer_ID == newValue.ID;
                VMCells.Load();
                // Cells are sorted by ascending ZIndex when there is more than one, and the first
                // becomes current.
                if (VMCells.Items.Any() && VMCells.Items.Count > 1)
                {
                    VMCells.Items.Sort((a, b) => a.ZIndex.CompareTo(b.ZIndex));
                }
                VMCells.Current = VMCells.Items.FirstOrDefault();

                // The default cell for the next add belongs to this container and is numbered
                // Count + 1.
                VMCells.Default = new Cell { CellContainer_ID = newValue.ID, Name = string.Format(Matrix.Resources.Resource.CardWithIndex, (VMCells.Items?.Count + 1)) };

                // The style whose ID matches the container's Style_ID is selected in
                // StyleViewModel; an unknown ID leaves the selection unchanged.
                if (!string.IsNullOrEmpty(newValue.Style_ID) && AppViewModel.App.StyleViewModel != null)
                {
                    var style = AppViewModel.App.StyleViewModel.Items.FirstOrDefault(f => f.ID == newValue.Style_ID);
                    if (style != null)
                    {
                        AppViewModel.App.StyleViewModel.Current = style;
                    }
                }

            }

            base.OnCurrentChange(oldValue, newValue);

            // Evaluated after the base handler; a null selection or null Cells compares as false.
            IsCellFolder = newValue?.Cells?.Count > 1;
        }

        public override void OnItemPropertyChange(CellContainer entity, string propertyName)
        {
            // Changes to any property whose name contains "Grid", such as Grid_ID, are not passed
            // on; GridPositionIndex is the one exception.
            if (propertyName.Contains("Grid") && propertyName != "GridPositionIndex")
            {
                return;
            }
            // A ZIndex change triggers a Refresh before the base handler runs.
            if (propertyName.Contains("ZIndex"))
            {
                Refresh();
            }
            base.OnItemPropertyChange(entity, propertyName);
        }

        public override void OnPropertyChanged(object oldValue, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(oldValue, propertyName);
        }

        public override bool CanClone(object item)
        {
            // Cloning is allowed for any item.
            return true;
        }
        public override void Load(object item = null, Action<object> OnCompleted = null)
        {
            base.Load(item, OnCompleted);

            // ManageCards is async void, so Load returns before the cells and contents have
            // finished loading.
            ManageCards();
        }

        public override void Refresh(object item = null)
        {
            base.Refresh(item);
        }

        /// <summary>
        /// Restore cards and content of all cards from the database.
        /// </summary>
        public async void ManageCards()
        {
            // Null Items returns at once. Otherwise the structure's current grid must be set,
            // since its ID is read directly.
            if (Items == null)
                return;

            var currentGridId = AppViewModel.App.StructureViewModel.VMGrids.Current.ID;
            var gridContentTypes = AppViewModel.App.StructureViewModel.VMGrids.CurrentGridContentTypes;
            foreach (var cc in Items)
            {
                // Repositories are resolved again for each container instead of using the fields.
                var cellRepository2 = App.Container.Resolve<IGenericRepository<Cell>>();
                var contentsRepository = App.Container.Resolve<IGenericRepository<Content>>();

                // Each container's Cells is replaced with its stored cells ordered by ZIndex. Each
                // cell's Contents is then replaced with its stored contents, one awaited query per
                // cell.
                var cells = await cellRepository2.SearchAsync(cell => cell.CellContainer_ID == cc.ID);
                cc.Cells = new TableSource<Cell>(cells.OrderBy(x => x.ZIndex));

                foreach (var cell in cc.Cells)
                {
                    var contents = await contentsRepository.SearchAsync(co => co.Cell_ID == cell.ID);
                    cell.Contents = new TableSource<Content>(contents);
                    foreach (var item in cell.Contents)
                    {
                        // A content type is recorded only when the content's Cell and
                        // CellContainer navigation values are present and point to the current
                        // grid; if either is null the type is skipped.
                        if (item.Cell?.CellContainer?.Grid_ID == currentGridId)
                        {
                            gridContentTypes?.Add(item.ContentType);
                        }
                    }
                }
            }
        }

        public void SetGridPositionIndex(CellContainer cellContainer, int newIndex)
        {
            // A null container is ignored.
            if (cellContainer == null)
                return;

            // The entity is written only when the index actually differs.
            if (newIndex != cellContainer.GridPositionIndex)
            {
                cellContainer.GridPositionIndex = newIndex;
            }
        }
        #endregion
    }
}
