/*
 * Moves the app's view between structure sets, grids and cells as a JumpConfiguration directs, by
 * raising static events for subscribers rather than changing views itself. Execute checks the
 * current configuration and passes it to RunConfig. RunConfig either performs the navigation
 * chosen by JumpInfo.JumpType or, for action work items, a history action such as going home or
 * back. Positions live in static state shared by every instance: _currentIndex for stepping
 * through the current cell container, BrowseIndexTracker for per-container browse positions, and
 * two stacks of earlier grid and structure set ids. Init creates these collections and should
 * precede RunConfig, because the browse and history paths use them without null checks.
 */
using Autofac;
using Matrix.DataAccess;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Matrix.Shared.Plugins.Jump
{
    [IstanceType(PluginIstanceType.Multiple, "Matrix.Shared.Plugins.Jump.JumpConfiguration")]
    public class JumpPlugin : PluginBase
    {
        /// <summary>
        /// Condition to jump from one cell to another one.
        /// </summary>
        /// <param name="cellID">Identifycator of the source cell.</param>
        public static event EventHandler<string> CellChanging;

        /// <summary>
        /// Condition to jump from one grid to another one.
        /// </summary>
        /// <param name="gridID">Identifycator of the source grid.</param>
        public static event EventHandler<string> GridChanging;

        /// <summary>
        /// Condition to jump from one structure set to another one.
        /// </summary>
        /// <param name="structureSetID">Identifycator of the source structure set.</param>
        public static event EventHandler<string> StructureSetChanging;

        /// <summary>
        /// Raised by the browse jumps with a two-element array: the cell container id first, then
        /// the id of the cell to show in it.
        /// </summary>
        public static event EventHandler<string[]> BrowseCellChanging;

        IGenericRepository<StructureSet> structureSetRepository;
        IGenericRepository<Structure> structureRepository;
        IGenericRepository<Grid> gridRepository;
        IGenericRepository<CellContainer> cellContainerRepository;
        IGenericRepository<Cell> cellRepository;

        public JumpConfiguration JumpConfig { get; set; }

        /// <summary>
        /// Position of the current cell within the current container's cells sorted by ZIndex. It
        /// is static, so it is shared by all instances and keeps its value between runs. If there
        /// is no current cell container when RunConfig runs, the previous value is reused.
        /// </summary>
        private static int _currentIndex { get; set; }

        /// <summary>
        /// Maps a cell container id to the ZIndex-ordered position last browsed to in that
        /// container. OnGridChanging and OnStructureSetChanging replace it with an empty
        /// dictionary, so browse positions only last while the grid and structure set stay the
        /// same.
        /// </summary>
        public static Dictionary<string, int> BrowseIndexTracker { get; set; }
        public static Stack<string> JumpToGridTracker { get; set; }
        public static Stack<string> JumpToStructureSetTracker { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public JumpPlugin()
        {
            // Repositories are resolved from the application's Autofac container, so that
            // container must be built before any JumpPlugin is created.
            structureSetRepository = App.Container.Resolve<IGenericRepository<StructureSet>>();
            structureRepository = App.Container.Resolve<IGenericRepository<Structure>>();
            gridRepository = App.Container.Resolve<IGenericRepository<Grid>>();
            cellContainerRepository = App.Container.Resolve<IGenericRepository<CellContainer>>();
            cellRepository = App.Container.Resolve<IGenericRepository<Cell>>();
        }

        /// <summary>
        /// Execute the jump plugin.
        /// </summary>
        /// <param name="parameters">Jump plugin parameters.</param>
        /// <returns>There is no return value.</returns>
        public async override Task Execute(object parameters)
        {
            // Any exception from the configuration check or from RunConfig is discarded here, so a
            // failed jump gives the caller no signal. Errors that RunConfig catches itself are
            // shown as alerts instead.
            try
            {
                //Check input parameters.
                if (CanRunConfig(parameters, "JumpConfiguration") && CurrentConfiguration != null && CurrentConfiguration is JumpConfiguration)
                    await RunConfig((JumpConfiguration)CurrentConfiguration);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Plugin init implementation.
        /// </summary>
        public override void Init()
        {
            // The null-coalescing assignments keep collections already created by an earlier
            // instance, because they are static; a second Init does not erase shared history or
            // browse positions.
            BrowseIndexTracker = BrowseIndexTracker ?? new Dictionary<string, int>();
            JumpToGridTracker = JumpToGridTracker ?? new Stack<string>();
            JumpToStructureSetTracker = JumpToStructureSetTracker ?? new Stack<string>();

            base.Init();
        }

        #region mnahgement of external actions
        bool CanDeleteJump(object item)
        {
            return item is not null;
        }

        #endregion management of external actions

        /// <summary>
        /// Raise event to change the cell.
        /// </summary>
        /// <param name="cellID"></param>
        protected void OnCellChanging(string cellID)
        {
            CellChanging?.Invoke(this, cellID);
        }

        /// <summary>
        /// Raise event to change the grid.
        /// </summary>
        /// <param name="gridID"></param>
        protected void OnGridChanging(string gridID)
        {
            // The browse positions are reset before the event is raised, so handlers already see
            // an empty tracker.
            BrowseIndexTracker = new Dictionary<string, int>();
            GridChanging?.Invoke(this, gridID);
        }

        /// <summary>
        /// Raise event to change the structure set.
        /// </summary>
        /// <param name="structureSetID"></param>
        protected void OnStructureSetChanging(string structureSetID)
        {
            BrowseIndexTracker = new Dictionary<string, int>();
            StructureSetChanging?.Invoke(this, structureSetID);
        }

        protected void OnBrowseCellChanging(string cellContainerID, string cellID)
        {
            string[] value = new string[] { cellContainerID, cellID };
            BrowseCellChanging?.Invoke(this, value);
        }

        /// <summary>
        /// Execute the jump.
        /// </summary>
        /// <param name="jumpConfiguration"></param>
        /// <returns></returns>
        public async Task RunConfig(JumpConfiguration jumpConfiguration)
        {

            // A null PluginWorkItemData also takes this branch, because null does not equal
            // Action; only action work items reach the history switch below.
            if (jumpConfiguration.PluginWorkItemData?.WorkItemType != PluginWorkItem.WorkItemTypeEnum.Action)
            {
                try
                {
                    //get current container cells order by ZIndex and index of current cell
                    var currCellsContainer = CurrentStateService.CurrentCellContainer?.Cells.OrderBy(i => i.ZIndex).ToList();

                    // When CurrentCell is not among the container's cells, IndexOf yields -1, so
                    // ToNextCard will then move to the cell at position 0.
                    if (CurrentStateService.CurrentCellContainer != null)
                        if (CurrentStateService.CurrentCell != null)
                            _currentIndex = currCellsContainer.IndexOf(CurrentStateService.CurrentCell);
                        else
                        {
                            // This takes the first cell in the container's own order and finds its
                            // position in the ZIndex-sorted list, so the result is not necessarily
                            // 0. An empty container gives FirstOrDefault null, and IndexOf then
                            // returns -1.
                            var firstCell = CurrentStateService.CurrentCellContainer?.Cells;

                            if (firstCell != null)
                                _currentIndex = currCellsContainer
                                    .IndexOf(firstCell.FirstOrDefault());
                        }

                    //Create a case for each jumpConfiguration.JumpInfo.JumpType
                    switch (jumpConfiguration.JumpInfo.JumpType)
                    {
                        case JumpType.None:
                            break;

                        case JumpType.Browse:
                            try
                            {
                                if (jumpConfiguration.JumpInfo.BrowseNext)
                                {
                                    var targetContainersId = jumpConfiguration.JumpInfo.BrowseToNextContainersList;
                                    // Containers seen for the first time are seeded at position 0,
                                    // so the first browse in a container moves to its second cell,
                                    // not its first.
                                    targetContainersId.ForEach(id =>
                                    {
                                        if (!BrowseIndexTracker.ContainsKey(id))
                                            UpdateIndexTracker(id, 0);
                                    });

                                    for (int i = 0; i <= targetContainersId.Count - 1; i++)
                                    {
                                        //get cell container collection and current cell index
                                        CellContainer targetContainer = await cellContainerRepository.GetByIdAsync(targetContainersId[i]);
                                        if (targetContainer == null)
                                        {
                                            await MainPage.DisplayAlert("Error", "Cell not found", "Ok");

                                            continue;
                                        }
                                        IEnumerable<Cell> targetCell = await cellRepository.SearchAsync(x => x.CellContainer_ID == targetContainer.ID);
                                        var targetCells = targetCell.OrderBy(i => i.ZIndex).ToList();
                                        int indexC = GetCurrentCellIndex(targetContainer.ID);
                                        // With 3 cells and a tracked index of 2, 2 >= 2 holds, so
                                        // the last cell has been reached. The jump wraps to the
                                        // cell at position 0 only when Reverse is set; otherwise
                                        // nothing happens and the index stays at 2. An empty
                                        // container also lands here, since 0 >= -1, and with
                                        // Reverse set ElementAt(0) throws into the catch below.
                                        if (indexC >= (targetCells.Count - 1))
                                        {
                                            //if invert then set index zero
                                            if (jumpConfiguration.JumpInfo.Reverse)
                                            {
                                                var last = targetCells.ElementAt(0);
                                                OnBrowseCellChanging(targetContainer.ID, last.ID);
                                                UpdateIndexTracker(targetContainer.ID, 0);
                                            }
                                        }
                                        else
                                        {
                                            // With 3 cells and a tracked index of 0, the index
                                            // becomes 1, and the cell at position 1 is shown and
                                            // recorded for the next run.
                                            indexC++;
                                            var next = targetCells.ElementAt(indexC);
                                            OnBrowseCellChanging(targetContainer.ID, next.ID);
                                            UpdateIndexTracker(targetContainer.ID, indexC);
                                        }
                                    }
                                }
                                else
                                {
                                    //create a Dictionary <cardContainerId, startCardId> and set new cell to last search
                                    var targetCellsId = jumpConfiguration.JumpInfo.BrowseDictionary;
                                    // Each entry pairs a container id with the cell to open in it.
                                    // Recording that cell's sorted position lets a later
                                    // BrowseNext continue from it instead of from the start.
                                    foreach (KeyValuePair<string, string> entry in targetCellsId)
                                    {
                                        //get cell container collection and current cell index
                                        var cardContainerId = entry.Key;
                                        var cardId = entry.Value;
                                        CellContainer targetContainer = await cellContainerRepository.GetByIdAsync(cardContainerId);
                                        if (targetContainer == null)
                                        {
                                            await MainPage.DisplayAlert("Error", "Cell not found", "Ok");
                                            continue;
                                        }
                                        IEnumerable<Cell> targetCell = await cellRepository.SearchAsync(x => x.CellContainer_ID == targetContainer.ID);
                                        var targetCells = targetCell.OrderBy(i => i.ZIndex).ToList();

                                        // The position is taken in the same ZIndex order that
                                        // BrowseNext uses, so both modes agree on what "next"
                                        // means.
                                        int indexC = targetCells.FindIndex(x => x.ID == cardId);
                                        if (indexC == -1)
                                        {
                                            await MainPage.DisplayAlert("Error", "Cell not found", "Ok");
                                            continue;
                                        }
                                        OnBrowseCellChanging(cardContainerId, cardId);
                                        UpdateIndexTracker(entry.Key, indexC);
                                    }
                                }
                            }
                            catch (Exception exep)
                            {
                                // Failures anywhere in the browse case are reported in an alert
                                // here and do not reach the outer handler; any containers left in
                                // the loop are skipped.
                                ExtensionCommand.Call(Commands.DisplayAlert, $"ATTENZIONE:\n{exep.Message}", null, null, new string[] { "OK" });
                            }
                            break;

                        case JumpType.ToStructure:
                            // The target id is read by a fixed key. If the lookup throws, the
                            // outer catch reports it in an alert.
                            var structureSetID = jumpConfiguration.JumpInfo.TargetIdsList["StructureSet"];
                            OnStructureSetChanging(structureSetID);
                            break;

                        case JumpType.ToGrid:
                            var gridID = jumpConfiguration.JumpInfo.TargetIdsList["Grid"];
                            OnGridChanging(gridID);
                            break;

                        case JumpType.ToCard:
                            var cellID = jumpConfiguration.JumpInfo.TargetIdsList["Card"];
                            OnCellChanging(cellID);
                            break;

                        // Moves only when Reverse is set and wraps round. With 4 cells at index 3,
                        // the index becomes 4, which is greater than 3, so it returns to 0.
                        // Without Reverse this case does nothing.
                        case JumpType.ToNextCardWithReverse:
                            try
                            {
                                //if invert then get the index of the next or previous cell in the collection and OnCellChanging
                                if (jumpConfiguration.JumpInfo.Reverse)
                                {
                                    _currentIndex++;
                                    if (_currentIndex > (currCellsContainer.Count() - 1))
                                        _currentIndex = 0;

                                    var targetCell2 = currCellsContainer.ElementAt(_currentIndex);
                                    OnCellChanging(targetCell2.ID);
                                    UpdateIndexTracker(CurrentStateService.CurrentCellContainer.ID, _currentIndex);
                                }
                            }
                            catch (Exception exw)
                            {
                            }
                            break;

                        case JumpType.ToNextCard:
                            // Stops at the end without wrapping. With 4 cells at index 3, 4 < 4 is
                            // false, so nothing changes. At index 1, the cell at 2 is shown and
                            // the index becomes 2.
                            if (_currentIndex + 1 < currCellsContainer.Count())
                            {
                                var targetCell1 = currCellsContainer.ElementAt(_currentIndex + 1);
                                OnCellChanging(targetCell1.ID);
                                UpdateIndexTracker(CurrentStateService.CurrentCellContainer.ID, _currentIndex + 1);
                                _currentIndex++;
                            }
                            break;

                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    ExtensionCommand.Call(Commands.DisplayAlert, $"ATTENZIONE:\n{ex.Message}", null, null, new string[] { "OK" });
                    return;
                }
            }
            else
            {
                // A null or unrecognised ActionType matches no case and does nothing.
                switch (jumpConfiguration.PluginWorkItemData?.ActionType)
                {
                    case "JumpToHome":
                        // Going home reloads the current structure set, which also clears browse
                        // positions, and drops both back-navigation histories.
                        OnStructureSetChanging(CurrentStateService.CurrentStructureSet.ID);
                        JumpPlugin.JumpToGridTracker.Clear();
                        JumpPlugin.JumpToStructureSetTracker.Clear();
                        break;

                    case "JumpToPreviousGrid":

                        #region new code
                        if (JumpPlugin.JumpToGridTracker.Count > 0)
                        {
                            // Enumerating a Stack starts at the top, so this reads the most
                            // recently pushed grid id without removing it.
                            string last = JumpPlugin.JumpToGridTracker.FirstOrDefault();
                            if (!string.IsNullOrEmpty(last))
                            {
                                OnGridChanging(last);
                                // Two entries are removed after the event is raised: the one just
                                // used and the one beneath it. If the stack holds only one entry,
                                // the second Pop throws InvalidOperationException after navigation
                                // has already happened; Execute discards that exception.
                                JumpPlugin.JumpToGridTracker.Pop();
                                JumpPlugin.JumpToGridTracker.Pop();

                            }
                        }
                        break;
                    #endregion

                    case "JumpToPreviousStructureSet":

                        #region new code
                        if (JumpPlugin.JumpToStructureSetTracker.Count > 0)
                        {
                            // Same pattern as the grid history: read the top id, raise the change,
                            // then remove two entries.
                            string last = JumpPlugin.JumpToStructureSetTracker.FirstOrDefault();
                            if (!string.IsNullOrEmpty(last))
                            {
                                OnStructureSetChanging(last);
                                JumpPlugin.JumpToStructureSetTracker.Pop();
                                JumpPlugin.JumpToStructureSetTracker.Pop();
                            }
                        }
                        break;
                        #endregion
                }

            }
        }

        /// <summary>
        /// The null-conditional calls let this run before Init has created the stacks.
        /// </summary>
        public static void ResetGridAndStructureSetTrackers()
        {
            JumpPlugin.JumpToStructureSetTracker?.Clear();
            JumpPlugin.JumpToGridTracker?.Clear();
        }

        //return a content index positions for grid index tracker
        public static int GetCurrentCellIndex(string cellContainerID)
        {
            // Zero is returned both for a container with no tracked position and for one tracked
            // at its first cell, so callers cannot tell the two apart.
            int currentCellIndex = 0;
            try
            {
                if (BrowseIndexTracker.ContainsKey(cellContainerID))
                {
                    BrowseIndexTracker.TryGetValue(cellContainerID, out currentCellIndex);
                }

                return currentCellIndex;
            }
            catch (Exception ex)
            {
                // If the tracker is null, because Init has not run, or the id is null, the lookup
                // throws; the error is shown in an alert and 0 is returned.
                ExtensionCommand.Call(Commands.DisplayAlert, $"ATTENZIONE:\n{ex.Message}", null, null, new string[] { "OK" });
                return 0;
            }
        }

        //add or update a content index positions for grid index tracker
        private static void UpdateIndexTracker(string containerId, int currentCellIndex)
        {
            try
            {
                // Adds the container on first use and overwrites it afterwards, so each container
                // holds exactly one position.
                if (BrowseIndexTracker.ContainsKey(containerId))
                {
                    BrowseIndexTracker[containerId] = currentCellIndex;
                }
                else
                {
                    BrowseIndexTracker.Add(containerId, currentCellIndex);
                }
            }
            catch (Exception ex)
            {
                // Errors, such as a null tracker or id, are shown in an alert and not rethrown, so
                // the calling jump carries on.
                ExtensionCommand.Call(Commands.DisplayAlert, $"ATTENZIONE:\n{ex.Message}", null, null, new string[] { "OK" });
            }
        }
    }
}
