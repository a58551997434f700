using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Matrix.View.Controls.CustomGrid.Interfaces;
using Matrix.View.Controls.CustomGrid.Utilities.Generics;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace Matrix.View.Controls.CustomGrid.ContentControls
{
    /// <summary>
    /// A selectable grid cell that shows a dashed placeholder until content is set; position is
    /// kept in bindable properties, the attached Grid properties and CurrentGridPosition at once.
    /// </summary>
    public class CustomGridCell : ContentView, ICustomGridElement, ICustomGridBaseElement
    {
        #region Private Fields

        private GridPosition _startingGridPosition;
        private GridPosition _currentGridPosition;
        private Bounds _startingBounds;
        private Bounds _currentBounds;
        private bool _isSelected = false;
        private bool _hasContent = false;

        #endregion

        #region Public Events
        public event EventHandler Selected;
        public event EventHandler Deselected;
        #endregion

        #region Public Propertyes

        /// <summary>
        /// A grid position value that does not change during multiple resizing drafts.
        /// </summary>
        public GridPosition StartingGridPosition
        {
            get => _startingGridPosition;
            set
            {
                if (_startingGridPosition == value)
                    return;

                OnPropertyChanging();
                _startingGridPosition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A grid position instance used during a single resizing operation.
        /// This should be completely fungible in ogni caso bisogna garantire che ci siano i riferimenti in grassa
        /// </summary>
        public GridPosition CurrentGridPosition
        {
            get => _currentGridPosition;
            set
            {
                if (_currentGridPosition == value)
                    return;

                OnPropertyChanging();
                _currentGridPosition = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The grid index (bindable property)
        /// </summary>
        public int GridPositionIndex
        {
            get { return (int)GetValue(GridPositionIndexProperty); }
            set { SetValue(GridPositionIndexProperty, value); }
        }

        /// <summary>
        /// The column index (bindable property)
        /// </summary>
        public int Column
        {
            get { return (int)GetValue(ColumnProperty); }
            set { SetValue(ColumnProperty, value); }
        }

        /// <summary>
        /// The row index (bindable property)
        /// </summary>
        public int Row
        {
            get { return (int)GetValue(RowProperty); }
            set { SetValue(RowProperty, value); }
        }

        /// <summary>
        /// The column span of the cell representation (bindable property)
        /// </summary>
        public int ColumnSpan
        {
            get { return (int)GetValue(ColumnSpanProperty); }
            set { SetValue(ColumnSpanProperty, value); }
        }

        /// <summary>
        /// The row span of the cell representation (bindable property)
        /// </summary>
        public int RowSpan
        {
            get { return (int)GetValue(RowSpanProperty); }
            set { SetValue(RowSpanProperty, value); }
        }
        /// <summary>
        /// The ending Column
        /// </summary>
        public int EndingColumn { get => Column + (ColumnSpan - 1); }

        /// <summary>
        /// The ending Row
        /// </summary>
        public int EndingRow { get => Row + (RowSpan - 1); }

        /// <summary>
        /// Definisce l'elenco delle label che da un punto di vista visivo fanno parte di questa cella pur
        /// non avendo alcun content. I content sono possibili soltanto nella corner della cella
        /// </summary>
        public List<CellSingleArea> InitialLinkedAreas
        {
            get => this._initialLinkedAreas;
            set
            {
                if (this._initialLinkedAreas == value)
                    return;

                this.OnPropertyChanging("LinkedAreas");
                this._initialLinkedAreas = value;
                this.OnPropertyChanged("LinkedAreas");
            }
        }

        /// <summary>
        /// Il numero totale delle cellule impegnate (Area della cella)
        /// </summary>
        public int TotalOccupatedAreas { get => RowSpan * ColumnSpan; }

        /// <summary>
        /// The Xposition available only after the layout cycle
        /// </summary>
        public double OppositeX { get => this.X + this.Width; }

        public double OppositeY { get => this.Y + this.Height; }

        /// <summary>
        /// Valid only after layout; X 0 and Width 100 give 50.
        /// </summary>
        public double MiddleX { get => this.OppositeX - (this.Width / 2); }

        public double MiddleY { get => this.OppositeY - (this.Height / 2); }

        /// <summary>
        /// The cell startng dimesnion in pixel
        /// </summary>
        public Bounds StartingBounds
        {
            get => _startingBounds;
            private set
            {
                if (_startingBounds == value)
                    return;

                OnPropertyChanging();
                _startingBounds = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The current pixel bounds
        /// </summary>
        public Bounds CurrentBounds
        {
            get => _currentBounds;

            set
            {
                if (_currentBounds == value)
                    return;

                OnPropertyChanging();
                _currentBounds = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Determina se la cella è stata selezionata per una azione di resize oppure Drag
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Se è lo stesso valore non faccio nulla per evitare lo stack 
                // overflow e l'inutile esecuzione
                if (value == _isSelected)
                    return;

                OnPropertyChanging();
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Determines if cell has contents
        /// </summary>
        public bool HasContent
        {
            get => _hasContent;
            set
            {
                if (value == _hasContent)
                    return;

                OnPropertyChanging();
                _hasContent = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// A TapGestureRecognizer to use for cell selection/suppression
        /// </summary>
        TapGestureRecognizer _selectionTapGesture { get; set; }
        #endregion
        #region Private Fields

        private List<CellSingleArea> _initialLinkedAreas = new List<CellSingleArea>(); // Definisce l'elenco delle label che da un punto di vista visivo fanno parte di questa cella pur non avendo alcun content. I content sono possibili soltanto nella corner della cella

        #endregion

        /// <summary>
        /// The base grid's column and row definitions this cell starts in.
        /// </summary>
        public ColumnDefinition ColumnDefinition { get; set; }
        public RowDefinition RowDefinition { get; set; }

        #region Constructors and Finalizers

        public CustomGridCell()
        {
            // Init the tapgesture recognizer
            this._selectionTapGesture = new TapGestureRecognizer() { NumberOfTapsRequired = 1 };
            this._selectionTapGesture.Tapped += this.SelectionTapGesture_Tapped;
            this.GestureRecognizers.Add(this._selectionTapGesture);

            // Preliminary definition to avoid null error reference after GridPosition copy
            this.CurrentGridPosition = new GridPosition();
            // Placeholder is built last, once the gesture and position object exist.
            this.SetCellAsPlaceholder();
        }

        #endregion

        #region Private and Internal Methods
        private void SelectionTapGesture_Tapped(object sender, EventArgs e)
        {
            // Passes null event args; handlers must not rely on them.
            if (this.Selected != null)
                this.Selected(this, null);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Set the column of the cell in the grid
        /// </summary>
        /// <param name="column">The column index</param>
        public void SetColumn(int column)
        {
            if (column < 0)
                return;

            // Grid.SetColumn updates layout; Column then raises ColumnProperty's change callback,
            // which calls SetColumn again, and the recursion ends only because the attached value
            // and Column are already equal on the second pass.
            Grid.SetColumn(this, column);
            this.Column = column;
            // Keeps CurrentGridPosition in step with the bindable property; this assumes
            // CurrentGridPosition is not null.
            this.CurrentGridPosition.Column = column;
        }
        /// <summary>
        /// Set the row of the cell in the grid
        /// </summary>
        /// <param name="row">The row index</param>
        public void SetRow(int row)
        {
            if (row < 0)
                return;

            Grid.SetRow(this, row);
            this.Row = row;
            this.CurrentGridPosition.Row = row;
        }

        /// <summary>
        /// Set the column span of the cell in the grif
        /// </summary>
        /// <param name="columnSpan">The span of the cells</param>
        public void SetColumnSpan(int columnSpan)
        {
            // Spans below one are ignored in all three places, so a span is at least one once set.
            if (columnSpan < 1)
                return;

            Grid.SetColumnSpan(this, columnSpan);
            this.ColumnSpan = columnSpan;
            this.CurrentGridPosition.ColumnSpan = columnSpan;
        }

        /// <summary>
        /// Set the row span of the cell in the grif
        /// </summary>
        /// <param name="rowSpan">The span of the cells</param>
        public void SetRowSpan(int rowSpan)
        {
            if (rowSpan < 1)
                return;

            Grid.SetRowSpan(this, rowSpan);
            this.RowSpan = rowSpan;
            this.CurrentGridPosition.RowSpan = rowSpan;
        }

        /// <summary>
        /// Set the grid position index property
        /// </summary>
        /// <param name="gridPositionIndex">The position O-base by order from left to right in the grid</param>
        public void SetGridPositionIndex(int gridPositionIndex)
        {
            this.GridPositionIndex = gridPositionIndex;
            this.CurrentGridPosition.Index = gridPositionIndex;
        }
        /// <summary>
        /// Imposta contemporaneamente tutte e quattro le dimensioni di posizione
        /// </summary>
        /// <param name="column"></param>
        /// <param name="row"></param>
        /// <param name="columnSpan"></param>
        /// <param name="rowSpan"></param>
        public void SetPosition(int column, int row, int columnSpan, int rowSpan)
        {
            this.SetColumn(column);
            this.SetRow(row);
            this.SetColumnSpan(columnSpan);
            this.SetRowSpan(rowSpan);
        }

        /// <summary>
        /// Imposta contemporaneamente tutte e quattro le dimensioni di posizione
        /// </summary>
        /// <param name="column"></param>
        /// <param name="row"></param>
        /// <param name="columnSpan"></param>
        /// <param name="rowSpan"></param>
        public void SetPosition(int column, int row, int columnSpan, int rowSpan, int gridPositionIndex)
        {
            this.SetColumn(column);
            this.SetRow(row);
            this.SetColumnSpan(columnSpan);
            this.SetRowSpan(rowSpan);
            this.SetGridPositionIndex(gridPositionIndex);
        }

        public void SetStartingGridPosition(GridPosition gridPosition)
        {
            this.StartingGridPosition = gridPosition;
        }

        public void SetStartingBounds(Bounds bounds)
        {
            this.StartingBounds = bounds;
        }
        #endregion

        /// <summary>
        /// Pulisce la cella dal suo contenuto e la reimposta come placehoder iniziale
        /// </summary>
        public void ClearContent()
        {
            this.SetCellAsPlaceholder();
            this.HasContent = false;
        }

        /// <summary>
        /// Set Cell as placeholder
        /// </summary>
        void SetCellAsPlaceholder()
        {
            // Clearing Content before rebuilding drops any real content the cell held.
            this.Content = null;
            this.HasContent = false;

            // Gray dashed rounded outline marks the cell as empty.
            Xamarin.Forms.Shapes.Rectangle rectangle = new Xamarin.Forms.Shapes.Rectangle
            {
                Fill = Brush.Transparent,
                Stroke = Brush.Gray,
                StrokeThickness = 2,
                StrokeDashArray = new DoubleCollection { 1, 1 },
                StrokeDashOffset = 6,
                RadiusX = 3,
                RadiusY = 3,
            };

            Grid grid = new Grid();
            grid.Children.Add(rectangle);
            this.Content = grid;
        }

        /// <summary>
        /// Rimuove il contenuto della caella e
        ///     - blocca la selezione
        ///     - imposta nuovamente il baclground come trasparente
        /// </summary>
        public void RemoveContent()
        {
            this.SetCellAsPlaceholder();
        }

        #region BindableProperty Definition
        public static readonly BindableProperty GridPositionIndexProperty =
        BindableProperty.Create("GridPositionIndex", typeof(int), typeof(CustomGridCell), 0, propertyChanged:
                (bindable, value, newValue) =>
                {
                    // The callback only casts; changing GridPositionIndex has no side effect
                    // beyond storage.
                    var _this = (CustomGridCell)bindable;
                });
        /// <summary>
        /// Binding Column reruns SetColumn, so bound values also reach the Grid layout and
        /// CurrentGridPosition.
        /// </summary>
        public static readonly BindableProperty ColumnProperty =
        BindableProperty.Create("Column", typeof(int), typeof(CustomGridCell), 0, propertyChanged: (bindable, value, newValue) => ((CustomGridCell)bindable).SetColumn((int)newValue));

        public static readonly BindableProperty RowProperty =
        BindableProperty.Create("Row", typeof(int), typeof(CustomGridCell), 0, propertyChanged: (bindable, value, newValue) => ((CustomGridCell)bindable).SetRow((int)newValue));

        /// <summary>
        /// Default span is one, so an unbound cell covers a single grid cell.
        /// </summary>
        public static readonly BindableProperty ColumnSpanProperty =
        BindableProperty.Create("ColumnSpan", typeof(int), typeof(CustomGridCell), 1, propertyChanged: (bindable, value, newValue) => ((CustomGridCell)bindable).SetColumnSpan((int)newValue));

        public static readonly BindableProperty RowSpanProperty =
        BindableProperty.Create("RowSpan", typeof(int), typeof(CustomGridCell), 1, propertyChanged: (bindable, value, newValue) => ((CustomGridCell)bindable).SetRowSpan((int)newValue));
        #endregion
    }
}
