/*
 * Four selection modes; None is 0 and is therefore the default.
 */
using System;
namespace Matrix.View.Controls
{
    public enum SelectionMode
    {
        None,
        Single,
        SingleDeselection,
        Multiple,
    }
}
