/*
 * Stores a cell's column, row, spans and an index within a custom grid. It can be copied field by
 * field and compared by value.
 */
using System;

namespace Matrix.View.Controls.CustomGrid.Utilities.Generics
{
    /// <summary>
    /// Class that represent a custom cell position into a custom grid. Invariant regardless of cell elements, I'll keep it simple.
    /// </summary>
    public class GridPosition
    {
        public GridPosition()
        {
        }

        /// <summary>
        /// Copies all five values, including Index. A null source throws.
        /// </summary>
        public GridPosition(GridPosition scCurrentGridPosition)
        {
            Column = scCurrentGridPosition.Column;
            Row = scCurrentGridPosition.Row;
            ColumnSpan = scCurrentGridPosition.ColumnSpan;
            RowSpan = scCurrentGridPosition.RowSpan;
            Index = scCurrentGridPosition.Index;
        }

        public GridPosition(int column, int row, int columnSpan, int rowSpan, int index)
        {
            Column = column;
            Row = row;
            ColumnSpan = columnSpan;
            RowSpan = rowSpan;
            Index = index;
        }

        public int Column { get; set; }

        public int Row { get; set; }

        public int ColumnSpan { get; set; }

        public int RowSpan { get; set; }
        public int Index { get; set; }

        /// <summary>
        /// Equality compares column, row and both spans but ignores Index. So (1, 2, 1, 1, index 0)
        /// equals (1, 2, 1, 1, index 5), and any non-GridPosition argument gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj is GridPosition gridPosition)
            {
                if (Column == gridPosition.Column && Row == gridPosition.Row && ColumnSpan == gridPosition.ColumnSpan && RowSpan == gridPosition.RowSpan)
                    return true;

                return false;
            }

            return false;
        }
    }
}
