/*
 * A Xamarin.Forms Grid that stacks two inner grids to make an editable cell layout. The lower
 * layer holds one input-transparent CellSingleArea placeholder per column and row. The upper layer
 * holds the content cells, a BoxView at (0,0) and any SelectionBorder elements. The constructor
 * resolves a state service from App.Container, wires the add and remove commands, builds both
 * layers and records itself in the static CurrentCustomGrid. Column and row helpers add
 * definitions up to ColumnsRequest and RowsRequest, and widen spanning cells when a line is
 * inserted between two neighbours. Each size allocation queues UpdateCellSpacing, which turns the
 * percentage CellSpacing into pixel padding and gaps.
 */
using Autofac;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Services;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Descriptors;
using Matrix.View.Controls.CustomGrid.ContentControls;
using Matrix.View.Controls.CustomGrid.SelectionControls;
using Matrix.View.Controls.CustomGrid.Utilities;
using Matrix.View.Controls.CustomGrid.Utilities.Events;
using Matrix.View.Controls.CustomGrid.Utilities.Generics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Size = Xamarin.Forms.Size;
using Grid = Xamarin.Forms.Grid;

namespace Matrix.View.Controls.CustomGrid
{
    public partial class CustomGrid : Grid
    {
        /// <summary>
        /// Resolved once in the constructor from App.Container.
        /// </summary>
        Shared.Interfaces.Services.ICurrentStateService currentState;
        #region public properties

        /// <summary>
        /// Static and assigned by every constructor, so it refers to the most recently constructed
        /// CustomGrid, not to one chosen by focus or visibility.
        /// </summary>
        public static CustomGrid CurrentCustomGrid { get; set; }

        public ICommand AddColumnCommand { get; set; }
        public ICommand AddRowCommand { get; set; }
        public ICommand RemoveColumnsCommand { get; set; }
        public ICommand RemoveRowsCommand { get; set; }
        /// <summary>
        /// Backed by a bindable property, so it can be bound from XAML or a view model instead of
        /// being set only in code.
        /// </summary>
        public ICommand PlaceholderDoubleTappedCommand
        {
            get => (ICommand)GetValue(PlaceholderDoubleTappedCommandProperty);
            set => SetValue(PlaceholderDoubleTappedCommandProperty, value);
        }

        /// <summary>
        /// Gets or sets the gridPlaceholder command parameter.
        /// </summary>
        /// <value>The gridPlaceholder command parameter.</value>
        public object PlaceholderDoubleTappedCommandParameter
        {
            get { return GetValue(PlaceholderDoubleTappedCommandParameterProperty); }
            set { SetValue(PlaceholderDoubleTappedCommandParameterProperty, value); }
        }
        #endregion

        #region protected properties
        /// <summary>
        /// Lower layer of one CellSingleArea per column and row. The constructor adds it to
        /// Children before _mainGrid, so it draws underneath, and it is input-transparent, so
        /// touches pass through it.
        /// </summary>
        Grid _baseGrid { get; set; }
        /// <summary>
        /// Upper layer holding content cells, selection borders and _controlCell. UpdateCellSpacing
        /// sets its padding and column and row spacing.
        /// </summary>
        Grid _mainGrid { get; set; }

        /// <summary>
        /// Filler BoxView placed at column 0, row 0 of _mainGrid.
        /// </summary>
        BoxView _controlCell { get; set; }
        AbsoluteLayout _selectionLayer { get; set; }

        /// <summary>
        /// Target column count. CreateColumns and CreateBaseColumns append definitions until this
        /// count is reached.
        /// </summary>
        public int ColumnsRequest
        {
            get => (int)GetValue(ColumnsRequestProperty);
            set => SetValue(ColumnsRequestProperty, value);
        }

        public int RowsRequest
        {
            get => (int)GetValue(RowsRequestProperty);
            set => SetValue(RowsRequestProperty, value);
        }

        /// <summary>
        /// A percentage of the smaller allocated dimension, not a pixel value. UpdateCellSpacing
        /// converts it and stores the result in _absoluteCellSpacing.
        /// </summary>
        public double CellSpacing
        {
            get => (double)GetValue(CellSpacingProperty);
            set => SetValue(CellSpacingProperty, value);
        }

        double _absoluteCellSpacing { get; set; }
        #endregion

        #region public properties
        public List<CustomGridCell> CustomGridCellList { get; private set; }

        CustomGridCell _selectedCell;
        /// <summary>
        /// The setter does nothing when the value is unchanged. Otherwise it raises changing and
        /// changed notifications, then raises a non-null cell to the top of _mainGrid's z-order so
        /// it draws over overlapping neighbours. Assigning null clears the selection without
        /// reordering any children.
        /// </summary>
        public CustomGridCell SelectedCell
        {
            get => _selectedCell;
            private set
            {
                if (value == _selectedCell)
                    return;
                OnPropertyChanging(nameof(SelectedCell));
                _selectedCell = value;
                OnPropertyChanged(nameof(SelectedCell));
                if (value != null)
                    _mainGrid.RaiseChild(value);
            }
        }

        public List<(SelectionBorder, CustomGridCell)> MultipleSelection { get; set; }

        public ObservableCollection<CustomGridCell> SelectedCells { get; set; }

        public ObservableCollection<GridPosition> SelectedGridPositions
        {
            get { return (ObservableCollection<GridPosition>)GetValue(SelectedGridPositionsProperty); }
            set { SetValue(SelectedGridPositionsProperty, value); }
        }

        public ObservableCollection<GridPosition> SelectedEmptyGridPositions
        {
            get { return (ObservableCollection<GridPosition>)GetValue(SelectedEmptyGridPositionsProperty); }
            set { SetValue(SelectedEmptyGridPositionsProperty, value); }
        }

        public SelectionMode RequiredSelectionMode
        {
            get => (SelectionMode)GetValue(RequiredSelectionModeProperty);
            set => SetValue(RequiredSelectionModeProperty, value);
        }
        #endregion

        #region private properties
        /// <summary>
        /// Evaluated again on every access: the first SelectionBorder child of _mainGrid, or null
        /// when there is none or _mainGrid is null.
        /// </summary>
        private SelectionBorder _selectionBorder => _mainGrid?.Children?.FirstOrDefault(element => element is SelectionBorder) as SelectionBorder;

        List<SelectionBorder> _selectionBorders { get; set; }

        public bool IsPointerPressed { get; set; }

        /// <summary>
        /// Static, so one subscription receives element changes from every CustomGrid instance.
        /// </summary>
        public static event EventHandler<List<EntityAction<IGridElement>>> GridElementsChanged;

        public Xamarin.Forms.Point PointerAbsoluteCoordinates { get; set; }

        public event EventHandler<Object> itemDeletingByReplacing;
        public event EventHandler<Object> itemDeletedByReplacing;

        public event ItemManagedEventHandler PlaceholderTapped;
        public event ItemManagedEventHandler PlaceholderDoubleTapped;
        public event ItemManagedEventHandler CellTapped;


        /// <summary>
        /// X of this grid's right edge relative to the outermost ancestor. For example, width 300
        /// with summed offsets of 50 gives 350.
        /// </summary>
        public double ShiftedRelativeOppositeXWrtPage
        {
            get => Width + GetRelativeResolutionWrtView().X;
        }

        public double ShiftedRelativeOppositeYWrtPage
        {
            get => Height + GetRelativeResolutionWrtView().Y;
        }

        #endregion
        //Used to store the object.
        public List<object> currentItems { get; set; }

        /// <summary>
        /// Assigning null in code stores a new empty collection instead. Bindings write through
        /// SetValue directly and do not pass through this setter.
        /// </summary>
        public ObservableCollection<CellContainerDescriptor> ItemsSource
        {
            get => (ObservableCollection<CellContainerDescriptor>)GetValue(ItemsSourceProperty);
            set
            {
                if (value == null)
                {
                    SetValue(ItemsSourceProperty, new ObservableCollection<CellContainerDescriptor>());
                }
                else
                {
                    SetValue(ItemsSourceProperty, value);
                }
            }
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public ObservableCollection<object> SelectedItems
        {
            get => (ObservableCollection<object>)GetValue(SelectedItemsProperty);
            set => SetValue(SelectedItemsProperty, value);
        }

        public event RowsRemovedEventHandler RowsRemoved;
        public event ColumnsRemovedEventHandler ColumnsRemoved;
        public event EventHandler<object> RowsColumnsChanged;

        public event EventHandler<object> PreSaveUndoRedoEvent;
        public event EventHandler<object> SaveUndoRedoEvent;
        public event EventHandler SelectedGridPositionsChanged;

        public event EventHandler<Matrix.Shared.Utility.ItemEventArgs> CellRemoving;
        public event EventHandler<Matrix.Shared.Utility.ItemEventArgs> CellRemoved;
        public event SelectionChangedEventHandler SelectedCustomGridCellChanged;

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public event SelectionChangedEventHandler SelectedItemChanged;

        /// <summary>
        /// Created empty in the constructor. Its element type matches the payload of
        /// GridElementsChanged.
        /// </summary>
        List<EntityAction<IGridElement>> affectedCellContainers { get; set; }
        #region properties

        List<CustomGridCell> _possibleFutureOverlappedCells { get; set; }
        List<CellSingleArea> _startingOccupatedAreas { get; set; }
        List<CustomGridCell> _movedCells { get; set; }
        List<CustomGridCell> _resizedCells { get; set; }
        private bool _cellResizing;
        /// <summary>
        /// Readable by anyone but set only inside the class. Notifications fire only on an actual
        /// change.
        /// </summary>
        public bool CellResizing
        {
            get => _cellResizing;
            private set
            {
                if (value == _cellResizing)
                    return;
                OnPropertyChanging(nameof(CellResizing));
                _cellResizing = value;
                OnPropertyChanged(nameof(CellResizing));
            }
        }
        private bool _cellDragging;

        public bool CellDragging
        {
            get => _cellDragging;
            private set
            {
                if (value == _cellDragging)
                    return;
                OnPropertyChanging(nameof(CellDragging));
                _cellDragging = value;
                OnPropertyChanged(nameof(CellDragging));
            }
        }

        /// <summary>
        /// Builds a new list on every call by scanning _baseGrid's children. Callers that remove
        /// areas can therefore iterate it without changing the collection they are walking.
        /// </summary>
        public List<CellSingleArea> SingleGridAreas => _baseGrid?.Children?.OfType<CellSingleArea>().ToList();

        /// <summary>
        /// The first placeholder area, or null when _baseGrid has none.
        /// </summary>
        public CellSingleArea SingleGridCellArea => SingleGridAreas?.FirstOrDefault();
        #endregion

        #region constants
        const int maxColumnNumber = 20;
        const int maxRowNumber = 20;
        #endregion

        #region private fields
        /// <summary>
        /// Starts enabled for every new grid.
        /// </summary>
        bool automaticAddRemoveActive = true;
        List<CellSingleArea> lastOverlappedAreas = new List<CellSingleArea>();
        bool refreshingPlacholdersPaused;
        #endregion

        #region general overrides
        /// <summary>
        /// The order of steps matters here. _mainGrid is added after _baseGrid so it draws on top
        /// and receives input, and SelectedGridPositions is created first so a binding that has not
        /// supplied a collection still leaves a non-null one.
        /// </summary>
        public CustomGrid()
        {
            if (SelectedGridPositions == null)
                SelectedGridPositions = new ObservableCollection<GridPosition>();

            currentState = App.Container.Resolve<Matrix.Shared.Interfaces.Services.ICurrentStateService>();

            // The command parameter is converted to a string that names the side at which the new
            // column or row goes.
            AddColumnCommand = new Command(side => AddColumn(side.ToString()));
            AddRowCommand = new Command(side => AddRow(side.ToString()));
            RemoveColumnsCommand = new Command(() => RemoveColumns());
            RemoveRowsCommand = new Command(() => RemoveRows());

            // The placeholder layer uses a fixed 1-unit gap. Only _mainGrid's spacing follows
            // CellSpacing.
            _baseGrid = _baseGrid ?? new Grid()
            {
                InputTransparent = true,
                BackgroundColor = Color.Transparent,
                ColumnSpacing = 1,
                RowSpacing = 1,
            };

            _mainGrid = new Grid()
            {
                BackgroundColor = Color.Transparent,
            };

            _controlCell = new BoxView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            _mainGrid.Children.Add(_controlCell, 0, 0);

            this.Children.Add(_baseGrid);
            this.Children.Add(_mainGrid);
            // Replaces any earlier grid in the static reference.
            CustomGrid.CurrentCustomGrid = this;

            affectedCellContainers = new List<EntityAction<IGridElement>>();
            MultipleSelection = MultipleSelection ?? new List<(SelectionBorder, CustomGridCell)>();
            _movedCells = new List<CustomGridCell>();
            _resizedCells = new List<CustomGridCell>();
        }

        /// <summary>
        /// Any add, remove, replace or reset on the items source rebuilds the placeholders, passing
        /// true to RefreshPlaceHolders.
        /// </summary>
        private void ItemsSource_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RefreshPlaceHolders(true);
        }

        #endregion

        #region apparence related

        /// <summary>
        /// Creates a 1x1 placeholder for each column in [startingColumn, endingColumn) in every row
        /// from 0 to RowsRequest-1. For example, columns 2 to 4 with RowsRequest 3 create six
        /// areas.
        /// </summary>
        private void PopulateBaseColumns(int startingColumn, int endingColumn)
        {
            for (var i = startingColumn; i < endingColumn; i++)
                for (var j = 0; j < RowsRequest; j++)
                    InitSingleGridArea(i, j, 1, 1);
        }

        /// <summary>
        /// Row counterpart of PopulateBaseColumns: every column from 0 to ColumnsRequest-1 gets a
        /// 1x1 placeholder in each row of [startingRow, endingRow).
        /// </summary>
        private void PopulateBaseRows(int startingRow, int endingRow)
        {
            for (var j = startingRow; j < endingRow; j++)
                for (var i = 0; i < ColumnsRequest; i++)
                    InitSingleGridArea(i, j, 1, 1);

        }

        /// <summary>
        /// A multi-column cell that starts at or before firstColumn and ends at or after
        /// secondColumn straddles the insertion point, so its span grows by one. For example, a
        /// cell at column 1 with span 3 and EndingColumn 3, checked against columns 2 and 3,
        /// becomes span 4 with its start and rows unchanged.
        /// </summary>
        void ExpandColumnCellsIfNeeded(List<CustomGridCell> cells, int firstColumn, int secondColumn)
        {
            foreach (var atColumnInterestedCell in cells.FindAll(x => x.ColumnSpan > 1 && x.Column <= firstColumn && x.EndingColumn >= secondColumn))
            {
                SetCellPosition(atColumnInterestedCell, atColumnInterestedCell.Column, atColumnInterestedCell.Row, atColumnInterestedCell.ColumnSpan + 1, atColumnInterestedCell.RowSpan);
            }
        }

        /// <summary>
        /// Lists every row each cell covers, from Row to Row+RowSpan-1. A cell at row 2 with span 3
        /// yields 2, 3 and 4. Rows shared by several cells appear more than once.
        /// </summary>
        List<int> GetRowsOfUnexpandedCells(List<CustomGridCell> notInterestedCells)
        {
            List<int> unexpandedRows = new List<int>();
            for (int i = 0; i < notInterestedCells.Count; i++)
            {
                for (int j = 0; j < notInterestedCells[i].RowSpan; j++)
                {
                    unexpandedRows.Add(notInterestedCells[i].Row + j);
                }
            }
            return unexpandedRows;
        }

        /// <summary>
        /// Widens the cells that straddle the two columns. It then returns the rows of cells that
        /// start at or before firstColumn but end before secondColumn, which are the rows where no
        /// widened cell fills the new column.
        /// </summary>
        int[] ExpandAllLeftCellsIfNeeded(int firstColumn, int secondColumn)
        {
            var cells = GetCellsByColumns(firstColumn, secondColumn);
            ExpandColumnCellsIfNeeded(cells, firstColumn, secondColumn);
            List<CustomGridCell> notInterestedCells = cells.FindAll(x => x.ColumnSpan >= 1 && x.Column <= firstColumn && x.EndingColumn < secondColumn);
            var unexpandedRows = GetRowsOfUnexpandedCells(notInterestedCells);
            return unexpandedRows.ToArray();
        }

        /// <summary>
        /// Also widens straddling cells, but it returns the rows of cells that begin exactly at
        /// secondColumn, the ones next to the insertion on its right.
        /// </summary>
        int[] ExpandAllRightCellsIfNeeded(int firstColumn, int secondColumn)
        {
            var cells = GetCellsByColumns(firstColumn, secondColumn);
            ExpandColumnCellsIfNeeded(cells, firstColumn, secondColumn);
            List<CustomGridCell> notInterestedCells = cells.FindAll(x => x.ColumnSpan >= 1 && x.Column == secondColumn);
            var unexpandedRows = GetRowsOfUnexpandedCells(notInterestedCells);
            return unexpandedRows.ToArray();
        }
        private void PopulateColumns(int startingColumn, int endingColumn, int[] rowIndexes)
        {
        }

        /// <summary>
        /// Row version of ExpandColumnCellsIfNeeded: a multi-row cell covering both firstRow and
        /// secondRow gains one RowSpan and keeps its column and column span.
        /// </summary>
        void ExpandRowCellsIfNeeded(List<CustomGridCell> cells, int firstRow, int secondRow)
        {
            foreach (var atRowInterestedCell in cells.FindAll(x => x.RowSpan > 1 && x.Row <= firstRow && x.EndingRow >= secondRow))
            {
                SetCellPosition(atRowInterestedCell, atRowInterestedCell.Column, atRowInterestedCell.Row, atRowInterestedCell.ColumnSpan, atRowInterestedCell.RowSpan + 1);
            }
        }

        /// <summary>
        /// Lists every column each cell covers, from Column to Column+ColumnSpan-1, with duplicates
        /// kept.
        /// </summary>
        List<int> GetColumnOfUnexpandedCells(List<CustomGridCell> notInterestedCells)
        {
            List<int> unexpandedColumns = new List<int>();
            for (int i = 0; i < notInterestedCells.Count; i++)
            {
                for (int j = 0; j < notInterestedCells[i].ColumnSpan; j++)
                {
                    unexpandedColumns.Add(notInterestedCells[i].Column + j);
                }
            }
            return unexpandedColumns;
        }

        /// <summary>
        /// Widens the vertically straddling cells and returns the columns of cells that end above
        /// secondRow.
        /// </summary>
        int[] ExpandAllTopCellsIfNeeded(int firstRow, int secondRow)
        {
            var cells = GetCellsByRows(firstRow, secondRow);
            ExpandRowCellsIfNeeded(cells, firstRow, secondRow);
            List<CustomGridCell> notInterestedCells = cells.FindAll(x => x.RowSpan >= 1 && x.Row <= firstRow && x.EndingRow < secondRow);
            var unexpandedColumns = GetColumnOfUnexpandedCells(notInterestedCells);
            return unexpandedColumns.ToArray();
        }

        /// <summary>
        /// Returns the columns of cells that start exactly at secondRow, after the straddling cells
        /// have been widened.
        /// </summary>
        int[] ExpandAllBottomCellsIfNeeded(int firstRow, int secondRow)
        {
            var cells = GetCellsByRows(firstRow, secondRow);
            ExpandRowCellsIfNeeded(cells, firstRow, secondRow);
            List<CustomGridCell> notInterestedCells = cells.FindAll(x => x.RowSpan >= 1 && x.Row == secondRow);
            var unexpandedColumns = GetColumnOfUnexpandedCells(notInterestedCells);
            return unexpandedColumns.ToArray();
        }
        private void PopulateRows(int startingRow, int endingRow, int[] columnIndexes)
        {
        }

        #endregion

        #region grid column functions

        /// <summary>
        /// Appends only the missing definitions, from the current count up to ColumnsRequest. It
        /// never removes any when ColumnsRequest is smaller.
        /// </summary>
        private void CreateBaseColumns()
        {
            for (var i = _baseGrid.ColumnDefinitions.Count; i < ColumnsRequest; ++i)
                _baseGrid.ColumnDefinitions.Add(new ColumnDefinition());
        }

        private void CreateBaseRows()
        {
            for (var i = _baseGrid.RowDefinitions.Count; i < RowsRequest; ++i)
                _baseGrid.RowDefinitions.Add(new RowDefinition());
        }

        /// <summary>
        /// Zero or any value below -1 does nothing. With -1 the count comes from the selection: the
        /// smallest EndingColumn minus the smallest Column, plus one. For example, selections
        /// covering columns 2-3 and 4-4 give 3 - 2 + 1 = 2. In this mode nothing happens with an
        /// empty selection or fewer than two requested columns. Each pass reads
        /// SelectedCells.LastOrDefault(), so an explicit count also expects a selection.
        /// </summary>
        private void RemoveBaseColumns(int columnsToRemove = -1)
        {
            if (columnsToRemove == 0 || columnsToRemove < -1)
                return;
            if (columnsToRemove == -1)
            {
                if (SelectedCells == null || SelectedCells.Count < 1)
                    return;
                if (ColumnsRequest < 2)
                    return;
                int targetColumn = SelectedCells.OrderBy(cell => cell.Column).FirstOrDefault().Column;
                columnsToRemove = SelectedCells.OrderBy(cell => cell.EndingColumn).FirstOrDefault().EndingColumn - targetColumn + 1;
            }
            for (int i = 0; i < columnsToRemove; i++)
            {
                // This is the live definitions collection, not a copy, so LastOrDefault below sees
                // the current state. Each pass drops the final definition, whichever column was
                // selected.
                var baseColumns = _baseGrid.ColumnDefinitions;
                foreach (var singleArea in this.SingleGridAreas.Where(
                    singleArea => singleArea.Column - 1 >= this._baseGrid.ColumnDefinitions.IndexOf(this.SelectedCells.LastOrDefault().ColumnDefinition)).ToList())
                {
                    RemoveCellSingleArea(singleArea);
                }
                var columnDefinitionToRemove = baseColumns.LastOrDefault();
                this._baseGrid.ColumnDefinitions.Remove(columnDefinitionToRemove);
            }
        }

        /// <summary>
        /// Row counterpart of RemoveBaseColumns, with the same rules for 0, -1 and negative counts.
        /// The derived count is the smallest EndingRow minus the smallest Row, plus one.
        /// </summary>
        private void RemoveBaseRows(int rowsToRemove = -1)
        {
            if (rowsToRemove == 0 || rowsToRemove < -1)
                return;
            if (rowsToRemove == -1)
            {
                if (SelectedCells == null || SelectedCells.Count < 1)
                    return;
                if (RowsRequest < 2)
                    return;
                int targetRow = SelectedCells.OrderBy(cell => cell.Row).FirstOrDefault().Row;
                rowsToRemove = SelectedCells.OrderBy(cell => cell.EndingRow).FirstOrDefault().EndingRow - targetRow + 1;
            }
            for (int i = 0; i < rowsToRemove; i++)
            {
                var baseRows = _baseGrid.RowDefinitions;
                foreach (var singleArea in this.SingleGridAreas.Where(
                    singleArea => singleArea.Row - 1 >= this._baseGrid.RowDefinitions.IndexOf(this.SelectedCells.LastOrDefault().RowDefinition)).ToList())
                {
                    RemoveCellSingleArea(singleArea);
                }
                // Always the last row definition, taken after the matching placeholders have been
                // removed.
                var rowDefinitionToRemove = baseRows.LastOrDefault();
                this._baseGrid.RowDefinitions.Remove(rowDefinitionToRemove);
            }
        }

        /// <summary>
        /// Negative arguments mean defaults: start at the current count and end at ColumnsRequest.
        /// With 3 definitions and ColumnsRequest 5 it adds two, and when the start is not below the
        /// end it adds none.
        /// </summary>
        private void CreateColumns(int startingColumn = -1, int endingColumn = -1)
        {
            if (startingColumn < 0)
                startingColumn = _mainGrid.ColumnDefinitions.Count;
            if (endingColumn < 0)
                endingColumn = ColumnsRequest;
            for (var i = startingColumn; i < endingColumn; ++i)
                _mainGrid.ColumnDefinitions.Add(new ColumnDefinition());
        }

        /// <summary>
        /// Same defaulting as CreateColumns, applied to _mainGrid rows and RowsRequest.
        /// </summary>
        private void CreateRows(int startingRow = -1, int endingRow = -1)
        {
            if (startingRow < 0)
                startingRow = _mainGrid.RowDefinitions.Count;
            if (endingRow < 0)
                endingRow = RowsRequest;
            for (var i = startingRow; i < endingRow; ++i)
                _mainGrid.RowDefinitions.Add(new RowDefinition());
        }
        #endregion
        /// <summary>
        /// Adds this view's X and Y to those of each ParentView up the chain. Each is relative to
        /// its parent, so the sum is the position relative to the root view. Translation values are
        /// not included.
        /// </summary>
        public Xamarin.Forms.Point GetRelativeResolutionWrtView()
        {
            var parent = ParentView;
            var (absoluteX, absoluteY) = (X, Y);
            while (parent != null)
            {
                (absoluteX, absoluteY) = (absoluteX + parent.X, absoluteY + parent.Y);
                parent = parent.ParentView;
            }
            return new Xamarin.Forms.Point(absoluteX, absoluteY);
        }
        /// <summary>
        /// The last positive allocated size. It is used both to skip repeated allocations and as
        /// the input for spacing.
        /// </summary>
        double _lastW;
        double _lastH;
        /// <summary>
        /// Set on each new allocation and cleared by the first queued update that runs.
        /// </summary>
        bool _spacingNeedsUpdate;

        /// <summary>
        /// Raised by the VisualElement class when the Width and/or Height properties are set or changed.
        /// </summary>
        /// <param name="width">The Width of the View after the call to the OnSizeAllocated.</param>
        /// <param name="height">The Height of the View after the call to the OnSizeAllocated.</param>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Early layout passes can report zero or negative sizes, and a repeat of the same size
            // needs no new spacing, so both return after the base call.
            if (width <= 0 || height <= 0 || (width == _lastW && height == _lastH))
                return;
            _lastW = width;
            _lastH = height;
            _spacingNeedsUpdate = true;
            // debounce the layout work
            Device.BeginInvokeOnMainThread(() =>
            {
                // Several allocations can queue an action before any runs. The first to run
                // applies the latest _lastW/_lastH and clears the flag, so the later queued
                // actions do nothing.
                if (_spacingNeedsUpdate)
                {
                    UpdateCellSpacing();
                    _spacingNeedsUpdate = false;
                }
            });
        }
        /// <summary>
        /// Reads _lastW and _lastH, so it is meaningful only after OnSizeAllocated has stored a
        /// positive size.
        /// </summary>
        private void UpdateCellSpacing()
        {
            // scale according to the smaller per cent spacing property with respect to page
            var minPercentDimension = Math.Min(_lastH, _lastW);
            // For example, CellSpacing 2 with an 800x600 allocation gives 2 * 600 / 100 = 12
            // pixels, applied equally to the padding, column spacing and row spacing.
            _absoluteCellSpacing = CellSpacing * minPercentDimension / 100;

            // finally, assigning the calculated cell spacing
            _mainGrid.Padding = new Thickness(_absoluteCellSpacing);
            _mainGrid.ColumnSpacing = _absoluteCellSpacing;
            _mainGrid.RowSpacing = _absoluteCellSpacing;
        }

    }
}
