/*
 * UndoRedoManager keeps a linear history of StateSnapshot entries and a cursor, currentStateIndex,
 * pointing into it. SaveState cuts off any redo branch beyond the cursor, appends the new snapshot
 * and advances the cursor. Undo and Redo only move the cursor and return the entry it lands on.
 * The savingEnabled flag is only stored and reported; SaveState itself never reads it.
 * ColumnsRowsChange bundles an editing status with lists of changed column and row indexes.
 * Several methods swallow exceptions and return null or false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Matrix.Services
{
    /// <summary>
    /// The constructor replaces the initialised lists with the caller's own list references, so
    /// later changes to those lists show up here.
    /// </summary>
    public class ColumnsRowsChange
    {

        public Shared.Enums.EntityEditingStatus status;
        public List<int> changedColumnsIndexes = new List<int>();
        public List<int> changedRowsIndexes = new List<int>();
        public ColumnsRowsChange(Shared.Enums.EntityEditingStatus status, List<int> changedColumnsIndexes, List<int> changedRowsIndexes)
        {
            this.changedColumnsIndexes = changedColumnsIndexes;
            this.changedRowsIndexes = changedRowsIndexes;
            this.status = status;
        }
    }

    public class UndoRedoManager
    {
        private List<StateSnapshot> snapshots = new List<StateSnapshot>();
        /// <summary>
        /// -1 means the history is empty. Otherwise it is the position in snapshots of the current
        /// state.
        /// </summary>
        private int currentStateIndex = -1;
        private bool savingEnabled = true;

        public StateSnapshot SaveState(int cellContainerIndex,
            int cellIndex,
            int contentIndex,
            int configurationIndex,
            int executionPluginIndex,
            int cellDescriptorIndex,
            int cellContainerDescriptorIndex,
            int columnsRowsIndex,
            int gridPropertiesIndex,
            uint saveVersion)
        {
            try
            {
                // For example, with 5 snapshots and the cursor at 2 after two undos,
                // RemoveRange(3, 2) drops entries 3 and 4. The new save then lands at index 3 and
                // the cursor becomes 3.
                if (currentStateIndex < snapshots.Count - 1)
                {
                    // This will remove all snapshots after the current index
                    snapshots.RemoveRange(currentStateIndex + 1, snapshots.Count - currentStateIndex - 1);
                }

                StateSnapshot snapshotToSave = new StateSnapshot(cellContainerIndex,
                    cellIndex,
                    contentIndex,
                    configurationIndex,
                    executionPluginIndex,
                    cellDescriptorIndex,
                    cellContainerDescriptorIndex,
                    columnsRowsIndex,
                    gridPropertiesIndex,
                    saveVersion);

                snapshots.Add(snapshotToSave);

                currentStateIndex++;

                return snapshotToSave;
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// This is the only lookup keyed on SaveVersion, because Equals ignores it. It returns the
        /// earliest entry in history order with that version, or null if there is none.
        /// </summary>
        public StateSnapshot GetFirstSnapshotWithVersion(uint version)
        {
            return snapshots.Where(x => x.SaveVersion == version).FirstOrDefault();
        }

        public void EnableSaving(bool mode)
        {
            savingEnabled = mode;
        }

        /// <summary>
        /// Callers must check this themselves, since SaveState records regardless of the flag.
        /// </summary>
        public bool isSavingEnabled()
        {
            return savingEnabled;
        }

        public void RemoveLatestSnapshot()
        {
            // The cursor is decremented unconditionally. On an empty history Last() throws
            // InvalidOperationException.
            snapshots.Remove(snapshots.Last());
            currentStateIndex -= 1;
        }

        public StateSnapshot GetLastSnapshot()
        {
            try
            {
                return snapshots.LastOrDefault();
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        /// <summary>
        /// Cursor 0 is the first saved entry, not RootSnapshot. Undo from here returns RootSnapshot
        /// without moving the cursor.
        /// </summary>
        public bool isAtRootState()
        {
            return currentStateIndex == 0;
        }

        public bool hasOnlyRootState()
        {
            return snapshots.Count == 1;
        }

        /// <summary>
        /// An empty history counts as true. The comparison uses Equals, so a snapshot with matching
        /// indexes but a different version still matches.
        /// </summary>
        public bool isThisLastSnapshot(StateSnapshot snapshot)
        {
            try
            {
                if (GetLastSnapshot() == null)
                {
                    return true;
                }

                return GetLastSnapshot().Equals(snapshot);
            }
            catch (Exception ex)
            {

            }
            return false;
        }

        public bool AtLatestSavestate()
        {
            if (currentStateIndex == snapshots.Count - 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Positions come from the first Equals match, so duplicate index sets resolve to their
        /// earliest entry. If either snapshot is absent, the result is false.
        /// </summary>
        public bool IsFirstSnapshotLater(StateSnapshot first, StateSnapshot second)
        {
            try
            {
                int firstIndex = snapshots.FindIndex(0, match: snapshot => snapshot.Equals(first));
                int secondIndex = snapshots.FindIndex(0, match: snapshot => snapshot.Equals(second));

                if (firstIndex == -1 || secondIndex == -1)
                {
                    return false;
                }

                return firstIndex > secondIndex;
            }
            catch (Exception ex)
            {

            }
            return false;
        }

        /// <summary>
        /// For example, a cursor of 3 becomes 2 and snapshots[2] is returned. At 0 the cursor stays
        /// put, so repeated undos keep returning a fresh RootSnapshot. With an empty history (-1)
        /// the result is null.
        /// </summary>
        public StateSnapshot Undo()
        {
            try
            {
                if (currentStateIndex > 0)
                {
                    currentStateIndex--;

                    return snapshots[currentStateIndex];
                }
                else if (currentStateIndex == 0)
                {
                    return StateSnapshot.RootSnapshot();
                }

                return null;
            }
            catch (Exception ex)
            {

            }

            return null;
        }

        /// <summary>
        /// At the newest entry this returns null and leaves the cursor unchanged.
        /// </summary>
        public StateSnapshot Redo()
        {
            try
            {
                if (currentStateIndex < snapshots.Count - 1)
                {
                    currentStateIndex++;

                    return snapshots[currentStateIndex];
                }

                return null;
            }
            catch (Exception ex)
            {

            }
            return null;
        }

        public void ClearHistory()
        {
            try
            {
                snapshots.Clear();
                // Resetting to -1 makes the next SaveState land at index 0.
                currentStateIndex = -1;
            }
            catch (Exception ex)
            {

            }
        }
    }
}
