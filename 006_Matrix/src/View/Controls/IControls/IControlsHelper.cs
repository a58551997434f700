/*
 * Fills the content slots of the current grid with items from a caller-supplied list, one item per
 * slot, and pages forward or backward when the list has more items than slots. Slots are found by
 * loading the current grid's cell containers with their cells and contents, keeping those whose
 * first content has the requested type, ordering them row by row and taking each one's first
 * content. Each item-to-slot pairing goes out as a MessagingCenter message named after the content
 * type's last segment, and a null item clears a slot. The paging methods return an index that
 * callers pass back as startingIndex, and they raise events listing the list indices that were
 * placed.
 */
using Autofac;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.CustomGrid.Utilities.Generics;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls
{
    /// <Summary>  
    /// IControlsHelper
    /// </Summary>
    public class IControlsHelper
    {
        /// <summary>
        /// Read only by RefreshAfterDelete, which compares it with the full dotted content type; it
        /// changes only through its property.
        /// </summary>
        private string _lastContentType;
        /// <summary>
        /// Overwritten by every GetContents call, so it holds the slots of the most recent lookup
        /// of any content type; RefreshAfterDelete reuses it when the content type matches
        /// LastContentType.
        /// </summary>
        private List<Content> _lastAvailableContents;
        /// <summary>
        /// Written only by GetSpecificContents, which compares a fresh lookup against it to tell
        /// whether the slots changed.
        /// </summary>
        private List<CellContainer> _lastAvailableCellContainers;


        #region Events
        /// <summary>
        /// Carries the list indices that received a slot in the latest SetAutoConfiguration,
        /// NextItems or PreviousItems call; it is raised after that call's own completion event.
        /// </summary>
        public event EventHandler<IEnumerable<int>> AssociatedItemsSet;
        public event EventHandler ConfigurationAutoSet;
        public event EventHandler MoreItemsSet;
        #endregion


        #region Properties

        public string LastContentType
        {
            get => _lastContentType;
            set => _lastContentType = value;
        }

        public List<Content> LastAvailableContents
        {
            get => _lastAvailableContents;
            set => _lastAvailableContents = value;
        }

        public List<CellContainer> LastAvailableCellContainers
        {
            get => _lastAvailableCellContainers;
            set => _lastAvailableCellContainers = value;
        }
        #endregion

        #region (De)Constructor

        public IControlsHelper()
        {
        }
        #endregion


        #region Methods

        // sort logically cellcontainers in order of column and row
        public List<CellContainer> SortCellContainers(List<CellContainer> cellContainers)
        {
            // Null or empty input returns null rather than an empty list; a single element comes
            // back as the same list instance, while longer inputs get a new list.
            if (cellContainers == null || cellContainers?.Count < 1)
            {
                return null;
            }

            List<CellContainer> sortedCellContainers = cellContainers;
            if (cellContainers.Count > 1)
            {
                // OrderBy is stable, so sorting by Column and then by Row gives row-major order:
                // (row1,col2),(row0,col1),(row1,col0) becomes (0,1),(1,0),(1,2).
                sortedCellContainers = cellContainers.OrderBy(element => element.Column).OrderBy(element => element.Row).ToList();
            }

            return sortedCellContainers;
        }

        public List<CellContainer> GetOrderedCellContainers(string contentType)
        {
            // Services are resolved on every call and the asynchronous loads below are waited on
            // with Result, so this method blocks until the grid's containers, cells and contents
            // are all loaded.
            ICurrentStateService currentStateService = App.Container.Resolve<ICurrentStateService>();
            ICellContainerService cellContainerService = App.Container.Resolve<ICellContainerService>();
            ICellService cellService = App.Container.Resolve<ICellService>();

            List<CellContainer> cellContainers = cellContainerService.GetCellContainersByGridIdAsync(currentStateService.CurrentGrid.ID).Result.ToList();
            for (int cci = 0; cci < cellContainers.Count; cci++)
            {
                // Each container is replaced by its loaded version so Cells is filled before the
                // inner loop reads it; each cell is likewise replaced by one that carries its
                // Contents.
                cellContainers[cci] = cellContainerService.LoadAllCellsByCellContainerAsync(cellContainers[cci]).Result;
                for (int z = 0; z < cellContainers[cci].Cells.Count; z++)
                {
                    cellContainers[cci].Cells[z] = cellService.LoadAllContentsByCellAsync(cellContainers[cci].Cells[z]).Result;
                }
            }

            // Only the first content of the first cell decides a container's type; containers
            // lacking either compare as null and drop out unless contentType is null.
            List<CellContainer> sortedCellContainers = cellContainers.ToList().Where(element => element.Cells.FirstOrDefault()?.Contents.FirstOrDefault()?.ContentType == contentType).OrderBy(element => element.Column).OrderBy(element => element.Row).ToList();
            return sortedCellContainers;
        }

        // get first Content for each cellContainers
        public List<Content> GetContents(List<CellContainer> cellContainers)
        {
            // One entry per container in input order, so contents[i] is the slot of the i-th
            // container; an entry is null when that container has no cell or its cell has no
            // content.
            List<Content> contents = new List<Content>();

            foreach (CellContainer cellContainer in cellContainers)
            {
                contents.Add(cellContainer.Cells?.FirstOrDefault()?.Contents?.FirstOrDefault());
            }

            LastAvailableContents = contents;

            return contents;
        }

        /// <summary>
        /// Item i goes to slot i, not slot i minus startingIndex, up to the shorter of list and
        /// slots; slots past the list length get null. Example: 2 items and 4 slots pair 0,1, clear
        /// slots 2,3 and return 1; startingIndex 1 with 5 items and 3 slots fills slots 1,2, leaves
        /// slot 0 untouched and returns 2.
        /// </summary>
        public int SetAutoConfiguration(string contentType, IEnumerable<dynamic> involvedList, IEnumerable<CellContainer> cellContainers = null, int startingIndex = 0)
        {
            if (involvedList == null)
            {
                return startingIndex;
            }

            if (startingIndex < 0)
            {
                startingIndex = 0;
            }

            int index = startingIndex;

            // An empty container sequence is treated like null and triggers a fresh lookup; if
            // that also finds nothing, startingIndex comes back with no messages and no events.
            if (cellContainers == null || (cellContainers != null && cellContainers.Count() < 1))
            {
                cellContainers = GetOrderedCellContainers(contentType);
            }

            if (cellContainers == null || (cellContainers != null && cellContainers.Count() < 1))
            {
                return startingIndex;
            }

            List<Content> contents = GetContents(cellContainers.ToList());
            if (contents == null || contents?.Count < 1)
            {
                return startingIndex;
            }

            List<string> availableIds = new List<string>();
            contents.ForEach(element => availableIds.Add(element.ID));
            List<int> associatedItems = new List<int>();
            for (int i=startingIndex; i < involvedList.Count(); i++)
            {
                if (i >= availableIds.Count || i >= involvedList.Count())
                {
                    break;
                }

                dynamic involvedListItem = involvedList.ToList()[i];
                dynamic contentId = availableIds[i];
                SendMessageToConfigure(contentId, involvedListItem, contentType);
                // The index moves only when a pair is sent, so the result stays startingIndex when
                // startingIndex is already past the list or the slot count.
                index = i;
                associatedItems.Add(i);
            }

            // Starts at the list length, not after the last filled slot, so only slots that no
            // item can reach are cleared.
            for (int j = involvedList.Count(); j < availableIds.Count(); j++)
            {
                string contentId = availableIds[j];
                SendMessageToConfigure(contentId, null, contentType);
            }

            ConfigurationAutoSet?.Invoke(this, EventArgs.Empty);
            AssociatedItemsSet?.Invoke(this, associatedItems);

            return index;
        }

        /// <summary>
        /// startingIndex is the last item already shown; each slot gets the next item, wrapping to
        /// the start once the end was shown. Example with 7 items and 3 slots: 2 shows 3,4,5 and
        /// returns 5; 5 shows 6, clears two slots and returns 6; 6 wraps to show 0,1,2 and returns
        /// 2.
        /// </summary>
        public int NextItems(string contentType, IEnumerable<dynamic> involvedList, IEnumerable<CellContainer> cellContainers = null, int startingIndex = 0)
        {
            int currentIndex = startingIndex;

            if (involvedList == null || !involvedList.Any())
            {
                return currentIndex;
            }

            // Unlike SetAutoConfiguration, an empty sequence is not reloaded; it yields no
            // contents, so the loop below sends nothing.
            if (cellContainers == null)
            {
                cellContainers = GetOrderedCellContainers(contentType);
            }

            if (cellContainers == null)
            {
                return currentIndex;
            }

            // get all contents
            List<Content> contents = GetContents(cellContainers.ToList());
            if (contents == null)
            {
                return currentIndex;
            }

            if (involvedList == null || involvedList.Count() < 1)
            {
                return currentIndex;
            }

            int involvedListCount = involvedList.Count();

            if (currentIndex >= involvedListCount - 1)
            {
                // if whole series displayed first time, no need to load next ones
                if (involvedListCount <= contents.Count)
                {
                    return currentIndex;
                }


                // -1 makes the first increment in the loop land on index 0.
                currentIndex = -1;
            }

            List<int> associatedItems = new List<int>();

            foreach (Content content in contents)
            {
                currentIndex++;
                dynamic involvedListItem = null;
                string contentString = content.ID;
                // Past the end the index steps back so it stays on the last valid item, and the
                // slot gets a null item, which clears it.
                if (currentIndex >= involvedList.Count())
                {
                    --currentIndex;
                }
                else
                {
                    involvedListItem = involvedList.ElementAt(currentIndex);
                    associatedItems.Add(currentIndex);
                }

                SendMessageToConfigure(contentString, involvedListItem, contentType);
            }

            MoreItemsSet?.Invoke(this, EventArgs.Empty);
            AssociatedItemsSet?.Invoke(this, associatedItems);
            return currentIndex;
        }

        // display previous content
        public int PreviousItems(string contentType, IEnumerable<dynamic> involvedList, IEnumerable<CellContainer> cellContainers = null, int startingIndex = 0)
        {
            int currentIndex = startingIndex;

            if (involvedList == null || !involvedList.Any())
            {
                return currentIndex;
            }

            if (cellContainers == null)
            {
                cellContainers = GetOrderedCellContainers(contentType);
            }

            if (cellContainers == null)
            {
                return currentIndex;
            }

            // get all contents
            List<Content> contents = GetContents(cellContainers.ToList());
            if (contents == null)
            {
                return currentIndex;
            }

            if (involvedList == null || involvedList.Count() < 1)
            {
                return currentIndex;
            }

            int involvedListCount = involvedList.Count();
            // A list that fits on one page has nothing earlier to show; its last item is the last shown.
            if (involvedListCount <= contents.Count)
            {
                return involvedListCount - 1;
            }

            // Here startingIndex is the first index of the current page, so the previous page
            // starts one page earlier; at or below zero it snaps to 0, or wraps to the last full
            // page when already at the start. Example with 7 items and 3 slots: 5 shows 2,3,4 and
            // returns 4; 2 shows 0,1,2; 0 wraps to 4,5,6 and returns 6.
            currentIndex = startingIndex - contents.Count();
            if (currentIndex <= 0)
            {
                if (startingIndex > 0)
                {
                    currentIndex = 0;
                }
                else
                {
                    currentIndex = involvedListCount - contents.Count;
                }
                
            }

            List<int> associatedItems = new List<int>();

            foreach (Content content in contents)
            {
                // Slots left after this break receive no message and keep what they showed before.
                if (currentIndex < 0 || currentIndex >= involvedListCount)
                {
                    break;
                }

                string contentString = content.ID;
                dynamic involvedListItem = involvedList.ElementAt(currentIndex);
                SendMessageToConfigure(contentString, involvedListItem, contentType);
                associatedItems.Add(currentIndex);
                currentIndex++;
            }

            MoreItemsSet?.Invoke(this, EventArgs.Empty);
            AssociatedItemsSet?.Invoke(this, associatedItems);
            // currentIndex was incremented after the last item sent, so one less is the last index
            // shown.
            return currentIndex - 1;
        }


        // send message to content (e.g. ConfiguratorViewModel or CustomListItem) with contentId and dynamic item
        public void SendMessageToConfigure(dynamic contentId, dynamic involvedListItem, string contentType)
        {
            // A single-entry dictionary from slot ID to item; Dictionary.Add throws if contentId
            // is null.
            Dictionary<dynamic, dynamic> message = new Dictionary<dynamic, dynamic>();
            message.Add(contentId, involvedListItem);

            string[] parsedContentType = contentType.Split('.');
            string lastPartContentType = parsedContentType.LastOrDefault();
            // Only the text after the last dot names the message, so content type "X.Y.Z" sends
            // "SetZCurrentValue"; receivers must subscribe with IControlsHelper as sender type and
            // this dictionary type.
            string messageName = "Set" + lastPartContentType + "CurrentValue";
            MessagingCenter.Send<IControlsHelper, Dictionary<dynamic, dynamic>>(this, messageName, message);
        }

        public bool RemoveDefaultPlugins(List<ExecutionPlugin> plugins)
        {
            bool removalDone = false;
            try
            {
                // Matches the fragment only as spelled, with no space after the colon; only
                // configurations of the first plugin are checked and removed.
                string notErasableMarker = "Erasable\":false";
                List<Configuration> toRemove = new List<Configuration>();

                foreach (Configuration configuration in plugins[0].Configurations)
                {
                    if (configuration.Value.Contains(notErasableMarker))
                    {
                        toRemove.Add(configuration);
                    }
                }

                // Matches are collected first and removed here, so the first loop never changes
                // the collection it is enumerating.
                foreach (Configuration configuration in toRemove)
                {
                    plugins[0].Configurations.Remove(configuration);
                }

                removalDone = true;
            }
            catch (Exception)
            {

            }

            return removalDone;
        }

        private List<Content> GetSpecificContents(string contentType)
        {
            List<CellContainer> specificCellContainers = GetOrderedCellContainers(contentType);
            // A lookup equal element by element to the cached one returns null to mean unchanged;
            // only a different result replaces the cache and becomes contents.
            if (LastAvailableCellContainers != null && specificCellContainers.SequenceEqual(LastAvailableCellContainers))
            {
                return null;
            }


            LastAvailableCellContainers = specificCellContainers;
            return GetContents(specificCellContainers);
        }

        public int OLDSetAutoConfiguration(string contentType, IEnumerable<dynamic> involvedList)
        {
            // In editing mode an unchanged slot set returns 0 with no messages; in player mode
            // slots are always reloaded. Pairing starts at item 0, returns the last paired index
            // and raises no events.
            List<Content> specificContents;

            int lastIndex = 0;

            // if app is in editing mode
            if (!AppViewModel.App.IsPlayer)
            {
                specificContents = GetSpecificContents(contentType);
            }
            // or app is in execution mode
            else
            {
                specificContents = GetContents(GetOrderedCellContainers(contentType));
            }

            if (specificContents == null)
            {
                return lastIndex;
            }

            List<dynamic> toUse = new List<dynamic>();
            // convert Content to dynamic
            foreach (Content content in specificContents)
            {
                toUse.Add(content.ID);
            }

            for (int i = 0; i < involvedList.Count(); i++)
            {
                if (i >= toUse.Count || i >= involvedList.Count())
                {
                    break;
                }

                dynamic element = involvedList.ToList()[i];
                dynamic contentId = toUse[i];
                SendMessageToConfigure(contentId, element, contentType);
                lastIndex = i;
            }

            for (int j = involvedList.Count(); j < toUse.Count(); j++)
            {
                object contentId = toUse[j];
                SendMessageToConfigure(contentId, null, contentType);
            }

            return lastIndex;
        }

        public int RefreshAfterDelete(string contentType, IEnumerable<dynamic> involvedList, int deletedUserSettingsListItemIndex, string selectedContentId)
        {
            string lastContentType = contentType.Split('.').LastOrDefault();

            // The cached slots are reused only when contentType equals LastContentType exactly;
            // otherwise they are reloaded, which also refreshes the cache through GetContents.
            if (contentType != LastContentType)
            {
                LastAvailableContents = GetContents(GetOrderedCellContainers(contentType));
            }

            // Items after the deleted index move down by one, so each slot from there on is
            // re-sent the item now at its index. Example: 5 slots and a list cut to 4 by deleting
            // index 1 send items 1,2,3 to slots 1,2,3, clear slot 4 and return 3; if no slot is
            // refreshed, the passed index is returned.
            for (int j = deletedUserSettingsListItemIndex; j < LastAvailableContents.Count; j++)
            {
                if (j >= involvedList.Count())
                {
                    break;
                }

                string contentId = LastAvailableContents[j].ID;
                dynamic element = involvedList.ToList()[j];
                SendMessageToConfigure(contentId, element, contentType);

                deletedUserSettingsListItemIndex = j;
            }

            for (int j = involvedList.Count(); j < LastAvailableContents.Count(); j++)
            {
                string contentId = LastAvailableContents[j].ID;
                SendMessageToConfigure(contentId, null, contentType);
            }

            return deletedUserSettingsListItemIndex;
        }

        #endregion
    }
}
