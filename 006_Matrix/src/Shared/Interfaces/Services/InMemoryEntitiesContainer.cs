/*
 * Holds one in-memory list per entity kind, and the constructor creates each list empty, so a new
 * container never has null lists. Count totals the list sizes as they are now.
 * NumberOfEntitiesScanned is a separate number that callers set and is not derived from the lists.
 */
using Matrix.Shared.Models;
using System.Collections.Generic;

namespace Matrix.Shared.Interfaces.Services
{
    public class InMemoryEntitiesContainer
    {
        /// <summary>
        /// Backs NumberOfEntitiesScanned and starts at zero.
        /// </summary>
        private int numberOfEntitiesScanned;
        public List<User> Users { get; set; }
        public List<StructureSet> StructureSets { get; set; }
        public List<Structure> Structures { get; set; }
        public List<Grid> Grids { get; set; }
        public List<CellContainer> CellContainers { get; set; }
        public List<Cell> Cells { get; set; }
        public List<Content> Contents { get; set; }
        public List<ExecutionPlugin> ExecutionPlugins { get; set; }
        public List<Configuration> Configurations { get; set; }



        public InMemoryEntitiesContainer()
        {
            Users = new List<User>();
            StructureSets = new List<StructureSet>();
            Structures = new List<Structure>();
            Grids = new List<Grid>();
            CellContainers = new List<CellContainer>();
            Cells = new List<Cell>();
            Contents = new List<Content>();
            ExecutionPlugins = new List<ExecutionPlugin>();
            Configurations = new List<Configuration>();
        }

        /// <summary>
        /// The list properties have public setters and may be replaced with null, so each null list
        /// adds zero instead of throwing. Example: 2 users, 3 cells and all other lists empty gives
        /// 5.
        /// </summary>
        public int Count()
        {
            return (Users?.Count ?? 0)
             + (StructureSets?.Count ?? 0)
             + (Structures?.Count ?? 0)
             + (Grids?.Count ?? 0)
             + (CellContainers?.Count ?? 0)
             + (Cells?.Count ?? 0)
             + (Contents?.Count ?? 0)
             + (ExecutionPlugins?.Count ?? 0)
             + (Configurations?.Count ?? 0);
        }

        public int NumberOfEntitiesScanned
        {
            get => numberOfEntitiesScanned;
            set
            {
                // Setting the value it already holds returns here without writing the field.
                if (numberOfEntitiesScanned == value)
                    return;

                numberOfEntitiesScanned = value;
            }
        }
    }
}
