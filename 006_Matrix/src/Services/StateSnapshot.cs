/*
 * StateSnapshot is a fixed record of nine int indexes plus a save version, set only through the
 * constructor. Equals compares the nine indexes and ignores SaveVersion, so two snapshots from
 * different saves with the same indexes count as equal. Clone rebuilds a snapshot from all ten
 * values, including the version, and RootSnapshot produces the value with every index at -1 and
 * version 0.
 */
using System;

namespace Matrix.Services
{
    public class StateSnapshot
    {
        public int CellContainerIndex { get; private set; }
        public int CellIndex { get; private set; }
        public int ContentIndex { get; private set; }
        public int ConfigurationIndex { get; private set; }
        public int ExecutionPluginIndex { get; private set; }
        public int CellDescriptorIndex { get; private set; }
        public int CellContainerDescriptorIndex { get; private set; }
        public int ColumnsRowsIndex { get; private set; }
        public int GridPropertiesIndex { get; private set; }
        public uint SaveVersion { get; private set; }

        public StateSnapshot(int cellContainerIndex, 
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
            this.CellContainerIndex = cellContainerIndex;
            this.CellIndex = cellIndex;
            this.ContentIndex = contentIndex;
            this.ConfigurationIndex = configurationIndex;
            this.ExecutionPluginIndex = executionPluginIndex;
            this.CellDescriptorIndex = cellDescriptorIndex;
            this.CellContainerDescriptorIndex = cellContainerDescriptorIndex;
            this.ColumnsRowsIndex = columnsRowsIndex;
            this.SaveVersion = saveVersion;
            this.GridPropertiesIndex = gridPropertiesIndex;
        }

        public override bool Equals(object obj)
        {
            try
            {
                // The exact type check means a derived-type instance never equals a StateSnapshot,
                // even when all its indexes match.
                if(obj == null || obj.GetType() != this.GetType())
                {
                    return false;
                }

                StateSnapshot snap = (StateSnapshot)obj;

                // SaveVersion is not compared here. For example, snapshots with every index 3 and
                // versions 1 and 2 are equal, which affects the Equals-based lookups in
                // UndoRedoManager.
                if (CellContainerIndex == snap.CellContainerIndex &&
                    CellIndex == snap.CellIndex &&
                    ContentIndex == snap.ContentIndex &&
                    ConfigurationIndex == snap.ConfigurationIndex &&
                    ExecutionPluginIndex == snap.ExecutionPluginIndex &&
                    CellContainerDescriptorIndex == snap.CellContainerDescriptorIndex &&
                    CellDescriptorIndex == snap.CellDescriptorIndex &&
                    ColumnsRowsIndex == snap.ColumnsRowsIndex &&
                    GridPropertiesIndex == snap.GridPropertiesIndex)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {

            }
            // Reached when any one of the nine indexes differs.
            return false;
        }

        public StateSnapshot Clone()
        {
            return new StateSnapshot(this.CellContainerIndex,
                this.CellIndex,
                this.ContentIndex,
                this.ConfigurationIndex,
                this.ExecutionPluginIndex,
                this.CellDescriptorIndex,
                this.CellContainerDescriptorIndex,
                this.ColumnsRowsIndex,
                this.GridPropertiesIndex,
                this.SaveVersion);
        }

        /// <summary>
        /// Every index is -1 and the version is 0. UndoRedoManager.Undo hands this back when the
        /// cursor is already at the first saved entry.
        /// </summary>
        public static StateSnapshot RootSnapshot()
        {
            return new StateSnapshot(-1, -1, -1, -1, -1, -1, -1, -1, -1, 0);
        }
    }
}
