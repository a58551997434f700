/*
 * Adds read-only values: the ending column and row, plus the opposite-corner and midpoint
 * coordinates.
 */
namespace Matrix.View.Controls.CustomGrid.Interfaces
{
    public interface ICustomGridElement : ICustomGridBaseElement
    {
        int EndingColumn { get; }
        int EndingRow { get; }

        double OppositeX { get;  }
        double OppositeY { get;  }
        double MiddleX { get;  }
        double MiddleY { get;  }
    }
}
