/*
 * Wraps a CellContainer as a grid element. It tracks the element's position, its cells as
 * CellDescriptor objects ordered by ZIndex, and which descriptor is shown, and raises
 * PropertyChanged for each change. The constructor links the container first, then copies its
 * position, loads the descriptors and shows the first one; later position writes flow back to the
 * container. Adding and removing descriptors renumber the other cells' ZIndex, because list
 * position and ZIndex are used interchangeably, and the top descriptor becomes the displayed one.
 * Dispose releases every descriptor and clears the displayed one on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Matrix.Shared.Models;
using System.ComponentModel;
using Matrix.Shared.Interfaces;

namespace Matrix.Shared.Utility.Descriptors
{
    public class CellContainerDescriptor : IGridElement, INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private int column;
        public int Column
        {
            get
            {
                return column;
            }
            set
            {
                // The early return avoids redundant notifications and writes. Each position setter
                // also pushes the new value to AssociatedCellContainer when one is set.
                if (value == column)
                {
                    return;
                }

                column = value;
                OnPropertyChanged(nameof(Column));
                if (AssociatedCellContainer != null) AssociatedCellContainer.Column = value;
            }
        }

        private int row;
        public int Row
        {
            get
            {
                return row;
            }
            set
            {
                if (value == row)
                {
                    return;
                }

                row = value;
                OnPropertyChanged(nameof(Row));
                if (AssociatedCellContainer != null) AssociatedCellContainer.Row = value;
            }
        }

        private int columnSpan;
        public int ColumnSpan
        {
            get
            {
                return columnSpan;
            }
            set
            {
                if (value == columnSpan)
                {
                    return;
                }

                columnSpan = value;
                OnPropertyChanged(nameof(ColumnSpan));
                if (AssociatedCellContainer != null) AssociatedCellContainer.ColumnSpan = value;
            }
        }

        private int rowSpan;
        public int RowSpan
        {
            get
            {
                return rowSpan;
            }
            set
            {
                if (value == rowSpan)
                {
                    return;
                }

                rowSpan = value;
                OnPropertyChanged(nameof(RowSpan));
                if (AssociatedCellContainer != null) AssociatedCellContainer.RowSpan = value;
            }
        }

        /// <summary>
        /// Last row the element covers, inclusive: Row 2 with RowSpan 3 gives 4. A RowSpan of 0, as
        /// left by the constructor when there is no container, gives Row - 1.
        /// </summary>
        public int OppositeRow
        {
            get
            {
                return Row + RowSpan - 1;
            }
        }

        /// <summary>
        /// Same rule for columns: Column 1 with ColumnSpan 2 gives 2.
        /// </summary>
        public int OppositeColumn
        {
            get
            {
                return Column + ColumnSpan - 1;
            }
        }

        private CellDescriptor displayedCellDescriptor;
        public CellDescriptor DisplayedCellDescriptor
        {
            get
            {
                return displayedCellDescriptor;
            }
            // Only this class sets the value, through SetDisplayedCellDescriptor and Dispose; a
            // value equal under == raises no PropertyChanged.
            private set
            {
                var currentValue = this.displayedCellDescriptor;
                if (value == currentValue)
                {
                    return;
                }

                displayedCellDescriptor = value;
                OnPropertyChanged(nameof(DisplayedCellDescriptor));
            }
        }

        /// <summary>
        /// Null until cells are loaded and again after Dispose; Add and Remove treat a descriptor's
        /// index here as its cell's ZIndex.
        /// </summary>
        public List<CellDescriptor> LoadedCellDescriptors { get; private set; }

        private CellContainer associatedCellContainer;
        public CellContainer AssociatedCellContainer
        {
            get
            {
                return associatedCellContainer;
            }
            private set
            {
                // Matching by ID means a different instance of the same container is ignored and
                // the old reference is kept. Two nulls also match, so clearing an already empty
                // link does nothing.
                if (value == this.associatedCellContainer || value?.ID == associatedCellContainer?.ID)
                {
                    return;
                }

                associatedCellContainer = value;
                OnAssociatedCellContainerChanged();
            }
        }

        /// <summary>
        /// With a null container nothing is initialised: the position stays all zeros, and
        /// LoadedCellDescriptors and DisplayedCellDescriptor stay null.
        /// </summary>
        public CellContainerDescriptor(CellContainer associatedCellContainer)
        {
            if (associatedCellContainer != null)
            {
                // Linked before RefreshPosition so the position setters write back to it; the
                // values written equal its own.
                this.AssociatedCellContainer = associatedCellContainer;
                this.RefreshPosition();
                this.RefreshLoadedCellDescriptors();
                // The ?[0] is enough here: at construction setLoadedCellDescriptors leaves the
                // list either null (no cells) or non-empty, and its first entry holds the lowest
                // ZIndex.
                var firstCellDescriptor = this.LoadedCellDescriptors?[0];
                this.SetDisplayedCellDescriptor(firstCellDescriptor);
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void OnAssociatedCellContainerChanged()
        {

        }

        /// <summary>
        /// A null sequence leaves the list untouched. An empty one clears the existing list in
        /// place, or leaves it null. Otherwise a fresh list replaces it, so holders of the old list
        /// keep the old contents.
        /// </summary>
        private void setLoadedCellDescriptors(IEnumerable<Cell> cells)
        {
            if (cells == null)
            {
                return;
            }

            List<CellDescriptor> tempCellDescriptors = null;
            foreach (var cell in cells)
            {
                if (tempCellDescriptors == null)
                {
                    tempCellDescriptors = new List<CellDescriptor>();
                }

                var cellDescriptor = new CellDescriptor(cell);
                tempCellDescriptors.Add(cellDescriptor);
            }

            if (tempCellDescriptors?.Any() == true)
            {
                LoadedCellDescriptors = new List<CellDescriptor>(tempCellDescriptors);
            }
            else
            {
                LoadedCellDescriptors?.Clear();
            }
        }

        public void RefreshLoadedCellDescriptors()
        {
            // Sorted ascending, so index 0 holds the lowest ZIndex and the last entry the top one;
            // with no container the null sequence keeps the current list.
            var cells = this.AssociatedCellContainer?.Cells.OrderBy(c => c.ZIndex);
            this.setLoadedCellDescriptors(cells);
        }

        public void RefreshPosition()
        {
            if (this.AssociatedCellContainer == null)
            {
                // Without a container the element falls back to a 1x1 cell at the origin.
                this.resetPosition();
            }
            else
            {
                this.SetPosition(
                    this.AssociatedCellContainer.Column,
                    this.AssociatedCellContainer.Row,
                    this.AssociatedCellContainer.ColumnSpan,
                    this.AssociatedCellContainer.RowSpan);
            }
        }

        /// <summary>
        /// Each setter raises its own PropertyChanged, so up to four notifications fire in this
        /// order, only for the values that changed.
        /// </summary>
        public void SetPosition(int column, int row, int columnSpan, int rowSpan)
        {
            this.Column = column;
            this.Row = row;
            this.ColumnSpan = columnSpan;
            this.RowSpan = rowSpan;
        }

        private void resetPosition()
        {
            this.SetPosition(0, 0, 1, 1);
        }

        public void AddCellDescriptor(CellDescriptor cellDescriptor)
        {
            if (LoadedCellDescriptors == null)
            {
                LoadedCellDescriptors = new List<CellDescriptor>();
            }

            // The new cell's ZIndex doubles as its insert position, so it has to lie between 0 and
            // the list count.
            var index = cellDescriptor.AssociatedCell.ZIndex;

            // Every loaded cell at or above that ZIndex moves up one, and ToList takes the matches
            // before any ZIndex changes. Example: loaded ZIndex 0,1,2 and a new cell at 1 leaves
            // 0,2,3; the insert then gives 0,1,2,3 in list order.
            foreach (var item in LoadedCellDescriptors.Where(x => x.AssociatedCell.ZIndex >= index).ToList())
            {
                item.AssociatedCell.ZIndex++;
            }

            // Listeners first see the current top descriptor displayed, then the new one after the
            // insert.
            CellDescriptor newDescriptor = LoadedCellDescriptors.LastOrDefault();
            if (newDescriptor != null)
            {
                this.SetDisplayedCellDescriptor(newDescriptor);
            }

            LoadedCellDescriptors.Insert(index, cellDescriptor);
            this.SetDisplayedCellDescriptor(cellDescriptor);
        }

        public void RemoveCellDescriptor(CellDescriptor cellDescriptor)
        {
            if (cellDescriptor == null)
            {
                return;
            }

            if (LoadedCellDescriptors == null)
            {
                LoadedCellDescriptors = new List<CellDescriptor>();
            }

            // A descriptor not in the list skips the renumbering but still triggers the redisplay
            // below.
            var index = LoadedCellDescriptors.IndexOf(cellDescriptor);
            if (index != -1)
            {
                // Cells above the removed one drop a level: ZIndex 0,1,2,3 with index 1 removed
                // becomes 0,1,2.
                for (int i = LoadedCellDescriptors.Count - 1; i > index; i--)
                {
                    LoadedCellDescriptors[i].AssociatedCell.ZIndex -= 1;
                }
                LoadedCellDescriptors.RemoveAt(index);
            }

            // The top descriptor is shown; if the list is now empty, DisplayedCellDescriptor keeps
            // its previous value.
            CellDescriptor newDescriptor = LoadedCellDescriptors.LastOrDefault();
            if (newDescriptor != null)
            {
                this.SetDisplayedCellDescriptor(newDescriptor);
            }
        }

        public void SetDisplayedCellDescriptor(CellDescriptor cellDescriptor)
        {
            var newDescriptor = cellDescriptor;
            // A null argument never clears the display. It keeps the current descriptor, or, when
            // none is shown, picks the lowest-ZIndex loaded one, which may itself be null.
            if (newDescriptor == null)
            {
                if (DisplayedCellDescriptor != null)
                {
                    return;
                }

                newDescriptor = this.LoadedCellDescriptors?[0];
            }

            this.DisplayedCellDescriptor = newDescriptor;
        }

        /// <summary>
        /// Disposes each loaded descriptor and then the displayed one. The displayed property is
        /// cleared later on the main thread, so its PropertyChanged arrives after Dispose returns.
        /// </summary>
        public void Dispose()
        {
            if (LoadedCellDescriptors != null)
            {
                foreach (var cellDescriptor in LoadedCellDescriptors)
                {
                    cellDescriptor.Dispose();
                }

                this.LoadedCellDescriptors.Clear();
                this.LoadedCellDescriptors = null;
            }

            if (DisplayedCellDescriptor != null)
            {
                DisplayedCellDescriptor.Dispose();
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    this.DisplayedCellDescriptor = null;
                });
            }

            // Setting null last stops later position writes from reaching the container.
            this.AssociatedCellContainer = null;
        }
    }
}
