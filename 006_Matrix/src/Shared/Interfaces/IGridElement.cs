namespace Matrix.Shared.Interfaces
{
    /// <summary>
    /// Cell placement and span within the grid layout.
    /// </summary>
    public interface IGridElement
    {
        int Column { get; set; }

        int Row { get; set; }

        int ColumnSpan { get; set; }

        int RowSpan { get; set; }

        // Useful for CircleCompletion when scanning.
        int OppositeRow { get; }

        // Useful for CircleCompletion when scanning.
        int OppositeColumn { get; }
    }
}
