/*
 * Grid placement contract. Column, row, both spans and a position index are each a settable
 * property with a matching setter method, and there are two SetPosition overloads, one of which
 * also takes the index.
 */
namespace Matrix.View.Controls.CustomGrid.Interfaces
{
    public interface ICustomGridBaseElement
    {
        int Column { get; set; }
        int Row { get; set; }
        int ColumnSpan { get; set; }
        int RowSpan { get; set; }
        int GridPositionIndex { get; set; }

        void SetColumn(int column);
        void SetRow(int row);
        void SetColumnSpan(int columnSpan);
        void SetRowSpan(int rowSpan);
        void SetGridPositionIndex(int gridPositionIndex);
        void SetPosition(int column, int row, int columnSpan, int rowSpan);
        void SetPosition(int column, int row, int columnSpan, int rowSpan, int gridPositionIndex);
    }
}
