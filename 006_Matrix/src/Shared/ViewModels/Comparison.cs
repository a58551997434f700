/*
 * Nine comparison operators; GreaterThan is 0 and is therefore the default.
 */
using System;

namespace Matrix.Shared.ViewModels
{
    public enum Comparison
    {
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual,
        NotEqual,
        Equal,
        Contains,
        StartsWith,
        EndsWith
    }
}
