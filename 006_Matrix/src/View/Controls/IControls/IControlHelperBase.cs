/*
 * Keeps a list-item configuration in step with the grid. It tracks the cell containers and
 * contents whose first content type equals ListItemContentType. When the grid, the settings or the
 * cell layout change, it works out a starting index in the ordered containers and asks the
 * IControlsHelper service to fill containers from ListFromUserSettings from that index. The
 * constructor wires static PlayerViewModel events and MessagingCenter messages, and resize, move
 * and content-type messages mostly end in SetAutoConfiguration(index). Helper events are one-shot:
 * each handler relays its result as its own event and then unsubscribes. Settings edits are queued
 * in two dictionaries and applied when the settings view closes.
 */
using Autofac;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.CustomGrid;
using Matrix.View.Controls.CustomGrid.Utilities.Generics;
using Matrix.View.Editor;
using Matrix.View.Player;
using Matrix.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

using ICGE = Matrix.View.Controls.CustomGrid.Interfaces.ICustomGridElement;
using MatrixUserSettings = Matrix.Shared.ViewModels.UserSettings;
using Cell = Matrix.Shared.Models.Cell;

namespace Matrix.View.Controls.IControls
{
	/// <summary>
	/// Disposable because it subscribes to static PlayerViewModel events and to MessagingCenter
	/// with this instance. A static event keeps its subscriber reachable, so Dispose is needed to
	/// release the helper.
	/// </summary>
	public class IControlHelperBase : IDisposable
	{
		/// <summary>
		/// Raised with CurrentStateService.CurrentGrid as the item, after ClearRedundantItems has
		/// dropped items belonging to other grids.
		/// </summary>
		public event ItemEventHandler CurrentGridChanged;
		/// <summary>
		/// Both this event and MoreItemsSet are raised with ItemsEventArgs(null), so they carry no
		/// item, only the signal that the helper finished.
		/// </summary>
		public event ItemsEventHandler ConfigurationsAutoSet;
		public event ItemsEventHandler MoreItemsSet;
		/// <summary>
		/// Forwards the helper's index list unchanged, after FirstShownIndex has been updated from
		/// its first element.
		/// </summary>
		public event EventHandler<IEnumerable<int>> AssociatedItemsSet;
		public event EventHandler PlayerClosed;
		/// <summary>
		/// Disposing fires before any unsubscription and Disposed after all of it, so listeners can
		/// tell the two phases apart.
		/// </summary>
		public event EventHandler Disposing;
		public event EventHandler Disposed;

		/// <summary>
		/// Resolved from the Autofac container on every access instead of being cached;
		/// UserSettings below repeats this lookup each time it is read.
		/// </summary>
		public ICurrentStateService CurrentStateService => App.Container.Resolve<ICurrentStateService>();
		public UserSettings UserSettings => CurrentStateService.CurrentUserSettings;
		public PluginManagementViewModel PluginManagementViewModel => DependencyService.Get<PluginManagementViewModel>();
		/// <summary>
		/// Fetched through DependencyService on every access. With the default global fetch target
		/// the same instance comes back each time, and the -=/+= pairs below depend on that.
		/// </summary>
		public IControlsHelper IControlsHelper => DependencyService.Get<IControlsHelper>();
		/// <summary>
		/// Queued settings changes, keyed by the list item with its index as the value. Both queues
		/// are null until something is queued and are reset to null after the settings view closes.
		/// </summary>
		internal Dictionary<object, int> RemovedItemsFromSettings { get; set; }
		internal Dictionary<object, int> AddedItemsFromSettings { get; set; }
		/// <summary>
		/// Page on top of the navigation stack, or null when there is no main page or navigation.
		/// </summary>
		public object CurrentPage => Application.Current.MainPage?.Navigation?.NavigationStack?.Last();

		#region Properties
		public object CurrentListItemVM
		{
			get => _currentListItemVM;
			set
			{
				_currentListItemVM = value;
			}
		}
		private object _currentListItemVM;
		public string ListItemContentType { get; set; }
		public virtual IEnumerable<object> ListFromUserSettings { get; set; }
		public object CurrentUserSettingsListItem
		{
			get => _currentUserSettingsListItem;
			set
			{
				_currentUserSettingsListItem = value;
			}
		}
		private object _currentUserSettingsListItem;
		/// <summary>
		/// Tracked containers in insertion order; positions used for configuration come from
		/// OrderedCellContainers, not from this list.
		/// </summary>
		public List<CellContainer> CellContainers
		{
			get => _cellContainers;
			set
			{
				if (_cellContainers != value)
				{
					_cellContainers = value;
				}
				else { _cellContainers = value; }
			}
		}
		private List<CellContainer> _cellContainers;
		/// <summary>
		/// A new sorted list is built by the helper on every read and is null when the helper is
		/// unavailable. Every index handed to SetAutoConfiguration is a position in this order.
		/// </summary>
		public List<CellContainer> OrderedCellContainers => IControlsHelper?.SortCellContainers(CellContainers);
		public List<Content> Contents
		{
			get => _contents;
			set
			{
				_contents = value;
			}
		}
		private List<Content> _contents;
		/// <summary>
		/// -1 means nothing shown yet. SetAutoConfiguration and the Next/Previous paths overwrite
		/// LastShownIndex with the index the helper returns.
		/// </summary>
		public int LastShownIndex { get; protected set; } = -1;
		/// <summary>
		/// Set only from the first index reported by AssociatedItemsSet, and reset to -1 when that
		/// list is null or empty; PreviousItems starts from here.
		/// </summary>
		public int FirstShownIndex { get; protected set; } = -1;
		public string LastSelectedContentId
		{
			get => _selectedContentId;
			set
			{
				_selectedContentId = value;
			}
		}
		private string _selectedContentId;
		/// <summary>
		/// True while a list-type container is being removed; AddContentToConfigure refuses new
		/// content during that time.
		/// </summary>
		public bool IsRemoving
		{
			get => _isRemoving;
			set
			{
				if (value == _isRemoving)
				{ return; }
				_isRemoving = value;
			}
		}
		private bool _isRemoving;
		/// <summary>
		/// Gates almost every configuration path. This class only ever clears it, on a player grid
		/// change, so a caller must set it back to true to re-enable filling.
		/// </summary>
		public bool CanSetAutoConfiguration
		{
			get => _canSetAutoConfiguration;
			set
			{
				if (value == _canSetAutoConfiguration)
				{ return; }
				_canSetAutoConfiguration = value;
			}
		}
		private bool _canSetAutoConfiguration;
		#endregion

		/// <summary>
		/// Init is virtual and is called from this constructor, so a subclass override runs before
		/// the subclass's own constructor body has executed.
		/// </summary>
		public IControlHelperBase()
		{
			Init();
		}

		/// <summary>
		/// Contains no await, so it runs to completion synchronously inside the constructor.
		/// </summary>
		internal virtual async void Init()
		{
			PlayerViewModel.GridChange += GridsVM_PropertyChanging;
			PlayerViewModel.GridAppeared += PlayerViewModel_GridAppeared;
			SubscribeToMessaging();
		}

		/// <summary>
		/// Acts only in player mode and only when a current grid exists; otherwise the appearance
		/// is ignored.
		/// </summary>
		private void PlayerViewModel_GridAppeared(object sender, string e)
		{
			if (AppViewModel.App.IsPlayer && CurrentStateService.CurrentGrid != null)
			{
				OnCurrentGridChanged();
			}
		}

		/// <summary>
		/// MessagingCenter matches on the message string together with the sender and argument
		/// types, so each lambda fires only for that exact combination.
		/// </summary>
		public virtual void SubscribeToMessaging()
		{
			MessagingCenter.Subscribe<PlayerPlayStructure>(this, "GridAppeared", (sender) =>
			{
				OnPlayerGridAppeared();
			});
			MessagingCenter.Subscribe<PlayerPlayStructure>(this, "PlayerClosed", (sender) =>
			{
				OnPlayerClosed();
			});
			MessagingCenter.Subscribe<CustomGrid.CustomGrid, object>(this, "CellPositionChangedAfterResize", (sender, args) =>
			{
				OnCellsResized(args);
			});
			MessagingCenter.Subscribe<CustomGrid.CustomGrid, IEnumerable<object>>(this, "ItemsMoved", (sender, args) =>
			{
				OnCellsMoved(args);
			});
			MessagingCenter.Subscribe<Content, CustomPropertyChangedEventArgs>(this, "ContentTypeChanged", (sender, args) =>
			{
				OnContentTypeChanged(sender, args);
			});
		}
		/// <summary>
		/// Each call repeats the type arguments of its Subscribe counterpart; a mismatch would
		/// leave that subscription in place.
		/// </summary>
		public virtual void UnsubscribeFromMessaging()
		{
			MessagingCenter.Unsubscribe<PlayerPlayStructure>(this, "GridAppeared");
			MessagingCenter.Unsubscribe<PlayerPlayStructure>(this, "PlayerClosed");
			MessagingCenter.Unsubscribe<CustomGrid.CustomGrid, object>(this, "CellPositionChangedAfterResize");
			MessagingCenter.Unsubscribe<CustomGrid.CustomGrid, IEnumerable<object>>(this, "ItemsMoved");
			MessagingCenter.Unsubscribe<Content, CustomPropertyChangedEventArgs>(this, "ContentTypeChanged");

		}

		internal virtual void SelectFromPreview(object item)
		{

		}

		/// <summary>
		/// A freshly shown player grid restarts filling at index 0, and only when auto
		/// configuration is enabled.
		/// </summary>
		internal virtual void OnPlayerGridAppeared()
		{
			SetStartingAutoConfiguration();
		}

		internal void OnPlayerClosed()
		{
			PlayerClosed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// When disabled, returns startingIndex unchanged, so callers that chain the result keep
		/// their position.
		/// </summary>
		public virtual int SetAutoConfiguration(int startingIndex = 0)
		{
			if (!CanSetAutoConfiguration)
			{ return startingIndex; }
			return SetAutoConfiguration(OrderedCellContainers, startingIndex);
		}

		/// <summary>
		/// Removing each handler before adding it leaves exactly one subscription even when this is
		/// called repeatedly. Because the handlers unsubscribe themselves after one call, they must
		/// be re-added on every run. Returns the helper's index unchanged.
		/// </summary>
		public virtual int SetListItemsConfiguration(string listItemContentType, IEnumerable<object> involvedList, IEnumerable<CellContainer> cellContainers, int startingIndex = 0)
		{
			IControlsHelper.ConfigurationAutoSet -= IControlsHelper_ConfigurationAutoSet;
			IControlsHelper.ConfigurationAutoSet += IControlsHelper_ConfigurationAutoSet;

			IControlsHelper.AssociatedItemsSet -= IControlsHelper_AssociatedItemsSet;
			IControlsHelper.AssociatedItemsSet += IControlsHelper_AssociatedItemsSet;

			return IControlsHelper.SetAutoConfiguration(listItemContentType, involvedList, cellContainers, startingIndex);
		}

		/// <summary>
		/// Stores the helper's result as LastShownIndex, which is where NextItems later resumes.
		/// </summary>
		public virtual int SetAutoConfiguration(IEnumerable<CellContainer> cellContainers, int startingIndex = 0)
		{
			if (!CanSetAutoConfiguration)
			{ return startingIndex; }
			LastShownIndex = SetListItemsConfiguration(ListItemContentType, ListFromUserSettings, cellContainers, startingIndex);
			return LastShownIndex;
		}

		internal void SetStartingAutoConfiguration()
		{
			if (!CanSetAutoConfiguration)
			{ return; }
			SetAutoConfiguration(0);
		}

		/// <summary>
		/// Finds the content's position among the contents of the configured containers and sends
		/// the list item at the same position. Example: configured IDs [a, b, c] and content b give
		/// index 1, so the second entry of ListFromUserSettings is sent. An ID that is not found,
		/// or a list shorter than that position, sends nothing.
		/// </summary>
		public void SetSingleContentAutoConfiguration(Content content)
		{
			if (!CanSetAutoConfiguration)
			{ return; }
			if (ListFromUserSettings == null || content == null)
				return;
			var orderedConfiguratedCellContainers = IControlsHelper.GetOrderedCellContainers(ListItemContentType);
			string itemValue = content.ID;
			List<Content> configuredContents = IControlsHelper.GetContents(orderedConfiguratedCellContainers);
			List<string> availableIds = new List<string>();
			availableIds.Clear();
			configuredContents.ForEach((element) => { availableIds.Add(element.ID); });
			int IDindex = availableIds.IndexOf(itemValue);
			if (IDindex >= 0 && IDindex < ListFromUserSettings.Count())
			{
				object item = ListFromUserSettings.ToList()[IDindex];
				IControlsHelper.SendMessageToConfigure(itemValue, item, ListItemContentType);
			}
		}
		/// <summary>
		/// itemData.Value is a position in the ordered containers, and that container's first
		/// content supplies the ID. Example: {null, 2} with three containers uses the third
		/// container and, since the key is null, the list entry at index 2. A non-null key is sent
		/// as is.
		/// </summary>
		public void SetSingleConfigurationFromSettings(KeyValuePair<object, int> itemData)
		{
			if (!CanSetAutoConfiguration)
			{ return; }
			if (!CanSetBySettings())
			{ return; }

			int index = itemData.Value;
			if (index < 0 || index >= CellContainers.Count())
			{ return; }
			var cellContainer = OrderedCellContainers.ElementAt(index);
			if (cellContainer == null)
			{ return; }
			var itemContent = cellContainer.Cells[0]?.Contents?[0];
			if (itemContent == null)
			{ return; }
			string itemValue = itemContent.ID;
			object item = itemData.Key;
			if (item == null && index < ListFromUserSettings.Count())
			{
				item = ListFromUserSettings.ToList()[index];
				if (item == null)
					return;
			}
			IControlsHelper.SendMessageToConfigure(itemValue, item, ListItemContentType);
		}

		/// <summary>
		/// Applies every change queued while the settings view was open with one refill. The added
		/// and removed queues are merged and the smallest index wins, so everything from the
		/// earliest change onward is redone. Example: added {x: 4} and removed {y: 2} give index 2.
		/// An index equal to the container count still passes the check.
		/// </summary>
		internal void SetAutoConfigurationFromSettings()
		{
			if (!CanSetAutoConfiguration)
			{ return; }
			if (!CanSetBySettings())
			{ return; }
			if (CellContainers==null||CellContainers.Count < 0)
			{
				return;
			}
			// Copies of the queues are merged, so the queued dictionaries themselves are left
			// untouched.
			var addedDict = new Dictionary<object, int>();
			if (AddedItemsFromSettings != null)
			{
				addedDict = new Dictionary<object, int>(AddedItemsFromSettings);
			}
			var removedDict = new Dictionary<object, int>();
			if (RemovedItemsFromSettings != null)
			{
				removedDict = new Dictionary<object, int>(RemovedItemsFromSettings);
			}
			var mergedDict = addedDict.Concat(removedDict).ToList();
			if (mergedDict == null || mergedDict?.Count < 1)
			{ return; }
			KeyValuePair<object, int> result = default(KeyValuePair<object, int>);
			if (mergedDict.Count == 1)
			{
				result = mergedDict[0];
			}
			else if (mergedDict.Count > 1)
			{
				result = mergedDict.OrderBy(element => element.Value).FirstOrDefault();
			}
			object item = result.Key;
			var index = result.Value;
			if (index > CellContainers.Count())
			{ return; }
			SetAutoConfiguration(index);
		}

		/// <summary>
		/// Same one-shot subscription pattern as SetListItemsConfiguration, with MoreItemsSet
		/// relayed in place of ConfigurationAutoSet.
		/// </summary>
		public virtual int NextItems(string contentType, IEnumerable<object> involvedList, IEnumerable<CellContainer> cellContainers = null, int startingIndex = 0)
		{
			if (!CanSetAutoConfiguration)
			{ return startingIndex; }
			IControlsHelper.MoreItemsSet -= IControlsHelper_MoreItemsSet;
			IControlsHelper.MoreItemsSet += IControlsHelper_MoreItemsSet;

			IControlsHelper.AssociatedItemsSet -= IControlsHelper_AssociatedItemsSet;
			IControlsHelper.AssociatedItemsSet += IControlsHelper_AssociatedItemsSet;

			return IControlsHelper.NextItems(contentType, involvedList, cellContainers, startingIndex);
		}
		/// <summary>
		/// Continues from LastShownIndex over the ordered containers and stores the helper's new
		/// index.
		/// </summary>
		public virtual void NextItems(string message)
		{
			if (!CanSetAutoConfiguration)
			{ return; }
			LastShownIndex = NextItems(ListItemContentType, ListFromUserSettings, OrderedCellContainers, LastShownIndex);
		}

		public virtual int PreviousItems(string contentType, IEnumerable<object> involvedList, IEnumerable<CellContainer> cellContainers = null, int startingIndex = 0)
		{
			if (!CanSetAutoConfiguration)
			{ return startingIndex; }
			IControlsHelper.MoreItemsSet -= IControlsHelper_MoreItemsSet;
			IControlsHelper.MoreItemsSet += IControlsHelper_MoreItemsSet;

			IControlsHelper.AssociatedItemsSet -= IControlsHelper_AssociatedItemsSet;
			IControlsHelper.AssociatedItemsSet += IControlsHelper_AssociatedItemsSet;

			return IControlsHelper.PreviousItems(contentType, involvedList, cellContainers, startingIndex);
		}
		/// <summary>
		/// Starts from FirstShownIndex, the first index of the last shown batch, but stores the
		/// result in LastShownIndex.
		/// </summary>
		public virtual void PreviousItems(string message)
		{
			if (!CanSetAutoConfiguration)
			{ return; }
			LastShownIndex = PreviousItems(ListItemContentType, ListFromUserSettings, OrderedCellContainers, FirstShownIndex);
		}

		/// <summary>
		/// Relays the helper's signal once and then detaches, so the next configuration run must
		/// subscribe again.
		/// </summary>
		private void IControlsHelper_ConfigurationAutoSet(object sender, EventArgs e)
		{
			ConfigurationsAutoSet?.Invoke(this, new ItemsEventArgs(null));
			IControlsHelper.ConfigurationAutoSet -= IControlsHelper_ConfigurationAutoSet;
		}
		private void IControlsHelper_MoreItemsSet(object sender, EventArgs e)
		{
			RiseMoreItemsSet(this, new ItemsEventArgs(null));
			IControlsHelper.MoreItemsSet -= IControlsHelper_MoreItemsSet;
		}

		protected void RiseMoreItemsSet(object sender, ItemsEventArgs args)
		{
			MoreItemsSet?.Invoke(sender, args);
		}

		/// <summary>
		/// Example: indexes [5, 6, 7] set FirstShownIndex to 5, while null or an empty list sets it
		/// to -1. The handler then detaches itself.
		/// </summary>
		private void IControlsHelper_AssociatedItemsSet(object sender, IEnumerable<int> e)
		{
			if (e != null && e.Any())
			{
				FirstShownIndex = e.FirstOrDefault();
			}
			else { FirstShownIndex = -1; }
			RiseAssociatedItemsSet(this, e);
			IControlsHelper.AssociatedItemsSet -= IControlsHelper_AssociatedItemsSet;
		}

		protected void RiseAssociatedItemsSet(object sender, IEnumerable<int> args)
		{
			AssociatedItemsSet?.Invoke(sender, args);
		}
		/// <summary>
		/// The argument must be a boxed KeyValuePair&lt;object, int&gt; with a non-null key;
		/// anything else is ignored.
		/// </summary>
		internal void AddAddedItemFromSettings(object itemData)
		{
			if (!CanSetBySettings())
			{ return; }
			if (!(itemData is KeyValuePair < object, int > data)||
				data.Key == null)
			{ return; }
			// Queuing the same settings item again before the settings view closes keeps its
			// latest index.
			AddedItemsFromSettings = AddedItemsFromSettings ?? new Dictionary<object, int>();
			AddedItemsFromSettings[data.Key] = data.Value;
			// The close handler is re-added with -=/+= so that several queued items still cause
			// only one apply when the view closes.
			UserSettingsViewModel.UserSettingsViewClosed -= UserSettingsViewModel_UserSettingsViewClosed;
			UserSettingsViewModel.UserSettingsViewClosed += UserSettingsViewModel_UserSettingsViewClosed;
		}
		/// <summary>
		/// Uses Add instead of the indexer, so queuing the same key twice before the view closes
		/// throws ArgumentException, whereas the added queue keeps the latest index.
		/// </summary>
		internal void AddRemovedItemFromSettings(object itemData)
		{
			if (!CanSetBySettings())
			{ return; }
			if (!(itemData is KeyValuePair < object, int > data) ||
				data.Key == null)
			{ return; }
			RemovedItemsFromSettings = RemovedItemsFromSettings ?? new Dictionary<object, int>();
			RemovedItemsFromSettings?.Add(data.Key, data.Value);
			UserSettingsViewModel.UserSettingsViewClosed -= UserSettingsViewModel_UserSettingsViewClosed;
			UserSettingsViewModel.UserSettingsViewClosed += UserSettingsViewModel_UserSettingsViewClosed;
		}

		/// <summary>
		/// Applies the queued changes first and then clears both queues and detaches, so the next
		/// settings session starts empty. If the page check fails, the queues and the subscription
		/// stay as they are.
		/// </summary>
		internal void UserSettingsViewModel_UserSettingsViewClosed(object sender, EventArgs e)
		{
			if (!CanSetBySettings())
			{ return; }
			SetAutoConfigurationFromSettings();
			AddedItemsFromSettings = null;
			RemovedItemsFromSettings = null;
			UserSettingsViewModel.UserSettingsViewClosed -= UserSettingsViewModel_UserSettingsViewClosed;
		}

		/// <summary>
		/// Any grid change in the player disables auto configuration until something sets
		/// CanSetAutoConfiguration back to true.
		/// </summary>
		private void GridsVM_PropertyChanging(object sender, string gridID)
		{
			CanSetAutoConfiguration = false;
		}

		/// <summary>
		/// Pruning runs before the event, so listeners see only items of the new grid.
		/// </summary>
		protected virtual void OnCurrentGridChanged()
		{
			ClearRedundantItems();
			CurrentGridChanged?.Invoke(this, new ItemEventArgs(CurrentStateService.CurrentGrid));
		}
		/// <summary>
		/// Handles three cases. A content that leaves the list type is removed and the grid is
		/// refilled. A content that enters the list type is tracked if needed and filling restarts
		/// at its container's index. Any other change does nothing here. A null old value counts as
		/// an empty string.
		/// </summary>
		private void OnContentTypeChanged(Content sender, CustomPropertyChangedEventArgs args)
		{
			if (sender.ID == null)
			{ return; }
			string oldContentType = "";
			if (args.OldValue != null)
			{
				oldContentType = args.OldValue.ToString();
			}
			string newContentType = args.NewValue.ToString();
			if (oldContentType == ListItemContentType && newContentType != ListItemContentType)
			{
				RemoveConfiguredContent(sender);
			}
			else if (oldContentType != ListItemContentType && newContentType.ToString() == ListItemContentType)
			{
				ItemPresence result = CheckCellContainerPresence(sender);
				if (result == null || !result.IsPresent)
				{
					bool successfullyAdded = AddContentToConfigure(sender);
					if (!successfullyAdded)
					{ return; }
					// Presence is checked again after adding, because the index has to come from
					// the newly built ordered list.
					result = CheckCellContainerPresence(sender);
					if (result == null || !result.IsPresent)
					{ return; }
				}
				int index = result.Index;
				SetAutoConfiguration(index);
			}
			// Runs for every content-type change, whichever branch was taken. The call is bound at
			// runtime, so the object must expose a parameterless AddDefaultPluginFromEditor.
			var editableControl = CurrentListItemVM;
			if(editableControl!=null)
			((dynamic)editableControl).AddDefaultPluginFromEditor();
		}
		/// <summary>
		/// Only resizes of list-type containers count. If the resize pushed the item to a later
		/// row, filling restarts at the first container after its old position in row-major order.
		/// Otherwise it restarts at the item's own index. Example: starting at (2,1), the first
		/// container with row above 2, or row 2 with column above 1, is chosen.
		/// </summary>
		internal virtual void OnCellsResized(object ElementMove)
		{
			if (!(ElementMove is ItemMove itemMove))
			{ return; }
			if (!(itemMove.Item is CellContainer item &&
				item.Cells?.FirstOrDefault()?.Contents?.FirstOrDefault()?.ContentType == ListItemContentType))
			{ return; }
			int index = 0;
			//Resized element moved
			if (itemMove.ItemEndingPosition.Row > itemMove.ItemStartingPosition.Row)
			{
				// This searches the ordered list, so the index matches the filling order; a
				// missing match gives IndexOf -1.
				CellContainer moveElement = OrderedCellContainers.Where(element => element.Row > itemMove.ItemStartingPosition.Row ||
					(element.Row == itemMove.ItemStartingPosition.Row && element.Column > itemMove.ItemStartingPosition.Column))
					.FirstOrDefault();
				index = OrderedCellContainers.IndexOf(moveElement);
			}

			//Resized element resized
			else
			{
				ItemPresence result = CheckCellContainerPresence(item);
				if (result == null || result?.IsPresent == false)
				{ return; }
				index = result.Index;
			}
			SetAutoConfiguration(index);
		}
		/// <summary>
		/// Only list-type moves are kept. Because OrderBy is stable, sorting by column and then by
		/// row yields row-major order by ending position, and the earliest move decides the restart
		/// index. The argument must be a runtime sequence of ItemMove; any other sequence is
		/// ignored.
		/// </summary>
		internal virtual void OnCellsMoved(IEnumerable<object> itemsMoves)
		{
			if (itemsMoves == null || itemsMoves?.Count() < 1 || !(itemsMoves is IEnumerable <ItemMove> itemMoves))
			{ return; }
			var sortedItemMoves = itemMoves.Where(element =>
				element.Item is CellContainer movedCellContainer &&
				movedCellContainer.Cells[0]?.Contents[0]?.ContentType == ListItemContentType)
				.OrderBy(element => element.ItemEndingPosition.Column).
				OrderBy(element => element.ItemEndingPosition.Row).
				ToList();
			ItemMove firstItemMove = sortedItemMoves?.FirstOrDefault();
			if (firstItemMove == null || !(firstItemMove?.Item is CellContainer item))
			{ return; }
			int index = 0;
			//The firstly moved item has been moved up
			if (firstItemMove.ItemEndingPosition.Row < firstItemMove.ItemStartingPosition.Row)
			{
				ItemPresence result = CheckCellContainerPresence(item);
				if (result == null || result?.IsPresent == false)
				{ return; }
				index = result.Index;
			}
			//possible left or right move: both must be in the same row
			else if (firstItemMove.ItemEndingPosition.Row == firstItemMove.ItemStartingPosition.Row)
			{
				//The item has been moved on the same position
				if (firstItemMove.ItemEndingPosition.Column == firstItemMove.ItemStartingPosition.Column)
				{ return; }
				//The item has been moved to the left
				else if (firstItemMove.ItemEndingPosition.Column < firstItemMove.ItemStartingPosition.Column)
				{
					ItemPresence result = CheckCellContainerPresence(item);
					if (result == null || result?.IsPresent == false)
					{ return; }
					index = result.Index;
				}
				//The item has been moved to the right, so the starting index will be the index of the first cell container with same row but greater column
				else if (firstItemMove.ItemEndingPosition.Column > firstItemMove.ItemStartingPosition.Column)
				{
					CellContainer firstGridItem = OrderedCellContainers.Where(element =>
					element.Row > firstItemMove.ItemStartingPosition.Row ||
					(element.Row == firstItemMove.ItemStartingPosition.Row && element.Column > firstItemMove.ItemStartingPosition.Column)).FirstOrDefault();
					index = OrderedCellContainers.IndexOf(firstGridItem);
				}
			}
			//The firstly moved item has been moved down
			else if (firstItemMove.ItemEndingPosition.Row > firstItemMove.ItemStartingPosition.Row)
			{
				CellContainer firstGridItem = OrderedCellContainers.Where(element => element.Row > firstItemMove.ItemStartingPosition.Row ||
					(element.Row == firstItemMove.ItemStartingPosition.Row && element.Column > firstItemMove.ItemStartingPosition.Column)).FirstOrDefault();
				index = OrderedCellContainers.IndexOf(firstGridItem);
			}
			SetAutoConfiguration(index);
		}

		/// <summary>
		/// Restarts at the index of the dictionary's first entry as enumerated, provided that key
		/// is a tracked cell container, cell or content.
		/// </summary>
		internal virtual void CellsMoved(Dictionary<object, GridPosition> startingPosition)
		{
			if (!startingPosition.Any())
			{ return; }
			var sortedByPositionStartingPositions = startingPosition.OrderBy(element => element.Value?.Column).OrderBy(element => element.Value?.Row);
			object lastedResizedElement = startingPosition.FirstOrDefault().Key;
			if (lastedResizedElement == null)
			{ return; }
			ItemPresence result = CheckCellContainerPresence(lastedResizedElement);
			if (result == null || result?.IsPresent == false)
			{ return; };
			SetAutoConfiguration(result.Index);
		}

		#region Checks and remove not necessary cell containers

		/// <summary>
		/// Flags a removal only for list-type containers, which blocks AddContentToConfigure until
		/// the removal handler clears the flag.
		/// </summary>
		private void CellContainersVM_ItemRemoving(object sender, ItemEventArgs e)
		{
			if (!(e.Item is CellContainer cellCointainer) ||
				!CheckContentType(cellCointainer))
			{ return; }
			IsRemoving = true;
		}
		/// <summary>
		/// The index is read before the container leaves the tracked list, so refilling starts
		/// where it used to be. IsRemoving is cleared only on this path; when the container was not
		/// tracked, the method returns first and the flag keeps its value.
		/// </summary>
		private void CellContainersVM_ItemRemoved(object sender, ItemEventArgs e)
		{
			if (!(e.Item is CellContainer cellCointainer))
			{ return; }
			ItemPresence result = CheckCellContainerPresence(cellCointainer);
			if (result == null || result?.IsPresent == false)
			{ return; }
			CellContainers.Remove(cellCointainer);
			int index = result.Index;
			SetAutoConfiguration(index);
			IsRemoving = false;
		}
		/// <summary>
		/// Presence is tested by ID, while List.Remove matches with the list's equality comparison
		/// on the instance itself.
		/// </summary>
		private void ContentsVM_ItemRemoved(object sender, ItemEventArgs e)
		{

			object item = e.Item;
			if (!(item is Content content) || !CheckContentType(content))
			{ return; }
			if (Contents.Any(element => element.ID == content.ID))
			{ Contents.Remove(content); }
		}

		/// <summary>
		/// Keeps only items of the current grid. Contents whose cell or container is missing
		/// compare as null and are dropped as well, given a non-null current grid ID.
		/// </summary>
		public virtual void ClearRedundantItems()
		{
			if (CurrentStateService.CurrentGrid == null)
			{ return; }
			if (CellContainers != null)
			{ CellContainers.RemoveAll(element => element.Grid_ID != CurrentStateService.CurrentGrid.ID); }
			if (Contents != null)
			{ Contents.RemoveAll(element => element.Cell?.CellContainer?.Grid_ID != CurrentStateService.CurrentGrid.ID); }
		}


		/// <summary>
		/// Returns true only when both the content and its container are newly tracked. The content
		/// stays added even when false is returned later, because its container is missing or
		/// already tracked. Example: a second content in an already tracked container is added but
		/// returns false.
		/// </summary>
		public virtual bool AddContentToConfigure(Content content)
		{
			if (content == null || IsRemoving)
			{ return false; }
			if (Contents != null && Contents.Any(element => element.ID == content.ID))
			{ return false; }
			Contents = Contents ?? new List<Content>();
			Contents.Add(content);
			CellContainer addedCellContainer = content?.Cell?.CellContainer;
			if (addedCellContainer == null)
			{return false; }
			if (CellContainers != null &&
				CellContainers.Any(element => element.ID == addedCellContainer.ID))
			{ return false; }
			CellContainers = CellContainers ?? new List<CellContainer>();
			CellContainers.Add(addedCellContainer);
			return true;
		}

		/// <summary>
		/// Removes the content and then its container, and refills from the container's former
		/// index; a container that is not tracked leaves the grid as it is.
		/// </summary>
		internal virtual void RemoveConfiguredContent(Content content)
		{
			if (content == null||Contents==null||
				Contents?.Count <1)
				return;
			if (Contents.Any(element => element.ID == content.ID))
			{ Contents.Remove(content); }
			if (CellContainers==null||
				CellContainers?.Count<1)
			{ return; }
			CellContainer removedSourceCellContainer = content.Cell?.CellContainer;
			if (removedSourceCellContainer == null)
			{ return; }
			ItemPresence result = CheckCellContainerPresence(removedSourceCellContainer);
			if (result == null || result?.IsPresent == false)
			{ return; }
			CellContainers.Remove(removedSourceCellContainer);
			SetAutoConfiguration(result.Index);
		}

		#endregion
		/// <summary>
		/// For containers and cells, only the first content of the first cell is looked at.
		/// </summary>
		internal bool CheckContentType(object item)
		{
			if (item is CellContainer cc &&
				  cc.Cells?.FirstOrDefault()?.Contents?.FirstOrDefault()?.ContentType == ListItemContentType)
				return true;
			else if (item is Cell c &&
				 c.Contents?.FirstOrDefault()?.ContentType == ListItemContentType)
				return true;
			else if (item is Content vm && vm.ContentType == ListItemContentType)
				return true;
			return false;
		}

		/// <summary>
		/// Matches by ID on a copy of the ordered list but takes the index with IndexOf, which
		/// compares the instance itself; a different instance with the same ID yields index -1.
		/// </summary>
		internal ItemPresence CheckCellContainerPresence(CellContainer cellContainer)
		{
			if (cellContainer == null)
			{ return null; }
			var grid = new List<CellContainer>(OrderedCellContainers);
			if (!grid.Any(element => element.ID == cellContainer.ID))
			{ return null; }
			int index = grid.IndexOf(cellContainer);
			return new ItemPresence(true, index);
		}
		/// <summary>
		/// The Cell and Content overloads are chosen at compile time; the object overload below
		/// does the same unwrapping by runtime type.
		/// </summary>
		internal ItemPresence CheckCellContainerPresence(Cell cell)
		{
			CellContainer cellContainer = cell?.CellContainer;
			if (cellContainer == null)
			{ return null; }
			return CheckCellContainerPresence(cellContainer);
		}
		internal ItemPresence CheckCellContainerPresence(Content content)
		{
			CellContainer cellContainer = content?.Cell?.CellContainer;
			if (cellContainer == null)
			{ return null; }
			return CheckCellContainerPresence(cellContainer);
		}
		/// <summary>
		/// Accepts a CellContainer, Cell or Content and returns null for any other type or for a
		/// null chain.
		/// </summary>
		internal ItemPresence CheckCellContainerPresence(object item)
		{
			if (item == null)
			{ return null; }
			CellContainer cellContainer = null;
			if (item is CellContainer cc)
			{
				cellContainer = cc;
			}
			else if (item is Cell cell)
			{
				cellContainer = cell.CellContainer;
			}
			else if (item is Content c)
			{
				cellContainer = c.Cell?.CellContainer;
			}
			if (cellContainer == null)
			{ return null; }
			return CheckCellContainerPresence(cellContainer);
		}

		/// <summary>
		/// The index is a position in Contents, which follows insertion order rather than grid
		/// order.
		/// </summary>
		internal ItemPresence CheckContentPresence(Content content)
		{
			if (Contents == null)
			{ return null; }
			if (Contents.Any(element => element.ID == content?.ID))
			{
				int index = Contents.IndexOf(content);
				return new ItemPresence(true, index);
			}
			return null;
		}

		/// <summary>
		/// Decides, from the type of the page on top of the navigation stack, whether
		/// settings-driven updates may run.
		/// </summary>
		private bool CanSetBySettings()
		{
			bool canSet = false;
			if (CurrentPage == null ||
				!(CurrentPage is GridEditorView) ||
				!(CurrentPage is PlayerPlayStructure))
			{
				canSet = true;
			}
			return canSet;
		}

		/// <summary>
		/// TSender is inferred as IControlHelperBase and TArgs as object, so subscribers must use
		/// those type arguments to receive it.
		/// </summary>
		public virtual void DisplayError(string messagingCenterMessage, object errorValue)
		{
			MessagingCenter.Send(this, messagingCenterMessage, errorValue);
		}

		/// <summary>
		/// Order matters: Disposing is raised first, then the messaging and static event
		/// subscriptions are removed, and Disposed is raised last.
		/// </summary>
		public virtual void Dispose()
		{
			Disposing?.Invoke(this, EventArgs.Empty);
			UnsubscribeFromMessaging();
			PlayerViewModel.GridChange -= GridsVM_PropertyChanging;
			PlayerViewModel.GridAppeared -= PlayerViewModel_GridAppeared;
			IControlsHelper.ConfigurationAutoSet -= IControlsHelper_ConfigurationAutoSet;

			IControlsHelper.AssociatedItemsSet -= IControlsHelper_AssociatedItemsSet;

			IControlsHelper.MoreItemsSet -= IControlsHelper_MoreItemsSet;

			IControlsHelper.AssociatedItemsSet -= IControlsHelper_AssociatedItemsSet;
			Disposed?.Invoke(this, EventArgs.Empty);
		}

		private void ContentsVM_ItemAdded1(object sender, ItemEventArgs e)
		{

		}

		/// <summary>
		/// Clears tracked contents when the watched object reports a change to its Current
		/// property.
		/// </summary>
		private void VMGrids_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Current")
			{
				Contents.Clear();
			}
		}

		public void CellsAdded(IEnumerable<object> cells)
		{

		}

		internal void UserDB_UserSettingsSaved(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// A Row or Column change restarts filling at 0 only when the last container of the current
		/// grid holds list-type content.
		/// </summary>
		private void CellContainersVM_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Column" || e.PropertyName == "Row")
			{
				CellContainer lastCellContainer = CurrentStateService.CurrentGrid.CellContainers?.LastOrDefault();
				if (lastCellContainer == null)
				{ return; }
				var cells = lastCellContainer.Cells;
				if (cells.Any())
				{
					var contents = cells.FirstOrDefault().Contents;
					if (contents.Any())
					{
						if (contents.FirstOrDefault().ContentType != ListItemContentType)
						{ return; }
						SetAutoConfiguration(0);
					}
				}
			}
		}

		/// <summary>
		/// Both conditions must hold: the type must equal ListItemContentType and also the helper's
		/// LastContentType. Example: list type "A" with LastContentType "B" returns without
		/// refilling.
		/// </summary>
		private void ContentsVM_ItemAdded(object sender, ItemEventArgs e)
		{
			if (e.Item == null)
			{ return; }
			if (!(e.Item is Content content))
			{ return; }
			if (content.ContentType != ListItemContentType || content.ContentType != IControlsHelper.LastContentType)
			{ return; }
			SetAutoConfiguration(0);
		}

		/// <summary>
		/// Uses the current content, or otherwise the first content of the current cell, and drops
		/// it from the configuration when it is no longer list-type.
		/// </summary>
		private void ContentsVM_ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != "ContentType" && e.PropertyName != "Value")
			{ return; }
			Content content = CurrentStateService.CurrentContent;
			if (content == null)
			{
				content = CurrentStateService.CurrentCell.Contents.FirstOrDefault();
				if (content == null)
				{ return; }
			}
			if (content.ContentType != ListItemContentType)
			{
				RemoveConfiguredContent(content);
			}
		}

		/// <summary>
		/// Uses the same double type test as ContentsVM_ItemAdded before restarting at 0.
		/// </summary>
		private void ContentsVM_ItemRemoved1(object sender, ItemEventArgs e)
		{
			if (!(e.Item is Content content))
			{ return; }
			if (content.ContentType != ListItemContentType || content.ContentType != IControlsHelper.LastContentType)
			{ return; }
			SetAutoConfiguration(0);
		}

		private void CellContainersVM_CellContainerDeleted(object sender, ItemEventArgs e)
		{
			SetAutoConfiguration(0);
		}

		/// <summary>
		/// Acts only outside the player, when the Items property changes and the current cell's
		/// first content is list-type.
		/// </summary>
		private void ContentsVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != "Items" ||
				AppViewModel.App.IsPlayer ||
				!CurrentStateService.CurrentCell.Contents.Any() ||
				CurrentStateService.CurrentCell.Contents.FirstOrDefault().ContentType != ListItemContentType)
			{ return; }
			SetAutoConfiguration(0);
		}

		public void RefreshAfterDelete(int deletedUserSettingsListItemIndex)
		{

		}
	}
}
