/*
 * Finds which CellSingleArea tiles in _baseGrid and which CustomGridCell views in _mainGrid
 * overlap a box, a grid position or the selected cell, and colours, indexes and tears down those
 * elements. GetOverlappedAreas does the rectangle test against the base grid, and the cell-finding
 * methods run it once per candidate cell, keeping cells whose tiles match a given set of areas.
 * The shared state read throughout is _baseGrid, _mainGrid, SelectedCell, SingleGridAreas and
 * CustomGridCellList. Dispose unhooks cell and selection-border events, queues binding-context
 * resets on the main thread, and clears the lists and bindings.
 */
#region usings

using System;
using Matrix.View.Controls.CustomGrid.ContentControls;
using Matrix.View.Controls.CustomGrid.SelectionControls;
using Matrix.View.Controls.IControls;
using Matrix.View.Controls.IControls.TextImage;
using Matrix.View.Controls.CustomGrid.Utilities.Generics;
using Matrix.View.Controls.EditorIControlPreviews;
using Xamarin.Forms;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

#endregion usings

namespace Matrix.View.Controls.CustomGrid
{
public partial class CustomGrid : Grid
{
	//We are storing 2 levels of positioning elements in the CustomGrid, a base grid and a main grid, the overlaying grid

	private List<Matrix.View.Controls.CustomGrid.ContentControls.CellSingleArea> GetOverlappedAreas(
		Double x,
		Double y,
		Double oppositeX,
		Double oppositeY)
	{
		// Stays null when no area matches, so callers get null rather than an empty list.
		List<Matrix.View.Controls.CustomGrid.ContentControls.CellSingleArea> overlaps = null;
		// At zero the widening steps below leave the box unchanged; a tolerance of 2 would turn a
		// box (10,10)-(50,50) into (8,8)-(52,52).
		var overlapTolerance = 0;

		x -= overlapTolerance;
		y -= overlapTolerance;
		oppositeX += overlapTolerance;
		oppositeY += overlapTolerance;

		// An area is kept when it overlaps the given box: its left and top edges lie before
		// oppositeX and oppositeY, and its far edges lie beyond x and y. An area that only touches
		// the box on an edge is left out.
		foreach (var element in _baseGrid.Children.Where(element => element is ContentControls.CellSingleArea cell && element.X < oppositeX && element.Y < oppositeY && cell.OppositeX > x && cell.OppositeY > y).ToList())
		{
			// The list is created only once an element has passed the filter.
			overlaps = overlaps ?? new List<CellSingleArea>();

			// The type was already tested in the filter; this pattern only yields a typed
			// reference to add.
			if (element is CellSingleArea area)
			{
				overlaps.Add(area);
			}
		}
		return overlaps;
	}

	/// <summary>
	/// Null position gives null; otherwise the search runs over SingleGridAreas.
	/// </summary>
	private List<Matrix.View.Controls.CustomGrid.ContentControls.CellSingleArea> GetOverlappedAreasByGridPosition(
		GridPosition gridPosition)
	{
		if (gridPosition == null)
		{
			return null;
		}

		return GetOverlappedAreasByGridPosition(gridPosition, SingleGridAreas);
	}

	/// <summary>
	/// Looks areas up by exact row and column, not by pixel bounds.
	/// </summary>
	private List<Matrix.View.Controls.CustomGrid.ContentControls.CellSingleArea> GetOverlappedAreasByGridPosition(
		GridPosition gridPosition,
		List<Matrix.View.Controls.CustomGrid.ContentControls.CellSingleArea> cellSingleAreas)
	{
		if (gridPosition == null)
		{
			return null;
		}

		// A null or empty source is returned as is, so the result is then that null or that same
		// empty list.
		if (cellSingleAreas == null || cellSingleAreas?.Count < 1)
		{
			return cellSingleAreas;
		}

		List<Matrix.View.Controls.CustomGrid.ContentControls.CellSingleArea> overlappedCellSingleAreas = null;
		// The end is exclusive: Row 2, RowSpan 2, Column 1, ColumnSpan 3 visits rows 2–3 by
		// columns 1–3, up to six areas.
		for (int row = gridPosition.Row; row < gridPosition.Row + gridPosition.RowSpan; row++)
		{
			for (int column = gridPosition.Column; column < gridPosition.Column + gridPosition.ColumnSpan; column++)
			{
				// The list exists after the first visited slot even if no area matches, so a
				// non-empty span yields an empty list while a zero span yields null.
				overlappedCellSingleAreas = overlappedCellSingleAreas ?? new List<CellSingleArea>();

				// Only the first area at a given row and column is taken.
				var overlappedCellSingleArea = cellSingleAreas.FirstOrDefault(element => element.Row == row && element.Column == column);
				if (overlappedCellSingleArea != null)
				{ 
					overlappedCellSingleAreas.Add(overlappedCellSingleArea);
				}
			}
		}
		return overlappedCellSingleAreas;
	}

	/// <summary>
	/// Picks _mainGrid cells, other than SelectedCell, that lie on the side of the selection toward
	/// which the last grabbed corner handle points.
	/// </summary>
	private List<Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell> GetPossibleFutureOverlappedCells()
	{
		List<Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell> overlappedCells = null;

		List<Xamarin.Forms.View> elementsToOverlap = null;

		// The handle's AutomationId names the corner; a blank id ends the search with null.
		var newElementHandlePosition = _selectionBorder.LastSelectedHandle.AutomationId;

		if (string.IsNullOrWhiteSpace(newElementHandlePosition))
		{
			return overlappedCells;
		}

		var masterList = _mainGrid.Children;

		try
		{
			// A handle name outside these four cases leaves elementsToOverlap null, so the result
			// is null.
			switch (newElementHandlePosition)
			{
				case "TopLeftHandle":
					// Top-left: cells starting at or above the selection's ending row and at or
					// left of its ending column.
					elementsToOverlap = _mainGrid.Children.Where(element => element is Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell cell && element != SelectedCell && cell.Row <= SelectedCell.EndingRow && cell.Column <= SelectedCell.EndingColumn).ToList();

					break;

				case "TopRightHandle":
				
					// Top-right: cells starting at or above the ending row whose ending column
					// reaches at least the selection's starting column.
					elementsToOverlap = _mainGrid.Children.Where(element => element is Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell cell && element != SelectedCell && cell.Row <= SelectedCell.EndingRow && cell.EndingColumn >= SelectedCell.Column).ToList();
					break;

				case "BottomLeftHandle":

					// Bottom-left: cells whose ending row reaches the selection's starting row and
					// that start at or left of its ending column.
					elementsToOverlap = _mainGrid.Children.Where(element => element is Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell cell && element != SelectedCell && cell.EndingRow >= SelectedCell.Row && cell.Column <= SelectedCell.EndingColumn).ToList();

					break;


				case "BottomRightHandle":
					// Bottom-right: cells whose ending row and ending column reach the selection's
					// starting row and column.
					elementsToOverlap = _mainGrid.Children.Where(element => element is Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell cell && element != SelectedCell && cell.EndingRow >= SelectedCell.Row && cell.EndingColumn >= SelectedCell.Column).ToList();
					break;
			}


			if (elementsToOverlap == null || elementsToOverlap?.Count < 1)
			{
				return overlappedCells;
			}

			foreach(var element in elementsToOverlap)
			{
				overlappedCells = overlappedCells ?? new List<CustomGridCell>();

				if (element is CustomGridCell cell)
				{
					overlappedCells.Add(cell);
				}
			}


		}
		catch (Exception ex)
		{
		}
		// An exception inside the try is swallowed and whatever was gathered by then, possibly
		// null, is returned.
		return overlappedCells;
	}

	
	/// <summary>
	/// Returns null when either list is null or empty, otherwise a list, possibly empty, of cells
	/// whose current bounds cover a tile matching one of overlappedAreas.
	/// </summary>
	public List<Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell> GetOverlappedCells(
		List<Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell> cellsToCheck, 
		List<Matrix.View.Controls.CustomGrid.ContentControls.CellSingleArea> overlappedAreas,
		bool includeSelectedCell = false)
	{
		if (cellsToCheck == null || cellsToCheck?.Count < 1)
		{
			return null;
		}

		if (overlappedAreas == null || overlappedAreas?.Count < 1)
		{
			return null;
		}

		var firstOverlappedArea = overlappedAreas.FirstOrDefault();
		var currentOverlappedArea = overlappedAreas.LastOrDefault();

		List<Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell> overlappedCells =
			new List<Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell>();

		if (cellsToCheck == null || cellsToCheck?.Count < 1)
		{
			return null;
		}

		foreach (var cell in cellsToCheck)
		{
			if (cell != null)
			{
				// A cell whose column, row and both spans equal the selected cell's
				// StartingGridPosition is skipped even when includeSelectedCell is true.
				if (cell.Column == SelectedCell.StartingGridPosition.Column && cell.Row == SelectedCell.StartingGridPosition.Row && cell.ColumnSpan == SelectedCell.StartingGridPosition.ColumnSpan && cell.RowSpan == SelectedCell.StartingGridPosition.RowSpan)
				{
					continue;
				}

				if (!includeSelectedCell && cell == SelectedCell)
				{
					continue;
				}

				// Areas are measured from the cell's present X, Y, OppositeX and OppositeY.
				var cellOverlappedAreas = GetOverlappedAreas(cell.X, cell.Y, cell.OppositeX, cell.OppositeY);

				if (cellOverlappedAreas != null)
				{
					// A match needs one shared tile by row and column; for example a cell over
					// tiles (0,0) and (0,1) is kept when overlappedAreas holds (0,1). The last
					// test stops a cell being added twice.
					if (cellOverlappedAreas?.Count > 0 &&
					     overlappedAreas.Any(element => cellOverlappedAreas.Any(item =>
						     item.Column == element.Column && item.Row == element.Row)) &&
					     !overlappedCells.Any(element => element == cell))
					{
						overlappedCells.Add(cell);
					}
				}
			}
		}

		return overlappedCells;
	}

	/// <summary>
	/// Same as GetOverlappedCells, but measures each cell by its StartingBounds and has no
	/// StartingGridPosition skip.
	/// </summary>
	public List<Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell> GetOverlappedCellsByStartingBounds(
		List<Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell> cellsToCheck,
		List<Matrix.View.Controls.CustomGrid.ContentControls.CellSingleArea> overlappedAreas, bool includeSelectedCell = false)
	{
		if (cellsToCheck == null || cellsToCheck?.Count < 1)
		{
			return null;
		}

		if (overlappedAreas == null || overlappedAreas?.Count < 1)
		{
			return null;
		}

		var firstOverlappedArea = overlappedAreas.FirstOrDefault();
		var currentOverlappedArea = overlappedAreas.LastOrDefault();

		List<Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell> overlappedCells = new List<Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell>();

		if (cellsToCheck == null || cellsToCheck?.Count < 1) 
		{
			return null;
		}

		foreach (var cell in cellsToCheck)
		{
			if (cell != null)
			{
				if (!includeSelectedCell && cell == SelectedCell)
				{
					continue;
				}

				// StartingBounds gives the rectangle the cell had before the current move or
				// resize.
				var startingBounds = cell.StartingBounds;

				var cellOverlappedAreas = GetOverlappedAreas(startingBounds.X, startingBounds.Y, startingBounds.OppositeX, startingBounds.OppositeY);

				if (cellOverlappedAreas != null)
				{
					if (cellOverlappedAreas?.Count > 0 &&
					     overlappedAreas.Any(element => cellOverlappedAreas.Any(item =>
						     item.Column == element.Column && item.Row == element.Row)) &&
					     !overlappedCells.Any(element => element == cell))
					{
						overlappedCells.Add(cell);
					}
				}
			}
		}

		return overlappedCells;
	}

	/// <summary>
	/// Items found in both sequences end up highlighted, since the dehighlight pass excludes them
	/// and runs first. Except uses default equality, and items that are not a View are ignored.
	/// </summary>
	private void HighlightElements(
		IEnumerable<object> elementsToHighlight,
		IEnumerable<object> totaleElements,
		Color highlightColor,
		Color dehighlightColor)
	{
		if (elementsToHighlight == null || totaleElements == null)
		{
			return;
		}

		foreach (var element in totaleElements.Except(elementsToHighlight))
		{
			if (element is Xamarin.Forms.View view)
			{
				view.BackgroundColor = dehighlightColor;
			}
		}
		
		foreach (var element in elementsToHighlight)
		{
			if (element is Xamarin.Forms.View view)
			{
				view.BackgroundColor = highlightColor;
			}
		}
	}

	/// <summary>
	/// The area is added to _baseGrid before being positioned; if SetPosition throws, the area
	/// stays added but false is returned. With no await the body runs synchronously.
	/// </summary>
	private async Task<Boolean> SetSingleGridAreaPositionAsync(
		Matrix.View.Controls.CustomGrid.ContentControls.CellSingleArea singleGridArea, Int32 column, Int32 row,
		Int32 columnSpan, Int32 rowSpan)
	{
		if (singleGridArea == null)
		{
			return false;
		}

		try
		{
			_baseGrid.Children.Add(singleGridArea);
			singleGridArea.SetPosition(column, row, columnSpan, rowSpan);

			return true;
		}
		catch (Exception ex)
		{
			return false;
		}
	}

	/// <summary>
	/// OrderBy is stable, so rows [1, 0, 1] give the row-0 area index 0 and the two row-1 areas
	/// indices 1 and 2 in list order.
	/// </summary>
	private async Task<Boolean> SetSingleGridAreaPositionIndexAsync()
	{
		if (SingleGridAreas == null || SingleGridAreas?.Count < 1)
		{
			return false;
		}

		try
		{
			var orderedElements = SingleGridAreas.OrderBy(element => element.Row).ToList();

			for (Int32 i = 0; i < orderedElements.Count; i++)
			{
				orderedElements[i].SetGridPositionIndex(i);
			}
			return true;
		}
		catch (Exception ex)
		{
			return false;
		}
	}

	/// <summary>
	/// Zero yields null; a negative quantity skips the loop and yields an empty list.
	/// </summary>
	private async Task<List<Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell>> InitializeCellsAsync(Int32 quantity)
	{
		if (quantity == 0)
		{
			return null;
		}

		List<Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell> cells = new List<Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell>();

		for (Int32 i = 0; i < quantity; i++)
		{
			// Each new cell starts partly transparent with no position set.
			var emptyGridCell = new ContentControls.CustomGridCell()
			{
				Opacity = .7
			};

			cells.Add(emptyGridCell);
		}

		return cells;
	}
	
	/// <summary>
	/// Numbers the cells by ascending Row; ties keep their CustomGridCellList order.
	/// </summary>
	private async Task<Boolean> SetCellsGridPositionIndexAsync()
	{
		if (CustomGridCellList == null || CustomGridCellList?.Count < 1)
		{
			return false;
		}

		try
		{
			var orderedElements = CustomGridCellList.OrderBy(element => element.Row).ToList();

			for (Int32 i = 0; i < orderedElements.Count; i++)
			{
				orderedElements[i].SetGridPositionIndex(i);
			}

			return true;
		}
		catch (Exception ex)
		{

			return false;
		}
	}

	/// <summary>
	/// Unlike GetOverlappedAreas, keeps only areas that strictly enclose the box: area
	/// (0,0)-(100,100) encloses box (10,10)-(50,50), while area (20,0)-(100,100) does not.
	/// </summary>
	private async Task<List<Matrix.View.Controls.CustomGrid.ContentControls.CellSingleArea>> GetOverlappedAreasAsync(
		Double x,
		Double y,
		Double oppositeX,
		Double oppositeY)
	{
		List<Matrix.View.Controls.CustomGrid.ContentControls.CellSingleArea> overlaps = null;

		foreach (var element in _baseGrid.Children.Where(element => element is ContentControls.CellSingleArea cell && element.X < x && element.Y < y && cell.OppositeX > oppositeX && cell.OppositeY > oppositeY).ToList())
		{
			overlaps = overlaps ?? new List<CellSingleArea>();

			if (element is CellSingleArea area)
			{
				overlaps.Add(area);
			}
		}
		return overlaps;
	}

	/// <summary>
	/// Candidates are every non-selected cell in _mainGrid, matched against overlappedAreas by
	/// GridPositionIndex instead of row and column.
	/// </summary>
	public async Task<List<Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell>> GetOverlappedCellsAsync(
		List<Matrix.View.Controls.CustomGrid.ContentControls.CellSingleArea> overlappedAreas)
	{
		if (overlappedAreas == null || overlappedAreas?.Count < 1)
		{
			return null;
		}

		var firstOverlappedArea = overlappedAreas.FirstOrDefault();
		var currentOverlappedArea = overlappedAreas.LastOrDefault();

		List<Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell> overlappedCells = new List<Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell>();

		foreach (var element in _mainGrid.Children)
		{
			if (element is Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell cell && !cell.IsSelected)
			{
				var cellOverlappedAreas = GetOverlappedAreas(cell.X, cell.Y, cell.OppositeX, cell.OppositeY);

				if (cellOverlappedAreas != null &&
				    cellOverlappedAreas.Any(element => overlappedAreas.Any(item => item.GridPositionIndex == element.GridPositionIndex)) &&
				    !overlappedCells.Any(element => element == cell))
				{
					overlappedCells.Add(cell);
				}
			}
		}
		return overlappedCells;
	}

	/// <summary>
	/// Empties the content of each cell in CustomGridCellList; the cells themselves stay.
	/// </summary>
	public void ClearContents()
	{
		foreach (var element in CustomGridCellList)
		{
			element.ClearContent();
		}
	}

	/// <summary>
	/// Event handlers are removed at once, while the BindingContext resets are queued on the main
	/// thread and may run after this method returns.
	/// </summary>
	public void Dispose()
	{
		var mainGridChildren = Children;
		if (CustomGridCellList != null)
		{
			foreach (var cell in CustomGridCellList)
			{
				cell.Selected -= Cell_Selected;
				cell.Deselected -= Cell_Deselected;
				Device.BeginInvokeOnMainThread(() =>
				{
					cell.BindingContext = null;
				});
				// Walks cell content Grid, its first child EditorShapeContainer, that container's
				// last child as IControlViewsManager, then the manager's first child, which is
				// disposed as a preview or a TextImage.
				if (cell.Content is Grid layout)
				{
					var singleLayout = layout.Children.FirstOrDefault();
					if (singleLayout is EditorShapeContainer shapeContainer)
					{
						if (shapeContainer.Children.Last() is IControlViewsManager manager)
						{
							if (manager.Children.FirstOrDefault() is EditorIControlPreviewBase editorIControl)
							{
								editorIControl.Dispose();
								editorIControl.BindingContext = null;
							}
							if (manager.Children.FirstOrDefault() is TextImage textImage)
							{
								textImage.Dispose();
								textImage.BindingContext = null;
							}
							Device.BeginInvokeOnMainThread(() =>
							{
								shapeContainer.BindingContext = null;
							});
						}
					}
				}
			}

			// Clearing the list does not cancel the queued resets, which hold their own cell
			// references.
			CustomGridCellList.Clear();
		}

		if (_selectionBorders != null)
		{
			foreach (var selectionBorder in _selectionBorders)
			{
				// Unhooks the tap handlers and removes gesture recognizers from each selection
				// border before the list is emptied.
				selectionBorder.EventDoubleTapped -= Cell_CreateCellContainerDoubleTapped;
				selectionBorder.EventOneTapped -= SelectionBorder_EventOneTapped;
				selectionBorder.GestureRecognizers.Clear();
				Device.BeginInvokeOnMainThread(() =>
				{
					selectionBorder.BindingContext = null;
				});
			}

			_selectionBorders?.Clear();
		}
		lastOverlappedAreas?.Clear();
		SelectedEmptyGridPositions?.Clear();
		// Detaches the bindable properties so no outside source keeps driving this grid.
		RemoveBinding(RowsRequestProperty);
		RemoveBinding(ColumnsRequestProperty);
		RemoveBinding(ItemsSourceProperty);
		RemoveBinding(SelectedItemProperty);
		RemoveBinding(CellSpacingProperty);
		RemoveBinding(PlaceholderDoubleTappedCommandProperty);
		RemoveBinding(PlaceholderDoubleTappedCommandParameterProperty);
	}
}
}
