/*
 * Runs the grid editor's edit commands (applying a cell style, adding and deleting containers and
 * cells), saving, leaving the editor, and undo/redo. Each edit appends EntityAction records,
 * tagged with SaveVersion, to one tracker list per entity kind. Edits are bracketed by
 * PreSaveUndoRedo and SaveUndoRedo. The first trims tracker entries past the current snapshot when
 * the user has undone. The second stores the end index of every tracker as a new StateSnapshot.
 * Saving happens in two steps: saveCommand only queues the current snapshot in
 * ToSaveOnDisposeSnapshot, and HandleSaveStateChanges later persists it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Xml.Linq;
using Matrix.Helpers;
using Matrix.Services;
using Matrix.Shared.Enums;
using Matrix.Shared.Models;
using Matrix.Shared.Services;
using Matrix.Shared.Utility.Descriptors;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.CustomGrid;
using Matrix.View.Controls.CustomGrid.Utilities.Generics;
using Matrix.View.Editor;
using Matrix.View.Player;
using Matrix.View.Popup.GridEditorView;
using Newtonsoft.Json;
using SkiaSharp;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms.Internals;
using Xamarin.Forms;
using Cell = Matrix.Shared.Models.Cell;
using GridPosition = Matrix.View.Controls.CustomGrid.Utilities.Generics.GridPosition;

namespace Matrix.ViewModels
{
	public partial class GridEditorViewModel : EditorBaseViewModel
	{
		/// <summary>
		/// Sets every selected cell's style ID, then copies each style property onto any same-named
		/// property of the cell's displayed control value, recording old and new values for undo.
		/// </summary>
		private void applyCellStyleToSelectedCells(object arg)
		{
			if(!(arg is CellStyle cellStyle)
				|| LocalSelectedCellDescriptors == null || LocalSelectedCellDescriptors.Count == 0)
				return;
			isApllyingCellStyle = true;
			try
			{
				SelectedCellStyle = cellStyle;
				// Reflecting over the interface type yields only the properties it declares, so
				// CellStyle members outside ICellStyleDesign are never copied to content.
				PropertyInfo[] cellStyleProperties = cellStyle.GetType().GetInterface("ICellStyleDesign").GetProperties();
				if (cellStyleProperties == null)
					return;

				// PreSaveUndoRedo must run while saving is still enabled so it can trim trackers.
				// While saving is disabled, any PreSaveUndoRedo or SaveUndoRedo reached inside the
				// loop returns early, so the whole batch becomes one snapshot.
				updateDescriptors = true;
				PreSaveUndoRedo();
				undoRedoManager.EnableSaving(false);
				foreach (CellDescriptor cellDescriptor in LocalSelectedCellDescriptors)
				{
					Cell newCell = cellDescriptor.AssociatedCell;
					// The old style ID is kept so the descriptor tracker entry can hold both the
					// previous and the new value.
					var cellStyleId = newCell.Cell_StyleId;
					newCell.Cell_StyleId = cellStyle.ID;
					AfectedCellsTracker.Add(new EntityAction<Cell>(EntityEditingStatus.Modified,
						newCell, SaveVersion));

					AfectedCellDescriptorTracker.Add(new EntityAction<CellDescriptor>(EntityEditingStatus.Modified,
						cellDescriptor, cellStyleId, newCell.Cell_StyleId, SaveVersion, nameof(Matrix.Shared.Models.Cell.Cell_StyleId)));

					// Apply same cellStyle properties to content
					dynamic contentObject = cellDescriptor?.DisplayedIControlViewModel?.CurrentValue;
					// A cell with no displayed control, or whose value has no public properties,
					// still gets the new style ID; only the content copy is skipped.
					PropertyInfo[] contentProperties = contentObject?.GetType().GetProperties();

					if (contentProperties == null || contentProperties.Length == 0)
						continue;

					foreach (PropertyInfo cellStyleProperty in cellStyleProperties)
					{
						// Matching is by name only; if the types differ, SetValue throws and the
						// catch below ends the whole batch.
						var contentProperty = contentProperties.Where(e => e.Name == cellStyleProperty.Name)?.FirstOrDefault();
						if (contentProperty == null)
							continue;

						// The content value is read before and after the property is set, and the
						// pair is stored as the old and new values of this step.
						var prerevisionValue = cellDescriptor.DisplayedContent.Value;
						var revisionValue = cellStyleProperty.GetValue(cellStyle);

						contentProperty.SetValue(contentObject, revisionValue);
						var postrevisionValue = cellDescriptor.DisplayedContent.Value;

						AfectedContentsTracker.Add(new EntityAction<Content>(EntityEditingStatus.Modified, cellDescriptor.DisplayedContent, SaveVersion));
						AfectedCellDescriptorTracker.Add(new EntityAction<CellDescriptor>(EntityEditingStatus.Modified, cellDescriptor, prerevisionValue, postrevisionValue, SaveVersion));

					}

				}
				// Saving must be re-enabled first, otherwise SaveUndoRedo would return without
				// creating the snapshot.
				undoRedoManager.EnableSaving(true);
				SaveUndoRedo();
				updateDescriptors = false;
			}
			catch (System.Exception e)
			{
				var errorMessage = "Exception catched on GridEditorViewModel.applyCellStyleToSelectedCells(): " + e.Message;
				// Saving is turned back on so later edits still create snapshots; no snapshot is
				// taken for the interrupted batch.
				undoRedoManager.EnableSaving(true);
				updateDescriptors = false;
			}
			isApllyingCellStyle = false;
		}

		/// <summary>
		/// Persists a queued snapshot, or queues one when none is pending. After saveCommand has
		/// set ToSaveOnDisposeSnapshot, the first branch writes everything and clears it. When
		/// nothing is queued but a current snapshot exists, a fresh root snapshot is queued, so the
		/// next call takes the first branch.
		/// </summary>
		public async Task HandleSaveStateChanges()
		{	
			
			try
			{
				if (ToSaveOnDisposeSnapshot != null)
				{
					LoadStateFromCurrentState(ToSaveOnDisposeSnapshot, CurrentStateSnapshot);

					// The preview image is written first so WorkingGrid.PreviewImage already holds
					// the new relative path when the grid is edited and the unit of work
					// completes.
					await savePreviewImage();
					await persistAfectedEntities();
					await unitOfWork.GridRepository.EditAsync(WorkingGrid);
					await unitOfWork.CompleteAsync();
					// Only the starting grid passes its preview on to its structure set.
					if (workingGrid.IsStartingGrid)
						await structureSetService.SetPreviewImage(SelectedStructureSet.ID, workingGrid.PreviewImage);
					// These paths become the saved baseline for the current source images and
					// background image.
					sourceImagesPathSaved = getAllCurrentContentSourceImagesPath();
					gridBackgroundImagePathSaved = getCurrentGridBackgroundImagePath();

					ToSaveOnDisposeSnapshot = null;
				}
				else if (CurrentStateSnapshot != null)
				{
					ToSaveOnDisposeSnapshot = StateSnapshot.RootSnapshot();
					LoadStateFromCurrentState(ToSaveOnDisposeSnapshot, CurrentStateSnapshot);
				}

			}
			catch (Exception ex)
			{
				await MainPage.DisplayAlert("Error during save", ex.Message ?? "", "Ok");
			}
		}
		/// <summary>
		/// Writes PreviewImage as a new file under the app folder in a subfolder named after the
		/// structure set's DBName. It deletes the previous preview file first, then stores the
		/// relative path on both the current grid and WorkingGrid.
		/// </summary>
		private async Task savePreviewImage(string suffix = ".png", int retryCount = 0)
		{
			var folderPath = Matrix.Shared.ViewModels.AppViewModel.Folder;
			var structureDBName = SelectedStructureSet?.DBName;

			try
			{
				if (string.IsNullOrEmpty(structureDBName) || PreviewImage == null)
					return;

				// Delete old image first
				var oldFilePath = Path.Combine(folderPath, workingGrid.PreviewImage);
				var oldPathOnDevice = Path.Combine(Matrix.Shared.ViewModels.AppViewModel.Folder, oldFilePath);
				if (File.Exists(oldPathOnDevice))
					File.Delete(oldPathOnDevice);

				// Create new file path with proper structure
				var contentFile = Path.Combine(structureDBName, $"{Guid.NewGuid()}{suffix}");
				var pathOnDevice = Path.Combine(folderPath, contentFile);
				
				fileService.SaveFile(pathOnDevice, PreviewImage);
				currentStateService.CurrentGrid.PreviewImage = contentFile;
				WorkingGrid.PreviewImage = contentFile;

			}
			catch (IOException ioEx) when (retryCount < 3 && (ioEx.Message.Contains("already exists") || ioEx.Message.Contains("being used by another process")))
			{
				await savePreviewImage("_" + suffix, retryCount + 1);
			}
			catch (Exception ex)
			{
				var errorMessage = $"Error saving grid preview: {ex.GetType().Name} - {ex.Message}";
				await MainPage.DisplayAlert("Error Saving Preview", errorMessage, "OK");
			}
		}
		/// <summary>
		/// Deletes the given containers as one undo step, then leaves multi-selection and clears
		/// the grid's selection. A null argument does nothing.
		/// </summary>
		private async Task deleteCommand(object arg)
		{
			if (arg == null)			
				return;

			PreSaveUndoRedo();
			await deleteContainer(arg);
			SaveUndoRedo();

			SwitchToSingleSelectionMode();
			CustomGrid.CurrentCustomGrid.ClearSelection();
		}

		/// <summary>
		/// Saves nothing itself. It clears the unsaved flag, takes a screenshot, and removes any
		/// player page for the current grid from the stack. It then queues the current snapshot for
		/// HandleSaveStateChanges.
		/// </summary>
		async Task saveCommand(object arg)
		{
			if (arg is GridEditorView gev)
			{									
				UnsavedChangesPresent = false;
				await gev.MakeScreenshot();
				await navigationService.RemovePageFromStack<PlayerPlayStructure>((currentStateService.CurrentGrid.ID));
				ToSaveOnDisposeSnapshot = CurrentStateSnapshot;
			}

		}

		/// <summary>
		/// Returns null when arg is not an IEnumerable&lt;object&gt;, and drops items that are not
		/// descriptors: [d1, "x", d2] gives [d1, d2].
		/// </summary>
		List<CellContainerDescriptor> CastToCellContainerDescriptorList(object arg)
			=> ((arg as IEnumerable<object>)?.ToList())?.ConvertAll(item => item as CellContainerDescriptor).Where(descriptor => descriptor != null).ToList();

		/// <summary>
		/// Records Deleted actions for every content, plugin configuration, plugin and cell, and
		/// then for the container, before removing it and its descriptor. It does not bracket
		/// itself with undo calls; callers must.
		/// </summary>
		async Task DeleteSingleContainer(CellContainerDescriptor descriptor)
		{
			CellContainer container = descriptor.AssociatedCellContainer;
			foreach (var c in container.Cells)
			{
				if (Cells.Contains(c))
					Cells.Remove(c);

				foreach (var content in c.Contents)
				{
					AfectedContentsTracker.Add(new EntityAction<Content>(EntityEditingStatus.Deleted, content, SaveVersion));

					// Clearing this flag lets addCellContainerCommand offer special content types
					// again.
					if (IsSpecialIControlDisplayed && CheckForSpecialContentType(content.ContentType))
						IsSpecialIControlDisplayed = false;
					// Source images of deleted TextImage content are queued for removal unless
					// they are symbol images.
					if (content.ContentType.Contains("TextImage"))
					{
						var textImageConf = JsonConvert.DeserializeObject<TextImageConf>(content.Value);
						if (!string.IsNullOrEmpty(textImageConf.SourceImagePath) && !textImageConf.IsSymbolImage)
							sourceImagesPathToRemove.Add(textImageConf.SourceImagePath);
					}
				}
					

				// No plugin is removed in this loop, so IndexOf(ep) equals i; three plugins record
				// positions (2,3), (1,3), (0,3). Only the first configuration of each plugin is
				// recorded.
				for (int i = c.ExecutionPlugins.Count - 1; i >= 0; i--)
				{
					ExecutionPlugin ep = c.ExecutionPlugins[i];
					AfectedConfigurationsTracker.Add(new EntityAction<Configuration>(EntityEditingStatus.Deleted,
						ep.Configurations.FirstOrDefault(), SaveVersion));

					var pos = new ExecutionPluginPosition(c.ExecutionPlugins.IndexOf(ep), c.ExecutionPlugins.Count);

					AfectedExecutionPluginsTracker.Add(new EntityAction<ExecutionPlugin>(EntityEditingStatus.Deleted,
						ep, pos, pos, SaveVersion));
				}
				AfectedCellsTracker.Add(new EntityAction<Matrix.Shared.Models.Cell>(EntityEditingStatus.Deleted, c, SaveVersion));
			}

			// Add the parent CellContainer tracker
			AfectedCellContainerTracker.Add(new EntityAction<CellContainer>(EntityEditingStatus.Deleted, container, SaveVersion));

			// Remove the CellContainer from the grid editor
			CellContainers.Remove(container);

			// Remove the descriptor from the collection
			removeCellContainerDescriptor(container);
		}

		private async Task deleteContainer(object arg)
		{
			List<CellContainerDescriptor> descriptors = CastToCellContainerDescriptorList(arg);

			if (descriptors is null)
				return;

			foreach (CellContainerDescriptor d in descriptors)
				await DeleteSingleContainer(d);

		}

		/// <summary>
		/// Visits every position covered by the selection's row and column spans, and deletes the
		/// container whose span covers it. A container at Row 1 with RowSpan 2 covers rows 1 and 2,
		/// because 1 + 2 - 1 = 2. No undo bracketing is done here.
		/// </summary>
		private async Task DeleteAllCellContainersInGridPosition(GridPosition selectedGridPos)
		{
			// Loop through each grid position based on row and column spans
			for (int i = 0; i < selectedGridPos.RowSpan; i++)
			{
				for (int j = 0; j < selectedGridPos.ColumnSpan; j++)
				{
					int rowToCheck = selectedGridPos.Row + i;
					int columnToCheck = selectedGridPos.Column + j;

					// Find the CellContainerDescriptor that corresponds to the current grid position
					var descriptor = CellContainerDescriptors.FirstOrDefault(x =>
						x.Row <= rowToCheck && x.Row + x.RowSpan - 1 >= rowToCheck &&
						x.Column <= columnToCheck && x.Column + x.ColumnSpan - 1 >= columnToCheck);

					// If a descriptor is found, delete its container
					if (descriptor is not null)
					{
						await DeleteSingleContainer(descriptor); // Call the method to delete the container
					}
				}
			}
		}

		/// <summary>
		/// Deletes one cell as a single undo step, tracking contents, plugins and the cell like
		/// DeleteSingleContainer does. It then removes the cell from its container, its descriptor
		/// and the editor's Cells. Arguments that are not a Cell do nothing.
		/// </summary>
		async Task deleteCell(object arg)
		{
			if (arg is Matrix.Shared.Models.Cell cell)
			{
				var parentCellContainer = cell.CellContainer;

				PreSaveUndoRedo();

				foreach (var content in cell.Contents)
				{
					AfectedContentsTracker.Add(new EntityAction<Content>(EntityEditingStatus.Deleted, content, SaveVersion));
					if (IsSpecialIControlDisplayed && CheckForSpecialContentType(content.ContentType))
						IsSpecialIControlDisplayed = false;
						// Despite the indentation, this TextImage check runs for every content,
						// not only when the special flag was cleared.
						if (content.ContentType.Contains("TextImage"))
					{
						var textImageConf = JsonConvert.DeserializeObject<TextImageConf>(content.Value);
						if (!string.IsNullOrEmpty(textImageConf.SourceImagePath) && !textImageConf.IsSymbolImage)
							sourceImagesPathToRemove.Add(textImageConf.SourceImagePath);
					}
				}



				for (int i = cell.ExecutionPlugins.Count - 1; i >= 0; i--)
				{
					ExecutionPlugin ep = cell.ExecutionPlugins[i];

					AfectedConfigurationsTracker.Add(new EntityAction<Configuration>(EntityEditingStatus.Deleted,
						ep.Configurations.FirstOrDefault(), SaveVersion));

					var pos = new ExecutionPluginPosition(cell.ExecutionPlugins.IndexOf(ep), cell.ExecutionPlugins.Count);

					AfectedExecutionPluginsTracker.Add(new EntityAction<ExecutionPlugin>(EntityEditingStatus.Deleted,
						ep, pos, pos, SaveVersion));


				}

				AfectedCellsTracker.Add(new EntityAction<Matrix.Shared.Models.Cell>(EntityEditingStatus.Deleted,
					cell, SaveVersion));
				parentCellContainer.Cells?.Remove(cell);

				removeCellDescriptor(cell);
				Cells.Remove(cell);

				SaveUndoRedo();
			}
		}

		/// <summary>
		/// Adds containers of the default TextImage content type without showing the content-type
		/// popup.
		/// </summary>
		private async Task addDefaultCellContainer(object arg)
		{
			addCellContainer(arg, false);
		}

		private async Task addCellFolderCommand(object arg)
		{
			addCellContainer(arg, true);
		}

		/// <summary>
		/// Asks the user for a content type before adding containers. Special control types are
		/// offered only when exactly one empty position is selected and no special control is
		/// shown. A cancelled or blank choice adds nothing.
		/// </summary>
		private async Task addCellContainerCommand(object arg)
		{
			if (!(arg is IEnumerable<GridPosition>))
				return;

			var allowSpecialIControl = false;

			if (SelectedEmptyGridPositions?.Count == 1 && !IsSpecialIControlDisplayed)
				allowSpecialIControl = true;

			if (await navigationService.ShowPopupAsync<ContentTypesPopup>(
				new ContentTypesPopup(null, allowSpecialIControl)) is string
				result && !string.IsNullOrWhiteSpace(result))
			{
				addCellContainer(arg, false, result);
				// Once a special control is shown, the flag stays set until that content is
				// deleted.
				if (!IsSpecialIControlDisplayed)
					IsSpecialIControlDisplayed = CheckForSpecialContentType(result);
			}
		}

		/// <summary>
		/// Copies the positions into a fixed list first, so the loop is unaffected if the source
		/// sequence changes while containers are created. All containers become one undo step.
		/// </summary>
		private void addCellContainer(object arg, bool isFolder, string contentType = "Matrix.View.Controls.IControls.TextImage.TextImage")
		{
			if (arg is IEnumerable<GridPosition> selectedPositions)
			{
				var positions = new List<GridPosition>(selectedPositions);

				PreSaveUndoRedo();

				foreach (var pos in positions)
					createAndStoreCellContainer(pos, isFolder, contentType);

				SaveUndoRedo();
			}
		}

		/// <summary>
		/// Appends a default cell at the end of the container; its position is the current cell
		/// count, or 0 when the container has no cell list yet.
		/// </summary>
		private async Task addCell(object arg) {
			if (arg is CellContainer parentCellContainer)
			{
				Cell newCell = cellService.GenerateDefault(parentCellContainer.ID, parentCellContainer.Cells?.Count ?? 0);
				if (newCell != null)
				{
					PreSaveUndoRedo();


					parentCellContainer.Cells ??= new TableSource<Matrix.Shared.Models.Cell>(null);
					parentCellContainer.Cells.Add(newCell);

					AfectedCellsTracker.Add(new EntityAction<Matrix.Shared.Models.Cell>(EntityEditingStatus.Created, newCell, SaveVersion));

					Cells.Add(newCell);

					newCell.Contents.ForEach(content =>
					{
						AfectedContentsTracker.Add(new EntityAction<Content>(EntityEditingStatus.Created,
							content, SaveVersion));
					});
					// The selected container descriptor is used unless it belongs to another
					// container; in that case the descriptor is looked up by container ID.
					var cellContainerDescriptor = SelectedCellContainerDescriptor;
					if (SelectedCellContainerDescriptor?.AssociatedCellContainer.ID != parentCellContainer.ID)
						cellContainerDescriptor = CellContainerDescriptors.FirstOrDefault(element => element.AssociatedCellContainer?.ID == parentCellContainer.ID);

					CellDescriptor cd = addCellDescriptor(newCell, cellContainerDescriptor);
					// A container of one cell listed no cards: the list now shows all its cells.
					setCellDescriptors(cellContainerDescriptor.LoadedCellDescriptors);

					AfectedCellDescriptorTracker.Add(
						new EntityAction<CellDescriptor>(EntityEditingStatus.Created, cd, SaveVersion));

					SaveUndoRedo();
				}
			}
		}

		/// <summary>
		/// Any exception from the save prompt or from navigation is caught and ignored, leaving the
		/// editor open.
		/// </summary>
		async Task goToHomeAsync(object sender)
		{
			try
			{
				await ManageUnsavedDataRequest(sender as GridEditorView);
				navigationService.NavigateTo<StructureSetsView>(() => new StructureSetsView());
			}
			catch (Exception)
			{

			}

		}
		async Task goBackToGridsAsync(object sender)
		{
			try
			{
				await ManageUnsavedDataRequest(sender as GridEditorView);
				navigationService.NavigateTo<GridsView>(() => new GridsView());
			}
			catch (Exception)
			{

			}

		}

		async Task goToPlayerPlayStructureAsync(object sender)
		{
			try
			{
				await ManageUnsavedDataRequest(sender as GridEditorView);

				// The player flag is set before navigating to the player page for the current
				// grid.
				AppViewModel.App.IsPlayer = true;
				await navigationService.NavigateTo<PlayerPlayStructure>(() => new PlayerPlayStructure(currentStateService.CurrentGrid.ID), currentStateService.CurrentGrid.ID);
			}
			catch (Exception)
			{

			}

		}

		/// <summary>
		/// With unsaved changes, accepting queues the snapshot through saveCommand and then
		/// persists it; declining clears PrevGridID and persists nothing. Without unsaved changes,
		/// HandleSaveStateChanges still runs: it persists only a previously queued snapshot,
		/// otherwise it queues a root one. If gev is null, saveCommand queues nothing.
		/// </summary>
		private async Task ManageUnsavedDataRequest(GridEditorView gev)
		{


			if (UnsavedChangesPresent)
			{
				if (await showUnsavedChangesAlertAsync())
				{
					await saveCommand(gev);
					await HandleSaveStateChanges();
				}
				else
				{
					GridEditorView.PrevGridID = null;
				}
			}
			else
			{
			
				await HandleSaveStateChanges();
			}
		}

		/// <summary>
		/// The texts are looked up through the app's TranslateConverter resource; the result is
		/// true when the user picks the Save option.
		/// </summary>
		private async Task<bool> showUnsavedChangesAlertAsync()
		{
			var tConverter = Application.Current.Resources["TranslateConverter"] as TranslateConverter;
			var title = tConverter.Convert("UnsavedChanges", null, null, null).ToString();
			var message = tConverter.Convert("WantSaveGridEditorDescription", null, null, null).ToString();
			var acceptOption = tConverter.Convert("Save", null, null, null).ToString();
			var declineOption = tConverter.Convert("NotSave", null, null, null).ToString();

			return await MainPage.DisplayAlert(title, message, acceptOption, declineOption);
		}

		private void updateSelectedCell(object newValue)
		{
			try
			{
				if (newValue is Cell cell)
					SelectedCell = cell;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// LoadSequentialState receives both the target snapshot and the still-current one, so
		/// CurrentStateSnapshot must be updated only after loading. A null result means there is
		/// nothing to undo.
		/// </summary>
		private void undoCommand()
		{
			StateSnapshot snapshot = undoRedoManager.Undo();
			if (snapshot != null)
			{
				LoadSequentialState(snapshot, CurrentStateSnapshot);
				CurrentStateSnapshot = snapshot;
			}
		}

		private void redoCommand()
		{
			StateSnapshot snapshot = undoRedoManager.Redo();
			if (snapshot != null)
			{
				LoadSequentialState(snapshot, CurrentStateSnapshot);
				CurrentStateSnapshot = snapshot;
			}
		}

		/// <summary>
		/// After an undo the current snapshot is no longer the last one. Tracker entries recorded
		/// after it are then dropped, so a new edit discards the redo history instead of mixing
		/// with it.
		/// </summary>
		public void PreSaveUndoRedo() {
			try
			{
				if (!undoRedoManager.isSavingEnabled())
					return;

				if (CurrentStateSnapshot == null)
					return;

				if (!undoRedoManager.isThisLastSnapshot(CurrentStateSnapshot))
					CropAffectedTrackersToState(CurrentStateSnapshot);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Checks run in priority order: with only the root state both buttons are off; at the root
		/// only redo is on; at the latest state only undo is on; otherwise both are on.
		/// </summary>
		void RefreshCanUndoRedo()
		{
			if (undoRedoManager.hasOnlyRootState())
			{
				CanRedo = false;
				CanUndo = false;

				return;
			}

			if (undoRedoManager.isAtRootState())
			{
				CanUndo = false;
				CanRedo = true;

				return;
			}

			if (undoRedoManager.AtLatestSavestate())
			{
				CanRedo = false;
				CanUndo = true;

				return;
			}

			CanUndo = true;
			CanRedo = true;
		}

		/// <summary>
		/// Each snapshot stores the index of the last entry in every tracker, which is -1 for an
		/// empty tracker. A root save skips setting the unsaved flag and refreshing the undo/redo
		/// buttons.
		/// </summary>
		public void SaveUndoRedo(bool isRootSave = false)
		{			
			if (!undoRedoManager.isSavingEnabled())
				return;

			StateSnapshot snapshot = undoRedoManager.SaveState(
				AfectedCellContainerTracker.Count - 1,
				AfectedCellsTracker.Count - 1,
				AfectedContentsTracker.Count - 1,
				AfectedConfigurationsTracker.Count - 1,
				AfectedExecutionPluginsTracker.Count - 1,
				AfectedCellDescriptorTracker.Count - 1,
				AfectedCellContainerDescriptorTracker.Count - 1,
				AfectedColumnsRowsTracker.Count - 1,
				AfectedGridPropertiesTracker.Count - 1,
				SaveVersion
				);


			CurrentStateSnapshot = snapshot;
			if (!isRootSave)
			{
				UnsavedChangesPresent = true;
				RefreshCanUndoRedo();
			}
			

		}
		/// <summary>
		/// Keeps entries 0 through each stored index. With 10 cell entries and CellIndex 6,
		/// RemoveRange(7, 3) leaves 7. An index of -1 clears the list, and an index at or beyond
		/// Count leaves it unchanged.
		/// </summary>
		private void CropAffectedTrackersToState(StateSnapshot snapshot)
		{

			if (snapshot.CellContainerIndex < AfectedCellContainerTracker.Count)
				AfectedCellContainerTracker.RemoveRange(snapshot.CellContainerIndex + 1,
					AfectedCellContainerTracker.Count - snapshot.CellContainerIndex - 1);

			if (snapshot.CellIndex < AfectedCellsTracker.Count)
				AfectedCellsTracker.RemoveRange(snapshot.CellIndex + 1,
					AfectedCellsTracker.Count - snapshot.CellIndex - 1);

			if (snapshot.ContentIndex < AfectedContentsTracker.Count)
				AfectedContentsTracker.RemoveRange(snapshot.ContentIndex + 1,
					AfectedContentsTracker.Count - snapshot.ContentIndex - 1);

			if (snapshot.ConfigurationIndex < AfectedConfigurationsTracker.Count)
				AfectedConfigurationsTracker.RemoveRange(snapshot.ConfigurationIndex + 1,
					AfectedConfigurationsTracker.Count - snapshot.ConfigurationIndex - 1);

			if (snapshot.ExecutionPluginIndex < AfectedExecutionPluginsTracker.Count)
				AfectedExecutionPluginsTracker.RemoveRange(snapshot.ExecutionPluginIndex + 1,
					AfectedExecutionPluginsTracker.Count - snapshot.ExecutionPluginIndex - 1);

			if (snapshot.CellDescriptorIndex < AfectedCellDescriptorTracker.Count)
				AfectedCellDescriptorTracker.RemoveRange(snapshot.CellDescriptorIndex + 1,
					AfectedCellDescriptorTracker.Count - snapshot.CellDescriptorIndex - 1);

			if (snapshot.CellContainerDescriptorIndex < AfectedCellContainerDescriptorTracker.Count)
				AfectedCellContainerDescriptorTracker.RemoveRange(snapshot.CellContainerDescriptorIndex + 1,
					AfectedCellContainerDescriptorTracker.Count - snapshot.CellContainerDescriptorIndex - 1);

			if (snapshot.ColumnsRowsIndex  < AfectedColumnsRowsTracker.Count) 
			AfectedColumnsRowsTracker.RemoveRange(snapshot.ColumnsRowsIndex +1, AfectedColumnsRowsTracker.Count - snapshot.ColumnsRowsIndex - 1);


			if (snapshot.GridPropertiesIndex < AfectedGridPropertiesTracker.Count)
				AfectedGridPropertiesTracker.RemoveRange(snapshot.GridPropertiesIndex + 1,
					AfectedGridPropertiesTracker.Count - snapshot.GridPropertiesIndex - 1);
		}

	}
}
