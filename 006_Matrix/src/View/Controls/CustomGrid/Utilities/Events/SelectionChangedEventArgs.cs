using Matrix.Shared.Interfaces;
using System;

namespace Matrix.View.Controls.CustomGrid.Utilities.Events
{
    /// <summary>
    /// Either selection may be null, for example when nothing was selected before or the selection
    /// is being cleared.
    /// </summary>
    public class SelectionChangedEventArgs : EventArgs

    {
        /// <summary>
        /// Gets the element that was previously selected.
        /// </summary>
        public virtual object PreviousSelection { get; }

        /// <summary>
        /// Gets the element that is currently selected.
        /// </summary>
        public virtual object CurrentSelection { get; }

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="T:Matrix.View.Controls.CustomGrid.Utilities.Events.SelectionChangedEventArgs" /> class.
        /// </summary>
        /// <param name="previousSelection">The element that was previously selected.</param>
        /// <param name="currentSelection">The element that is currently selected.</param>
        public SelectionChangedEventArgs(object previousSelection, object currentSelection)
        {
            PreviousSelection = previousSelection;
            CurrentSelection = currentSelection;
        }
        #endregion
    }
}
