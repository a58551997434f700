using Matrix.Shared.Interfaces;
using Matrix.Shared.Utility;
using System.Linq;

using System.ComponentModel.DataAnnotations.Schema;

using Newtonsoft.Json;

namespace Matrix.Shared.Models
{
    /// <summary>
    /// Represents a container for the inside Cells, he has location properties inside grid and Cells
    /// </summary>
    /// <seealso cref="Models.EntityBase" />
    /// <seealso cref="Interfaces.IGridElement" />
    public class CellContainer : EntityBase, IGridElement
    {
        #region ProprietyChanged Fields

        /// <summary>
        /// Grid_ID is the stored key of the owning grid; Grid below holds the loaded object, and a
        /// setter on one never updates the other.
        /// </summary>
        private string _Grid_ID;
        private Grid _Grid;

        private TableSource<Cell> _Cells;
        private int _row;

        private int _column;

        private int _rowSpan;

        private int _columnSpan;

        private int _GridPositionIndex;

        private bool _isSpecial;

        private string _Style_ID;

        private Style _Style;

        #endregion ProprietyChanged Fields

        #region ProprietyChanged Properties
        public string Grid_ID
        {
            get
            {
                return _Grid_ID;
            }
            set
            {
                if (_Grid_ID != value)
                {
                    string old = _Grid_ID;
                    _Grid_ID = value;
                    // Every setter here notifies only on a real change and passes the previous
                    // value, so assigning the same value raises nothing.
                    OnPropertyChanged(old);
                }
            }
        }
        /// <summary>
        /// Gets or sets the grid.
        /// </summary>
        /// <value>
        /// The grid.
        /// </value>
        [JsonIgnore]
        public Grid Grid
        {
            get
            {
                return _Grid;
            }
            set
            {
                if (_Grid != value)
                {
                    var old = Grid;
                    _Grid = value;
                    OnPropertyChanged(old);
                }
            }
        }

        /// <summary>
        /// Gets or sets the cells.
        /// </summary>
        /// <value>
        /// The cells.
        /// </value>
        [JsonIgnore]
        public TableSource<Cell> Cells
        {
            get
            {
                return _Cells;
            }
            set
            {
                if (_Cells != value)
                {
                    var old = _Cells;
                    _Cells = value;

                    // DisplayedCellID follows the first cell of the new collection, so an empty
                    // collection gives null, the same as assigning null.
                    if (value != null)
                    {
                        DisplayedCellID = Cells.FirstOrDefault()?.ID;
                    }
                    else
                        DisplayedCellID = null;

                    // DisplayedCellID is updated before Cells itself notifies, so listeners on
                    // Cells already see the new displayed cell.
                    OnPropertyChanged(old);
                }
            }
        }

        /// <summary>
        /// Gets or sets the row.
        /// </summary>
        /// <value>
        /// The row.
        /// </value>
        public int Row
        {
            get
            {
                return _row;
            }
            set
            {
                if (_row != value)
                {
                    var old = _row;
                    _row = value;
                    OnPropertyChanged(old);
                }
            }
        }

        /// <summary>
        /// Gets or sets the column.
        /// </summary>
        /// <value>
        /// The column.
        /// </value>
        public int Column
        {
            get
            {
                return _column;
            }
            set
            {
                if (_column != value)
                {
                    var old = _column;
                    _column = value;
                    OnPropertyChanged(old);
                }
            }
        }

        /// <summary>
        /// Gets or sets the row span.
        /// </summary>
        /// <value>
        /// The row span.
        /// </value>
        public int RowSpan
        {
            get
            {
                return _rowSpan;
            }
            set
            {
                if (_rowSpan != value)
                {
                    var old = _rowSpan;
                    _rowSpan = value;
                    OnPropertyChanged(old);
                }
            }
        }

        /// <summary>
        /// Gets or sets the column span.
        /// </summary>
        /// <value>
        /// The column span.
        /// </value>
        public int ColumnSpan
        {
            get
            {
                return _columnSpan;
            }
            set
            {
                if (_columnSpan != value)
                {
                    var old = _columnSpan;
                    _columnSpan = value;
                    OnPropertyChanged(old);
                }
            }
        }

        /// <summary>
        /// Last row covered, inclusive: Row 2 with RowSpan 3 gives 4. A RowSpan of 0 gives Row - 1.
        /// </summary>
        public int OppositeRow
        {
            get
            {
                return Row + RowSpan - 1;
            }
        }
        /// <summary>
        /// Last column covered, inclusive: Column 1 with ColumnSpan 2 gives 2.
        /// </summary>
        public int OppositeColumn
        {
            get
            {
                return Column + ColumnSpan - 1;
            }
        }

        /// <summary>
        /// Gets or sets the index of the grid position.
        /// </summary>
        /// <value>
        /// The index of the grid position.
        /// </value>
        public int GridPositionIndex
        {
            get
            {
                return _GridPositionIndex;
            }
            set
            {
                if (_GridPositionIndex != value)
                {
                    var old = _GridPositionIndex;
                    _GridPositionIndex = value;
                    OnPropertyChanged(old);
                }
            }
        }

        /// <summary>
        /// Containers can scan unless this is switched off.
        /// </summary>
        private bool _canScan = true;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="CellContainer"/> can scan.
        /// </summary>
        /// <value>
        ///   <c>true</c> if can scan; otherwise, <c>false</c>.
        /// </value>
        public bool CanScan
        {
            get
            {
                return _canScan;
            }
            set
            {
                if (_canScan != value)
                {
                    bool old = _canScan;
                    _canScan = value;
                    OnPropertyChanged(old);
                }
            }
        }



        /// <summary>
        /// Gets or sets if blocco is Speciale
        /// </summary>
        /// <value>
        ///   <c>true</c> if special; otherwise, <c>false</c>.
        /// </value>
        public bool IsSpecial
        {
            get
            {
                return _isSpecial;
            }
            set
            {
                if (_isSpecial != value)
                {
                    bool old = _isSpecial;
                    _isSpecial = value;
                    OnPropertyChanged(old);
                }
            }
        }

        /// <summary>
        /// New containers start with the Default command type.
        /// </summary>
        private TypeOfCommandToExecute _TypeOfCommand = TypeOfCommandToExecute.Default;

        /// <summary>
        /// Gets or sets the type of command execution
        /// </summary>
        /// <value>
        /// The type of command.
        /// </value>
        public TypeOfCommandToExecute TypeOfCommand
        {
            get
            {
                return _TypeOfCommand;
            }
            set
            {
                if (_TypeOfCommand != value)
                {
                    TypeOfCommandToExecute old = _TypeOfCommand;
                    _TypeOfCommand = value;
                    OnPropertyChanged(old);
                }
            }
        }


        public enum TypeOfCommandToExecute
        {
            Expand, Background_Fill, Read_Content, Default
        };



        public string Style_ID
        {
            get
            {
                return _Style_ID;
            }
            set
            {
                if (_Style_ID != value)
                {
                    string old = _Style_ID;
                    _Style_ID = value;
                    OnPropertyChanged(old);
                }
            }
        }

        /// <summary>
        /// displayedCellID is runtime state derived from Cells and is not stored.
        /// </summary>
        [NotMapped]
        private string displayedCellID;

        [NotMapped]
        public string DisplayedCellID
        {
            get
            {
                return displayedCellID;
            }
            set
            {
                if (displayedCellID != value)
                {
                    string old = displayedCellID;
                    displayedCellID = value;

                    OnPropertyChanged(old);
                }
            }

        }
        #endregion ProprietyChanged Properties


        /// <summary>
        /// Initializes a new instance of the <see cref="CellContainer"/> class.
        /// </summary>
        public CellContainer()
        {
            Init();
        }

        /// <summary>
        /// Runs from the constructor. Assigning the empty Cells collection also leaves
        /// DisplayedCellID null.
        /// </summary>
        private async void Init()
        {

            this.EntityBackgroundColor = "#f2fbf7";
            this.Cells = new TableSource<Cell>();




        }


        #region NotMapped

        /// <summary>
        /// Style and StyleID are separate from the notifying Style_ID and _Style fields and raise
        /// no change notification.
        /// </summary>
        public Style Style { get; set; }

        public string StyleID { get; set; }


        #endregion NotMapped
    }
}
