using System.Linq;
using Matrix.View.Controls.CustomGrid.Interfaces;
using Matrix.View.Controls.CustomGrid.Utilities.Generics;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace Matrix.View.Controls.CustomGrid.ContentControls
{
    /// <summary>
    /// Label used only as a visual area of the grid; it never takes input, so taps fall through to
    /// whatever lies beneath it.
    /// </summary>
    public class CellSingleArea : Xamarin.Forms.Label, ICustomGridBaseElement, ICustomGridElement
    {
        #region Private Fields

        private bool _isCovered = false;
        private int _gridPositionIndex = 0;
        private int _column = 0;
        private int _row = 0;
        private int _columnSpan;
        private int _rowSpan;
        #endregion

        #region Public Propertyes
        /// <summary>
        /// Determines if cell is coverd by a cell parent.
        /// </summary>
        public bool IsCovered
        {
            get => _isCovered;
            private set
            {
                // Equal values return early so no PropertyChanging/PropertyChanged pair is raised
                // for a no-op assignment.
                if (_isCovered == value)
                    return;

                OnPropertyChanging();
                _isCovered = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The grid index
        /// </summary>
        public int GridPositionIndex
        {
            get => _gridPositionIndex;
            set
            {
                if (_gridPositionIndex == value)
                    return;

                OnPropertyChanging();
                _gridPositionIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The column index
        /// </summary>
        public int Column
        {
            get => _column;
            set
            {
                if (_column == value)
                    return;

                OnPropertyChanging();
                _column = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The row index
        /// </summary>
        public int Row
        {
            get => _row;
            set
            {
                if (_row == value)
                    return;

                OnPropertyChanging();
                _row = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The column span of the cell representation
        /// </summary>
        public int ColumnSpan
        {
            get => _columnSpan;
            set
            {
                if (_columnSpan == value)
                    return;

                OnPropertyChanging();
                _columnSpan = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The row span of the cell representation
        /// </summary>
        public int RowSpan
        {
            get => _rowSpan;
            set
            {
                if (_rowSpan == value)
                    return;

                OnPropertyChanging();
                _rowSpan = value;
                OnPropertyChanged();
            }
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
        /// The Xposition available only after the layout cycle
        /// </summary>
        public double OppositeX { get => this.X + this.Width; }

        /// <summary>
        /// Like OppositeX, meaningful only once layout has assigned Y and Height.
        /// </summary>
        public double OppositeY { get => this.Y + this.Height; }

        /// <summary>
        /// Horizontal centre in layout units; X 10 and Width 40 give 30.
        /// </summary>
        public double MiddleX { get => this.OppositeX - (this.Width / 2); }

        public double MiddleY { get => this.OppositeY - (this.Height / 2); }
        #endregion

        #region Constructors and Finalizers
        /// <summary>
        /// Fields start at span 0 until SetColumnSpan/SetRowSpan runs, so EndingColumn and
        /// EndingRow read one less than Column and Row on a fresh instance.
        /// </summary>
        public CellSingleArea()
        {
            this.BackgroundColor = Color.Transparent;
            // Disabled and input-transparent so the area never intercepts the taps meant for
            // cells.
            this.IsEnabled = false;
            this.InputTransparent = true;
            this.VerticalOptions = LayoutOptions.Fill;
            this.HorizontalOptions = LayoutOptions.Fill;
            this.VerticalTextAlignment = TextAlignment.Center;
            this.HorizontalTextAlignment = TextAlignment.Center;
            this.TextColor = Color.Black;

            this.SetAsUncovered();
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Set the column of the cell in the grid
        /// </summary>
        /// <param name="column">The column index</param>
        public void SetColumn(int column)
        {
            // Negative indexes are ignored silently, leaving both the attached Grid value and
            // Column unchanged.
            if (column < 0)
                return;

            // The attached Grid property drives layout, while Column mirrors it for the interface;
            // both must be set together.
            SetValue(Grid.ColumnProperty, column);
            Column = column;
        }
        /// <summary>
        /// Set the row of the cell in the grid
        /// </summary>
        /// <param name="row">The row index</param>
        public void SetRow(int row)
        {
            if (row < 0)
                return;

            SetValue(Grid.RowProperty, row);
            Row = row;
        }

        /// <summary>
        /// Set the column span of the cell in the grif
        /// </summary>
        /// <param name="columnSpan">The span of the cells</param>
        public void SetColumnSpan(int columnSpan)
        {
            // Spans below one are ignored, so a span is always at least one once set.
            if (columnSpan < 1)
                return;

            SetValue(Grid.ColumnSpanProperty, columnSpan);
            ColumnSpan = columnSpan;
        }

        /// <summary>
        /// Set the row span of the cell in the grif
        /// </summary>
        /// <param name="rowSpan">The span of the cells</param>
        public void SetRowSpan(int rowSpan)
        {
            if (rowSpan < 1)
                return;

            SetValue(Grid.RowSpanProperty, rowSpan);
            RowSpan = rowSpan;
        }

        /// <summary>
        /// Set the grid position index property
        /// </summary>
        /// <param name="gridPositionIndex">The position O-base by order from left to right in the grid</param>
        public void SetGridPositionIndex(int gridPositionIndex)
        {
            this.GridPositionIndex = gridPositionIndex;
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
            // Each setter rejects bad input on its own, so an invalid argument leaves only that
            // dimension unchanged.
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
        /// <summary>
        /// Mark the cell area as covered by another area
        /// </summary>
        public void SetAsCovered()
        {
            this.IsCovered = true;
        }

        /// <summary>
        /// Mark cell area as uncovered. It's uncovered by default
        /// </summary>
        public void SetAsUncovered()
        {
            this.IsCovered = false;
        }
        #endregion
    }
}
