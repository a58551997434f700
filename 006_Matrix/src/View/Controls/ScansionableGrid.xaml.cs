/*
 * Turns a Xamarin.Forms Grid into a switch-scanning surface: it highlights single cells, groups of
 * cells, whole rows or whole columns in turn, then flashes a selection colour on the cell the user
 * confirms. Input arrives through MessagingCenter: "Simulate" messages carry accessibility button
 * actions into ManageScan, and "RunAutoscanTimer" starts or stops a System.Timers timer whose
 * ticks run RunSelectedScanMode on the main thread. All methods share a row/column cursor that
 * points at the next element to visit, a flag that switches between coarse scanning and stepping
 * inside the chosen row, column or group, and a Select counter. Highlighting only acts on
 * ContentView children whose first child is a ThicknedFrame, using its border for preselection and
 * its background for the selection flash.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Xamarin.Forms.Internals;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Timer = System.Timers.Timer;

namespace Matrix.View.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ScansionableGrid : Grid
	{
		/// <summary>
		/// False while coarse scanning (cells, groups, rows or columns); true while stepping inside
		/// the row, column or group the user picked. Select presses toggle it, and a change of scan
		/// mode clears it.
		/// </summary>
		private bool _scanSelectionIsOn;

		private bool _zoomWhileCellScanning;

		/// <summary>
		/// Two-way bindable, but the scan logic sizes the grid from ColumnDefinitions.Count rather
		/// than from this value.
		/// </summary>
		public static readonly BindableProperty ColumnsProperty =
			BindableProperty.Create(nameof(Columns), typeof(int), typeof(ScansionableGrid), default(int), BindingMode.TwoWay);

		public static readonly BindableProperty RowsProperty =
			BindableProperty.Create(nameof(Rows), typeof(int), typeof(ScansionableGrid), default(int), BindingMode.TwoWay);

		/// <summary>
		/// Defaults to null, so a collection has to arrive through binding before SetGridCells
		/// runs, or that method throws a NullReferenceException.
		/// </summary>
		public static readonly BindableProperty GridCellsProperty =
			BindableProperty.Create(nameof(GridCells), typeof(ObservableCollection<GridCell>), typeof(ScansionableGrid),
				default(ObservableCollection<GridCell>), BindingMode.TwoWay);

		/// <summary>
		/// The group built by each multi-cell step. Positions that fall outside the grid are stored
		/// as null, because GetGridElement returns null for them. For example, with 5 columns,
		/// cursor column 3 and a count of 3, the entries are columns 3, 4 and a null for column 5.
		/// </summary>
		private readonly List<object> _contiguousElements = new List<object>();

		/// <summary>
		/// Position inside _contiguousElements for the fine scan. It is reset to 0 whenever a new
		/// group is built.
		/// </summary>
		private int _contiguousElementsIndex;

		/// <summary>
		/// Row chosen by the last row scan. ScanSelectedRowForward and ScanSelectedRowBackward walk
		/// the columns of this row.
		/// </summary>
		private int _currentRowScanIndex;

		/// <summary>
		/// Column chosen by the last column scan, walked by the ScanSelectedColumn methods.
		/// </summary>
		private int _currentColumnScanIndex;
		/// <summary>
		/// The element that a confirming Select press flashes with the selection colour.
		/// </summary>
		private object _currentGridElement;
		/// <summary>
		/// Set by ManageRow even when the row is empty. ScanSelectedRowBackward uses its Count to
		/// wrap.
		/// </summary>
		private List<object> _currentElementsPerRow = new List<object>();
		private List<object> _currentElementsPerColumn = new List<object>();
		/// <summary>
		/// Lists that are unfocused before the next row or column is highlighted. After ManageRow
		/// or ManageColumn they refer to the same list object as the matching current list.
		/// </summary>
		private List<object> _previousElementsPerRow = new List<object>();
		private List<object> _previousElementsPerColumn = new List<object>();
		/// <summary>
		/// Frame that last received a highlight. Single-cell scans reset it to transparent. Fine
		/// scans repaint it with the preselection colour, so a visited cell falls back to the row
		/// or column colour.
		/// </summary>
		private ThicknedFrame _previousElement;

		/// <summary>
		/// Decides whether the cell buttons step forward or backward during a fine scan. It is only
		/// copied from LastScanDirection on the first Sequential Select press, and it defaults to
		/// Left, the enum's first member.
		/// </summary>
		private ScanDirection CurrentScanDirection { get; set; }
		/// <summary>
		/// Set by each Cell* button to the direction that button moves.
		/// </summary>
		private ScanDirection LastScanDirection { get; set; }

		/// <summary>
		/// Settings are read on every call, so changes to colours, group size or mode take effect
		/// on the next step.
		/// </summary>
		public UserViewModel UserVm => AppViewModel.App.UserDB;
		/// <summary>
		/// Interval is ScanTick seconds converted to milliseconds (ScanTick 2 gives 2000 ms) and is
		/// taken once, in the constructor.
		/// </summary>
		private Timer ScanTimer { get; set; }
		/// <summary>
		/// Flipped by RunAutoscanTimer. ManageScan checks it to decide whether to restart the timer
		/// after pausing it around a Select press.
		/// </summary>
		private bool IsAutoScanRunning { get; set; }
		public double OriginalScale { get; private set; }
		/// <summary>
		/// Counts Select presses and is capped at 2. Reaching 2 confirms the selection and resets
		/// the counter to 0. A group scan can set it to 2 directly, so that one press confirms.
		/// </summary>
		public int SelectionAttempt { get; private set; }
		/// <summary>
		/// Cursor for the next step. Scans read it and then advance it, so it points one past the
		/// element just highlighted, not at it.
		/// </summary>
		private int CurrentRowIndex { get; set; }
		private int CurrentColumnIndex { get; set; }


		/// <summary>
		/// Taken from the grid's definitions, not from the Rows and Columns bindable properties.
		/// </summary>
		private int TotalRows => RowDefinitions.Count;
		private int TotalColumns => ColumnDefinitions.Count;

		public int Columns
		{
			get => (int) GetValue(ColumnsProperty);
			set => SetValue(ColumnsProperty, value);
		}

		public int Rows
		{
			get => (int) GetValue(RowsProperty);
			set => SetValue(RowsProperty, value);
		}

		public ObservableCollection<GridCell> GridCells
		{
			get => (ObservableCollection<GridCell>) GetValue(GridCellsProperty);
			private set => SetValue(GridCellsProperty, value);
		}

		/// <summary>
		/// The timer is created here but not started. Only RunAutoscanTimer starts it.
		/// </summary>
		public ScansionableGrid()
		{
			InitializeComponent();
			UserVm.UserSettings.PropertyChanged += UserVm_UserSettings_PropertyChanged;
			// ScanTimer is always null at this point in the constructor, so a new timer is always
			// created.
			ScanTimer = ScanTimer ?? new Timer(UserVm.UserSettings.ScanTick * 1000D);
			ScanTimer.Elapsed += ScanTimer_Elapsed;
		}

		/// <summary>
		/// System.Timers raises Elapsed on a thread-pool thread, and frame colours may only change
		/// on the UI thread, so the step is marshalled to the main thread.
		/// </summary>
		private void ScanTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			Device.BeginInvokeOnMainThread(RunSelectedScanMode);
		}

		/// <summary>
		/// One auto-scan step chosen by the mode. Sequential scans single cells or groups when the
		/// group count is below the column count, and whole rows otherwise. Once selection is on,
		/// it steps inside the group or row. RowColumn scans rows and then cells in the chosen row.
		/// ColumnRow scans columns and then cells in the chosen column. Any other mode string does
		/// nothing. For example, with a group count of 1, 4 columns and selection off, the first
		/// case runs ScanCellsForward(1).
		/// </summary>
		private void RunSelectedScanMode()
		{
			switch (UserVm.UserSettings.SelectedScanMode)
			{
				case "Sequential" when !_scanSelectionIsOn && UserVm.UserSettings.ScanGroupCount < TotalColumns:

					ScanCellsForward(UserVm.UserSettings.ScanGroupCount);
					break;
				case "Sequential" when !_scanSelectionIsOn && UserVm.UserSettings.ScanGroupCount >= TotalColumns:

					ScanRowsForward(1);
					break;
				case "Sequential" when UserVm.UserSettings.ScanGroupCount < TotalColumns:

					ScanContiguousElementForward(_contiguousElements);
					break;

				case "Sequential" when UserVm.UserSettings.ScanGroupCount >= TotalColumns:

					ScanSelectedRowForward();
					break;

				case "RowColumn" when !_scanSelectionIsOn:

					ScanRowsForward(1);
					break;
				case "RowColumn":

					ScanSelectedRowForward();

					break;
				case "ColumnRow" when !_scanSelectionIsOn:

					ScanColumnsForward(1);
					break;
				case "ColumnRow":

					ScanSelectedColumnForward();

					break;
			}
		}

		/// <summary>
		/// A new scan mode drops the fine-scan state, so the next step starts with coarse scanning.
		/// </summary>
		private void UserVm_UserSettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != "SelectedScanMode") return;

			_scanSelectionIsOn = false;
		}

		/// <summary>
		/// Handles one accessibility button action. Select is two-step: the first press enters the
		/// fine scan and the second flashes the current element for 200 ms. Direction buttons step
		/// either the coarse scan or, when selection is on, the fine scan. Because the method is
		/// async void, the message handler returns at the first await, and another message can run
		/// during the delays.
		/// </summary>
		private async void ManageScan(IAccessibilityButton accessibilityItem)
		{
			switch (accessibilityItem.ActionValue)
			{
				// None is a no-op.
				case AccessibilityButtonAction.None:
					return;
				case AccessibilityButtonAction.Select:
					// Only ManualScan and AutoScan react to Select. The touch and tracking
					// interaction types fall through without effect.
					switch (UserVm.UserSettings.SelectedGridInteractionType)
					{
						case "ManualScan":
						{
							switch (UserVm.UserSettings.SelectedScanMode)
							{
								// C# evaluates a default label last regardless of where it is
								// written, so this branch handles RowColumn, ColumnRow and any
								// mode other than Sequential. The first press sets the counter to
								// 1 and turns selection on. The second sets it to 2, turns
								// selection off, flashes and resets.
								default:
								{
									if (SelectionAttempt < 2)
									{
										SelectionAttempt++;
									}

									_scanSelectionIsOn = !_scanSelectionIsOn;

									switch (SelectionAttempt)
									{
										case 2:
										{
											if (_currentGridElement is ContentView cView1 &&
											    cView1.Children.FirstOrDefault() is ThicknedFrame tFrame)
											{
												// The original background is kept and restored after
												// 200 ms, which produces a brief flash in the
												// selection colour from the settings hex string.
												var tfBkgColor = tFrame.BackgroundColor;
												tFrame.BackgroundColor = Color.FromHex(UserVm.UserSettings.SelectionColor);
												await Task.Delay(200);
												tFrame.BackgroundColor = tfBkgColor;
											}

											SelectionAttempt = 0;
											break;
										}
									}

									break;
								}
								// With a group size of 1, cells are already visited one at a time,
								// so one press confirms at once and selection stays off.
								case "Sequential" when UserVm.UserSettings.ScanGroupCount == 1:
									_scanSelectionIsOn = false;

									if (_currentGridElement is ContentView cView2 &&
									    cView2.Children.FirstOrDefault() is ThicknedFrame tFrame2)
									{
										var tfBkgColor = tFrame2.BackgroundColor;
										tFrame2.BackgroundColor = Color.FromHex(UserVm.UserSettings.SelectionColor);
										await Task.Delay(200);
										tFrame2.BackgroundColor = tfBkgColor;
									}

									break;
								// For larger Sequential groups, the first press enters the fine
								// scan and copies LastScanDirection, so the cell buttons keep
								// stepping the way the user was scanning. The second press turns
								// selection off, resets the counter and flashes.
								case "Sequential":
								{
									if (SelectionAttempt < 2)
									{
										SelectionAttempt++;
									}

									switch (SelectionAttempt)
									{
										case 1:
											_scanSelectionIsOn = !_scanSelectionIsOn;
											CurrentScanDirection = LastScanDirection;
											break;
										case 2:
											_scanSelectionIsOn = false;
											SelectionAttempt = 0;

											if (_currentGridElement is ContentView cView3 &&
											    cView3.Children.FirstOrDefault() is ThicknedFrame tFrame3)
											{
												var tfBkgColor = tFrame3.BackgroundColor;
												tFrame3.BackgroundColor = Color.FromHex(UserVm.UserSettings.SelectionColor);
												await Task.Delay(200);
												tFrame3.BackgroundColor = tfBkgColor;
											}

											break;
									}

									break;
								}
							}

							break;
						}
						/*
						 When a timer is involved in AutoScan mode, the flow is similar to ManualScan. 
						 The only difference is that this mode requires the timer to be stopped first at each button event, 
						 such as a scan event, and then restarted afterwards to ensure proper synchronization. 
						 */
						case "AutoScan":
						{
							// Each branch mirrors the ManualScan branch above it, with the timer
							// stopped around the change and restarted after 250 ms only if auto
							// scan was running.
							switch (UserVm.UserSettings.SelectedScanMode)
							{
								default:
								{
									if (SelectionAttempt < 2)
									{
										SelectionAttempt++;
									}

									_scanSelectionIsOn = !_scanSelectionIsOn;

									switch (SelectionAttempt)
									{
										// Restarting after the pause means the next tick comes a
										// full interval after the press, rather than at once.
										case 1:
											ScanTimer.Stop();
											await Task.Delay(250);
											if (IsAutoScanRunning)
												ScanTimer.Start();
											break;
										case 2:
										{
											// The timer is stopped before the flash, so no scan
											// tick can move the highlight while the selection
											// colour is showing.
											ScanTimer.Stop();

											if (_currentGridElement is ContentView cView4 &&
											    cView4.Children.FirstOrDefault() is ThicknedFrame tFrame4)
											{
												var tfBkgColor = tFrame4.BackgroundColor;
												tFrame4.BackgroundColor = Color.FromHex(UserVm.UserSettings.SelectionColor);
												await Task.Delay(200);
												tFrame4.BackgroundColor = tfBkgColor;
											}

											SelectionAttempt = 0;
											await Task.Delay(250);
											if (IsAutoScanRunning)
												ScanTimer.Start();
											break;
										}
									}

									break;
								}
								// Same single-cell confirm as in ManualScan, bracketed by the
								// timer stop and delayed restart.
								case "Sequential" when UserVm.UserSettings.ScanGroupCount == 1:
									ScanTimer.Stop();
									_scanSelectionIsOn = false;

									if (_currentGridElement is ContentView cView5 &&
									    cView5.Children.FirstOrDefault() is ThicknedFrame tFrame5)
									{
										var tfBkgColor = tFrame5.BackgroundColor;
										tFrame5.BackgroundColor = Color.FromHex(UserVm.UserSettings.SelectionColor);
										await Task.Delay(200);
										tFrame5.BackgroundColor = tfBkgColor;
									}

									await Task.Delay(250);
									if (IsAutoScanRunning)
										ScanTimer.Start();
									break;
								case "Sequential":
								{
									if (SelectionAttempt < 2)
									{
										SelectionAttempt++;
									}

									switch (SelectionAttempt)
									{
										case 1:
											ScanTimer.Stop();
											_scanSelectionIsOn = !_scanSelectionIsOn;
											CurrentScanDirection = LastScanDirection;
											await Task.Delay(250);
											if (IsAutoScanRunning)
												ScanTimer.Start();
											break;
										case 2:
											_scanSelectionIsOn = false;
											SelectionAttempt = 0;
											ScanTimer.Stop();

											if (_currentGridElement is ContentView cView6 &&
											    cView6.Children.FirstOrDefault() is ThicknedFrame tFrame6)
											{
												var tfBkgColor = tFrame6.BackgroundColor;
												tFrame6.BackgroundColor = Color.FromHex(UserVm.UserSettings.SelectionColor);
												await Task.Delay(200);
												tFrame6.BackgroundColor = tfBkgColor;
											}

											await Task.Delay(250);
											if (IsAutoScanRunning)
												ScanTimer.Start();
											break;
									}

									break;
								}
							}

							break;
						}
						// These interaction types take no scanning action on Select.
						case "Touch":
						case "EyeTracking":
						case "Tracker":
						case "Hybrid":

							break;
					}

					break;
				// In a coarse scan, this steps single cells or groups rightward. In a fine scan,
				// CurrentScanDirection decides the step, not this button, so with a Left direction
				// this button still moves backward. A group count of 1 or one spanning all columns
				// walks the selected row. Otherwise it walks the stored group. Up and Down do
				// nothing here.
				case AccessibilityButtonAction.CellForward:

					LastScanDirection = ScanDirection.Right;

					if (!_scanSelectionIsOn)
					{
						ScanCellsForward(UserVm.UserSettings.ScanGroupCount);
					}
					else
					{
						switch (CurrentScanDirection)
						{
							case ScanDirection.Left:
							{
								if (UserVm.UserSettings.ScanGroupCount == 1 ||
								    UserVm.UserSettings.ScanGroupCount >= TotalColumns)
								{
									ScanSelectedRowBackward();
								}
								else
								{
									ScanContiguousElementBackward(_contiguousElements);
								}

								break;
							}
							case ScanDirection.Right:
							{
								if (UserVm.UserSettings.ScanGroupCount == 1 ||
								    UserVm.UserSettings.ScanGroupCount >= TotalColumns)
								{
									ScanSelectedRowForward();
								}
								else
								{
									ScanContiguousElementForward(_contiguousElements);
								}

								break;
							}
							case ScanDirection.Up:
								break;
							case ScanDirection.Down:
								break;
						}
					}

					break;
				// Routed exactly like CellForward once selection is on. Only the coarse step
				// differs, going leftward.
				case AccessibilityButtonAction.CellBackward:

					LastScanDirection = ScanDirection.Left;

					if (!_scanSelectionIsOn)

					{
						ScanCellsBackward(UserVm.UserSettings.ScanGroupCount);
					}
					else
					{
						switch (CurrentScanDirection)
						{
							case ScanDirection.Left:
							{
								if (UserVm.UserSettings.ScanGroupCount == 1 ||
								    UserVm.UserSettings.ScanGroupCount >= TotalColumns)
								{
									ScanSelectedRowBackward();
								}
								else
								{
									ScanContiguousElementBackward(_contiguousElements);
								}

								break;
							}
							case ScanDirection.Right:
							{
								if (UserVm.UserSettings.ScanGroupCount == 1 ||
								    UserVm.UserSettings.ScanGroupCount >= TotalColumns)
								{
									ScanSelectedRowForward();
								}
								else
								{
									ScanContiguousElementForward(_contiguousElements);
								}

								break;
							}
							case ScanDirection.Up:
								break;
							case ScanDirection.Down:
								break;
						}
					}

					break;
				// Vertical version. Group size is compared with TotalRows, and only the Up and
				// Down directions act during a fine scan. Left and Right are ignored.
				case AccessibilityButtonAction.CellUpward:

					LastScanDirection = ScanDirection.Up;

					if (!_scanSelectionIsOn)

					{
						ScanCellsUpward(UserVm.UserSettings.ScanGroupCount);
					}
					else
					{
						switch (CurrentScanDirection)
						{
							case ScanDirection.Left:
								break;
							case ScanDirection.Right:
								break;
							case ScanDirection.Up:
							{
								if (UserVm.UserSettings.ScanGroupCount == 1 || UserVm.UserSettings.ScanGroupCount >= TotalRows)
								{
									ScanSelectedColumnBackward();
								}
								else
								{
									ScanContiguousElementBackward(_contiguousElements);
								}

								break;
							}
							case ScanDirection.Down:
							{
								if (UserVm.UserSettings.ScanGroupCount == 1 || UserVm.UserSettings.ScanGroupCount >= TotalRows)
								{
									ScanSelectedColumnForward();
								}
								else
								{
									ScanContiguousElementForward(_contiguousElements);
								}

								break;
							}
						}
					}

					break;
				// Mirror of CellUpward. In a coarse scan it steps cells or groups downward, and
				// fine-scan routing is identical.
				case AccessibilityButtonAction.CellDownward:

					LastScanDirection = ScanDirection.Down;

					if (!_scanSelectionIsOn)
					{
						ScanCellsDownwards(UserVm.UserSettings.ScanGroupCount);
					}
					else
					{
						switch (CurrentScanDirection)
						{
							case ScanDirection.Left:
								break;
							case ScanDirection.Right:
								break;
							case ScanDirection.Up:
							{
								if (UserVm.UserSettings.ScanGroupCount == 1 || UserVm.UserSettings.ScanGroupCount >= TotalRows)
								{
									ScanSelectedColumnBackward();
								}
								else
								{
									ScanContiguousElementBackward(_contiguousElements);
								}

								break;
							}
							case ScanDirection.Down:
							{
								if (UserVm.UserSettings.ScanGroupCount == 1 || UserVm.UserSettings.ScanGroupCount >= TotalRows)
								{
									ScanSelectedColumnForward();
								}
								else
								{
									ScanContiguousElementForward(_contiguousElements);
								}

								break;
							}
						}
					}

					break;
				// Column and row buttons always move one whole line, ignoring the group count.
				// With selection on, they walk inside the chosen line.
				case AccessibilityButtonAction.ColumnForward:
					if (!_scanSelectionIsOn)
					{
						ScanColumnsForward(1);
					}
					else
					{
						ScanSelectedColumnForward();
					}

					break;
				case AccessibilityButtonAction.ColumnBackward:
					if (!_scanSelectionIsOn)
					{
						ScanColumnsBackward(1);
					}
					else
					{
						ScanSelectedColumnBackward();
					}

					break;
				case AccessibilityButtonAction.RowForward:
					if (!_scanSelectionIsOn)
					{
						ScanRowsForward(1);
					}
					else
					{
						ScanSelectedRowForward();
					}

					break;
				case AccessibilityButtonAction.RowBackward:
					if (!_scanSelectionIsOn)
					{
						ScanRowsBackward(1);
					}
					else
					{
						ScanSelectedRowBackward();
					}

					break;
				// Any action value not listed above throws.
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/*  this is used for AutoScan scan Mode */
		private void RunAutoscanTimer()
		{
			if (!IsAutoScanRunning)
				ScanTimer.Start();
			else
				ScanTimer.Stop();

			IsAutoScanRunning = !IsAutoScanRunning;
		}

		/// <summary>
		/// Returns the first child placed at the given column and row, or null when none is,
		/// including for indices outside the grid such as -1. The arguments are ordered column
		/// first.
		/// </summary>
		public object GetGridElement(int column, int row)
		{
			return Children.Where(child => Grid.GetRow(child) == row && Grid.GetColumn(child) == column)
				.FirstOrDefault();
		}

		/// <summary>
		/// Matches a single cell position, so Take only limits how many children stacked in that
		/// same cell are returned.
		/// </summary>
		public IEnumerable<object> GetContiguousElements(int column, int row, int count)
		{
			return Children.Where(child => Grid.GetRow(child) == row && Grid.GetColumn(child) == column).Take(count);
		}

		/// <summary>
		/// First child in the column, from whichever row it was added to.
		/// </summary>
		public object GetContiguousColumnElement(int column)
		{
			return Children.Where(child => Grid.GetColumn(child) == column).FirstOrDefault();
		}

		/// <summary>
		/// Lazy query over Children, evaluated when enumerated. ManageRow materialises it with
		/// ToList.
		/// </summary>
		public IEnumerable<object> GetGridElementsPerRow(int row)
		{
			return Children.Where(child => Grid.GetRow(child) == row);
		}

		public IEnumerable<object> GetGridElementsPerColumn(int column)
		{
			return Children.Where(child => Grid.GetColumn(child) == column);
		}

		/// <summary>
		/// Paints the preselection colour on each cell's frame border. Entries that are not
		/// ContentViews, or have no ThicknedFrame first child, are skipped.
		/// </summary>
		private void HighlightElements(List<object> enumerable)
		{
			enumerable.ForEach(element =>
			{
				if (!(element is ContentView cTreeView)) return;

				if (cTreeView.Children.FirstOrDefault() is ThicknedFrame tFrame)
				{
					tFrame.BorderColor = Color.FromHex(UserVm.UserSettings.PreselectionColor);
				}
			});
		}

		/// <summary>
		/// Highlights every child in the row. When the row has no children, it returns early and
		/// leaves the previous list in place, so the next unfocus still targets the last
		/// highlighted row.
		/// </summary>
		private void ManageRow(int index)
		{
			var currentItems = GetGridElementsPerRow(index).ToList();
			_currentElementsPerRow = currentItems;
			if (!currentItems.Any()) return;
			HighlightElements(currentItems);
			_previousElementsPerRow.Clear();
			_previousElementsPerRow = currentItems;
		}

		/// <summary>
		/// Column counterpart of ManageRow, feeding _currentElementsPerColumn for
		/// ScanSelectedColumnBackward.
		/// </summary>
		private void ManageColumn(int index)
		{
			var currentItems = GetGridElementsPerColumn(index).ToList();
			_currentElementsPerColumn = currentItems;
			if (!currentItems.Any()) return;
			HighlightElements(currentItems);
			_previousElementsPerColumn.Clear();
			_previousElementsPerColumn = currentItems;
		}

		/// <summary>
		/// Forward scan in row-major order. A count of 1 visits one cell at a time. A count from 2
		/// up to the column count minus 1 visits groups of cells within a row. Any larger count
		/// falls back to whole-row scanning. Counts below 1 do nothing.
		/// </summary>
		public void ScanCellsForward(int count)
		{
			if (count < 1)
				return;
			
			if (count == 1)
			{
				// The last single cell loses its highlight before the new one is painted, so only
				// one cell is preselected at a time.
				if (_previousElement != null)
					_previousElement.BorderColor = Color.Transparent;

				var currentElement = GetGridElement(CurrentColumnIndex, CurrentRowIndex);

				_currentGridElement = currentElement;

				if (currentElement is ContentView cElement)
				{
					if (cElement.Children.FirstOrDefault() is ThicknedFrame tFrame)
					{
						tFrame.BorderColor = Color.FromHex(UserVm.UserSettings.PreselectionColor);

						_previousElement = tFrame;
					}
				}

				// Wraps to the start of the next row, and from the last cell to the first. With 3
				// rows and 4 columns, a cursor at column 3, row 2 moves to column 0, row 0.
				if (CurrentColumnIndex < TotalColumns - 1)
				{
					CurrentColumnIndex++;
				}
				else
				{
					CurrentColumnIndex = 0;

					if (CurrentRowIndex < TotalRows - 1)
					{
						CurrentRowIndex++;
					}
					else
					{
						CurrentRowIndex = 0;
					}
				}
			}
			else
			{
				// The group path forgets any single-cell highlight and restarts the Select counter
				// and group position, so the fine scan of a new group begins at its first cell.
				_previousElement = null;
				SelectionAttempt = 0;
				_contiguousElementsIndex = 0;
				
				if (count < TotalColumns)
				{
					if (_contiguousElements != null && _contiguousElements.Any())
					{
						// The previous group's borders are cleared before the list is rebuilt.
						UnfocusGridElements(_contiguousElements);
						_contiguousElements.Clear();
					}
					
					// Collects count positions rightward from the cursor. Positions past the last
					// column add null.
					for (var i = 0; i <= count - 1; i++)
					{
						_contiguousElements?.Add(GetGridElement(CurrentColumnIndex + i, CurrentRowIndex));
					}

					if (!_contiguousElements.Any()) return;

					// Nulls are kept in the list, so its Count equals count and each ContentView
					// in the group gets the preselection border.
					if (_contiguousElements.Count == count)
					{
						_contiguousElements.ForEach(e =>
						{
							if (!(e is ContentView cElement)) return;

							if (!(cElement.Children.FirstOrDefault() is ThicknedFrame tFrame)) return;

							tFrame.BorderColor = Color.FromHex(UserVm.UserSettings.PreselectionColor);
						});
					}

					// When only one real cell remains, because the rest are off the grid, it is
					// marked with the selection colour and the counter is set to 2, so a single
					// Select confirms it. For example, with 4 columns, cursor column 3 and a count
					// of 2, the group is column 3 plus a null.
					if (_contiguousElements.Where(e => e != null).ToList().Count == 1)
					{
						_currentGridElement = _contiguousElements.FirstOrDefault();

						if (!(_currentGridElement is ContentView cElement)) return;

						if (!(cElement.Children.FirstOrDefault() is ThicknedFrame tFrame)) return;

						tFrame.BorderColor = Color.FromHex(UserVm.UserSettings.SelectionColor);

						SelectionAttempt = 2;
					}

					// The index wraps once the next group would start past the last column. For
					// example, column 3 plus a count of 2 gives 5, which is one past the last index of 4.
					if (CurrentColumnIndex + count < TotalColumns)
					{
						CurrentColumnIndex += count;
					}
					else
					{
						CurrentColumnIndex = 0;

						if (CurrentRowIndex < TotalRows - 1)
						{
							CurrentRowIndex++;
						}
						else
						{
							CurrentRowIndex = 0;
						}
					}
				}
				else
				{
					// A group as wide as the grid becomes plain row scanning.
					ScanRowsForward(1);
				}
			}
		}

		/// <summary>
		/// Backward, row-major mirror of ScanCellsForward. Single cells step left and wrap to the
		/// last column of the previous row, or from the first cell to the last. Groups collect
		/// leftward, and negative columns give null entries.
		/// </summary>
		public void ScanCellsBackward(int count)
		{
			if (count < 1)
				return;

			if (count == 1)
			{
				if (_previousElement != null)
					_previousElement.BorderColor = Color.Transparent;

				var currentElement = GetGridElement(CurrentColumnIndex, CurrentRowIndex);

				_currentGridElement = currentElement;

				if (currentElement is ContentView cElement)
				{
					if (cElement.Children.FirstOrDefault() is ThicknedFrame tFrame)
					{
						tFrame.BorderColor = Color.FromHex(UserVm.UserSettings.PreselectionColor);

						_previousElement = tFrame;
					}
				}

				if (CurrentColumnIndex > 0)
				{
					CurrentColumnIndex--;
				}
				else
				{
					CurrentColumnIndex = TotalColumns - 1;

					if (CurrentRowIndex > 0)
					{
						CurrentRowIndex--;
					}
					else
					{
						CurrentRowIndex = TotalRows - 1;
					}
				}
			}
			else
			{
				_previousElement = null;
				SelectionAttempt = 0;
				_contiguousElementsIndex = 0;

				if (count < TotalColumns)
				{
					if (_contiguousElements != null && _contiguousElements.Any())
					{
						UnfocusGridElements(_contiguousElements);
						_contiguousElements.Clear();
					}

					for (var i = 0; i <= count - 1; i++)
					{
						_contiguousElements?.Add(GetGridElement(CurrentColumnIndex - i, CurrentRowIndex));
					}

					if (!_contiguousElements.Any()) return;

					if (_contiguousElements.Count == count)
					{
						_contiguousElements.ForEach(e =>
						{
							if (e == null) return;

							if (!(e is ContentView cElement)) return;

							if (!(cElement.Children.FirstOrDefault() is ThicknedFrame tFrame)) return;

							tFrame.BorderColor = Color.FromHex(UserVm.UserSettings.PreselectionColor);
						});
					}

					if (_contiguousElements.Where(e => e != null).ToList().Count == 1)
					{
						_currentGridElement = _contiguousElements.FirstOrDefault();

						if (!(_currentGridElement is ContentView cElement)) return;

						if (!(cElement.Children.FirstOrDefault() is ThicknedFrame tFrame)) return;

						tFrame.BorderColor = Color.FromHex(UserVm.UserSettings.SelectionColor);

						SelectionAttempt = 2;
					}

					// The group cursor jumps to the last column of the previous row when the next
					// group would start before column 0. For example, column 1 with a count of 2
					// gives -1, so the cursor moves to the last column of the row above.
					if (CurrentColumnIndex - count >= 0)
					{
						CurrentColumnIndex -= count;
					}
					else
					{
						CurrentColumnIndex = TotalColumns - 1;

						if (CurrentRowIndex > 0)
						{
							CurrentRowIndex--;
						}
						else
						{
							CurrentRowIndex = TotalRows - 1;
						}
					}
				}
				else
				{
					ScanRowsBackward(1);
				}
			}
		}

		/// <summary>
		/// Upward scan in column-major order. Single cells step up and wrap to the bottom of the
		/// previous column, or from the top-left cell to the bottom-right. Groups collect upward
		/// from the cursor, and a group as tall as the grid falls back to a backward column scan.
		/// </summary>
		private void ScanCellsUpward(int count)
		{
			if (count < 1)
				return;

			if (count == 1)
			{
				if (_previousElement != null)
					_previousElement.BorderColor = Color.Transparent;

				var currentElement = GetGridElement(CurrentColumnIndex, CurrentRowIndex);

				_currentGridElement = currentElement;

				if (currentElement is ContentView cElement)
				{
					if (cElement.Children.FirstOrDefault() is ThicknedFrame tFrame)
					{
						tFrame.BorderColor = Color.FromHex(UserVm.UserSettings.PreselectionColor);

						_previousElement = tFrame;
					}
				}

				if (CurrentRowIndex > 0)
				{
					CurrentRowIndex--;
				}
				else
				{
					CurrentRowIndex = TotalRows - 1;

					if (CurrentColumnIndex > 0)
					{
						CurrentColumnIndex--;
					}
					else
					{
						CurrentColumnIndex = TotalColumns - 1;
					}
				}
			}
			else
			{
				_previousElement = null;
				SelectionAttempt = 0;
				_contiguousElementsIndex = 0;

				if (count < TotalRows)
				{
					if (_contiguousElements != null && _contiguousElements.Any())
					{
						UnfocusGridElements(_contiguousElements);
						_contiguousElements.Clear();
					}
					
					// Rows above row 0 give null entries, which the count check below treats as
					// off-grid cells.
					for (var i = 0; i <= count - 1; i++)
					{
						_contiguousElements?.Add(GetGridElement(CurrentColumnIndex, CurrentRowIndex - i));
					}

					if (!_contiguousElements.Any()) return;

					if (_contiguousElements.Count == count)
					{
						_contiguousElements.ForEach(e =>
						{
							if (e == null) return;

							if (!(e is ContentView cElement)) return;

							if (!(cElement.Children.FirstOrDefault() is ThicknedFrame tFrame)) return;

							tFrame.BorderColor = Color.FromHex(UserVm.UserSettings.PreselectionColor);
						});
					}

					if (_contiguousElements.Where(e => e != null).ToList().Count == 1)
					{
						_currentGridElement = _contiguousElements.FirstOrDefault();

						if (!(_currentGridElement is ContentView cElement)) return;

						if (!(cElement.Children.FirstOrDefault() is ThicknedFrame tFrame)) return;

						tFrame.BorderColor = Color.FromHex(UserVm.UserSettings.SelectionColor);

						SelectionAttempt = 2;
					}

					if (CurrentRowIndex > 0)
					{
						CurrentRowIndex -= count;
					}
					else
					{
						CurrentRowIndex = TotalRows - 1;

						if (CurrentColumnIndex > 0)
						{
							CurrentColumnIndex--;
						}
						else
						{
							CurrentColumnIndex = TotalColumns - 1;
						}
					}
				}
				else
				{
					ScanColumnsBackward(1);
				}
			}
		}

		/// <summary>
		/// Downward scan in column-major order. Single cells step down and wrap to the top of the
		/// next column, or from the bottom-right cell to the top-left. Groups collect downward, and
		/// a group as tall as the grid falls back to a forward column scan.
		/// </summary>
		private void ScanCellsDownwards(int count)
		{
			if (count < 1)
				return;

			if (count == 1)
			{
				if (_previousElement != null)
					_previousElement.BorderColor = Color.Transparent;

				var currentElement = GetGridElement(CurrentColumnIndex, CurrentRowIndex);

				_currentGridElement = currentElement;

				if (currentElement is ContentView cElement)
				{
					if (cElement.Children.FirstOrDefault() is ThicknedFrame tFrame)
					{
						tFrame.BorderColor = Color.FromHex(UserVm.UserSettings.PreselectionColor);

						_previousElement = tFrame;
					}
				}

				if (CurrentRowIndex < TotalRows - 1)
				{
					CurrentRowIndex++;
				}
				else
				{
					CurrentRowIndex = 0;

					if (CurrentColumnIndex < TotalColumns - 1)
					{
						CurrentColumnIndex++;
					}
					else
					{
						CurrentColumnIndex = 0;
					}
				}
			}
			else
			{
				_previousElement = null;
				SelectionAttempt = 0;
				_contiguousElementsIndex = 0;

				if (count < TotalRows)
				{
					if (_contiguousElements != null && _contiguousElements.Any())
					{
						UnfocusGridElements(_contiguousElements);
						_contiguousElements.Clear();
					}

					for (var i = 0; i <= count - 1; i++)
					{
						_contiguousElements?.Add(GetGridElement(CurrentColumnIndex, CurrentRowIndex + i));
					}

					if (!_contiguousElements.Any()) return;

					if (_contiguousElements.Count == count)
					{
						_contiguousElements.ForEach(e =>
						{
							if (!(e is ContentView cElement)) return;

							if (!(cElement.Children.FirstOrDefault() is ThicknedFrame tFrame)) return;

							tFrame.BorderColor = Color.FromHex(UserVm.UserSettings.PreselectionColor);
						});
					}

					if (_contiguousElements.Where(e => e != null).ToList().Count == 1)
					{
						_currentGridElement = _contiguousElements.FirstOrDefault();

						if (!(_currentGridElement is ContentView cElement)) return;

						if (!(cElement.Children.FirstOrDefault() is ThicknedFrame tFrame)) return;

						tFrame.BorderColor = Color.FromHex(UserVm.UserSettings.SelectionColor);

						SelectionAttempt = 2;
					}

					if (CurrentRowIndex < TotalRows - 1)
					{
						CurrentRowIndex += count;
					}
					else
					{
						CurrentRowIndex = 0;

						if (CurrentColumnIndex < TotalColumns - 1)
						{
							CurrentColumnIndex++;
						}
						else
						{
							CurrentColumnIndex = 0;
						}
					}
				}
				else
				{
					ScanColumnsForward(1);
				}
			}
		}

		/// <summary>
		/// Highlights one whole row per call and advances the cursor. The first two branches act
		/// the same for rows 0 to TotalRows - 1. The last branch handles a cursor past the end.
		/// With 3 rows, the cursor goes 0, 1, 2, then 3 wraps to row 0 and leaves the cursor at 1.
		/// Counts other than 1 only clear _previousElement.
		/// </summary>
		public void ScanRowsForward(int count)
		{
			if (count < 1)
				return;

			// Clearing the single-cell frame stops a later fine scan from repainting a cell left
			// over from cell scanning.
			_previousElement = null;

			if (count == 1)
			{
				if (_previousElementsPerRow != null && _previousElementsPerRow.Any())
				{
					UnfocusGridElements(_previousElementsPerRow);
				}

				if (CurrentRowIndex == 0)
				{
					ManageRow(CurrentRowIndex);

					_currentRowScanIndex = CurrentRowIndex;

					CurrentRowIndex++;
				}
				else if (CurrentRowIndex != 0 && CurrentRowIndex < TotalRows)
				{
					ManageRow(CurrentRowIndex);

					_currentRowScanIndex = CurrentRowIndex;

					CurrentRowIndex++;
				}
				else
				{
					CurrentRowIndex = 0;
					_currentRowScanIndex = CurrentRowIndex;

					ManageRow(CurrentRowIndex);

					CurrentRowIndex++;
				}
			}
		}

		/// <summary>
		/// Highlights one row and moves the cursor up. Row 0 is highlighted and the cursor then
		/// jumps to the last row. A cursor past the end is first clamped, so with 3 rows a cursor
		/// of 3 highlights row 2 and leaves 1. A negative cursor does nothing.
		/// </summary>
		public void ScanRowsBackward(int count)
		{
			if (count < 1)
				return;

			if (CurrentRowIndex < 0)
				return;

			_previousElement = null;

			if (count == 1)
			{
				if (_previousElementsPerRow != null && _previousElementsPerRow.Any())
				{
					UnfocusGridElements(_previousElementsPerRow);
				}

				if (CurrentRowIndex == 0)
				{
					ManageRow(CurrentRowIndex);

					_currentRowScanIndex = CurrentRowIndex;

					CurrentRowIndex = TotalRows - 1;
				}
				else if (CurrentRowIndex != 0 && CurrentRowIndex > 0)
				{
					if (CurrentRowIndex > TotalRows - 1)
						CurrentRowIndex = TotalRows - 1;

					ManageRow(CurrentRowIndex);

					_currentRowScanIndex = CurrentRowIndex;

					CurrentRowIndex--;
				}
			}
		}

		/// <summary>
		/// Column version of ScanRowsForward, with the same wrap from TotalColumns back to column
		/// 0.
		/// </summary>
		public void ScanColumnsForward(int count)
		{
			if (count < 1)
				return;

			_previousElement = null;

			if (count == 1)
			{
				if (_previousElementsPerColumn != null && _previousElementsPerColumn.Any())
				{
					UnfocusGridElements(_previousElementsPerColumn);
				}

				if (CurrentColumnIndex == 0)
				{
					ManageColumn(CurrentColumnIndex);

					_currentColumnScanIndex = CurrentColumnIndex;

					CurrentColumnIndex++;
				}
				else if (CurrentColumnIndex != 0 && CurrentColumnIndex < TotalColumns)
				{
					ManageColumn(CurrentColumnIndex);

					_currentColumnScanIndex = CurrentColumnIndex;

					CurrentColumnIndex++;
				}
				else
				{
					CurrentColumnIndex = 0;
					_currentColumnScanIndex = CurrentColumnIndex;
					ManageColumn(CurrentColumnIndex);

					CurrentColumnIndex++;
				}
			}
		}

		/// <summary>
		/// Column version of ScanRowsBackward: it clamps a cursor past the end, jumps from column 0
		/// to the last column, and does nothing on a negative cursor.
		/// </summary>
		public void ScanColumnsBackward(int count)
		{
			if (count < 1)
				return;

			if (CurrentColumnIndex < 0)
				return;

			_previousElement = null;

			if (count == 1)
			{
				if (_previousElementsPerColumn != null && _previousElementsPerColumn.Any())
				{
					UnfocusGridElements(_previousElementsPerColumn);
				}

				if (CurrentColumnIndex == 0)
				{
					ManageColumn(CurrentColumnIndex);

					_currentColumnScanIndex = CurrentColumnIndex;

					CurrentColumnIndex = TotalColumns - 1;
				}
				else if (CurrentColumnIndex != 0 && CurrentColumnIndex > 0)
				{
					if (CurrentColumnIndex > TotalColumns - 1)
						CurrentColumnIndex = TotalColumns - 1;

					ManageColumn(CurrentColumnIndex);

					_currentColumnScanIndex = CurrentColumnIndex;

					CurrentColumnIndex--;
				}
			}
		}

		/* Remove focus */
		private void UnfocusGridElements(IEnumerable<object> previousElementsPerRow)
		{
			previousElementsPerRow.ForEach(element =>
			{
				if (!(element is ContentView cTreeView)) return;

				if (cTreeView.Children.FirstOrDefault() is ThicknedFrame tFrame)
				{
					tFrame.BorderColor = Color.Transparent;
				}
			});
		}

		/* Remove focus*/
		public void UnfocusAllGridElements()
		{
			Children.ForEach(element =>
			{
				if (!(element is ContentView cTreeView)) return;

				if (cTreeView.Children.FirstOrDefault() is ThicknedFrame tFrame)
				{
					tFrame.BorderColor = Color.Transparent;
				}
			});
		}

		/// <summary>
		/// Fine step along the chosen row. The previously visited cell goes back to the
		/// preselection colour, so the row stays marked, and the current cell gets the selection
		/// colour. The column cursor is shared with cell scanning, so the walk starts wherever that
		/// cursor stands, and it wraps by TotalColumns.
		/// </summary>
		public void ScanSelectedRowForward()
		{
			if (_previousElement != null)
			{
				_previousElement.BorderColor = Color.FromHex(UserVm.UserSettings.PreselectionColor);
			}

			var currentElement = GetGridElement(CurrentColumnIndex, _currentRowScanIndex);

			_currentGridElement = currentElement;

			if (currentElement is ContentView cElement)
			{
				if (cElement.Children.FirstOrDefault() is ThicknedFrame tFrame)
				{
					tFrame.BorderColor = Color.FromHex(UserVm.UserSettings.SelectionColor);

					_previousElement = tFrame;
				}
			}

			if (CurrentColumnIndex < TotalColumns - 1)
			{
				CurrentColumnIndex++;
			}
			else
			{
				CurrentColumnIndex = 0;
			}
		}

		/// <summary>
		/// Wraps to the last index of the selected row's child count. A row holding 4 children
		/// wraps to column 3.
		/// </summary>
		public void ScanSelectedRowBackward()
		{
			if (_previousElement != null)
			{
				_previousElement.BorderColor = Color.FromHex(UserVm.UserSettings.PreselectionColor);
			}

			var currentElement = GetGridElement(CurrentColumnIndex, _currentRowScanIndex);

			_currentGridElement = currentElement;

			if (currentElement is ContentView cElement)
			{
				if (cElement.Children.FirstOrDefault() is ThicknedFrame tFrame)
				{
					tFrame.BorderColor = Color.FromHex(UserVm.UserSettings.SelectionColor);

					_previousElement = tFrame;
				}
			}

			if (CurrentColumnIndex > 0)
			{
				CurrentColumnIndex--;
			}
			else
			{
				CurrentColumnIndex = _currentElementsPerRow.Count - 1;
			}
		}

		/// <summary>
		/// Fine step down the chosen column, sharing the row cursor and wrapping by TotalRows.
		/// </summary>
		public void ScanSelectedColumnForward()
		{
			if (_previousElement != null)
			{
				_previousElement.BorderColor = Color.FromHex(UserVm.UserSettings.PreselectionColor);
			}

			var currentElement = GetGridElement(_currentColumnScanIndex, CurrentRowIndex);

			_currentGridElement = currentElement;

			if (currentElement is ContentView cElement)
			{
				if (cElement.Children.FirstOrDefault() is ThicknedFrame tFrame)
				{
					tFrame.BorderColor = Color.FromHex(UserVm.UserSettings.SelectionColor);

					_previousElement = tFrame;
				}
			}

			if (CurrentRowIndex < TotalRows - 1)
			{
				CurrentRowIndex++;
			}
			else
			{
				CurrentRowIndex = 0;
			}
		}

		/// <summary>
		/// Wraps to the last index of the selected column's child count.
		/// </summary>
		public void ScanSelectedColumnBackward()
		{
			if (_previousElement != null)
			{
				_previousElement.BorderColor = Color.FromHex(UserVm.UserSettings.PreselectionColor);
			}

			var currentElement = GetGridElement(_currentColumnScanIndex, CurrentRowIndex);

			_currentGridElement = currentElement;

			if (currentElement is ContentView cElement)
			{
				if (cElement.Children.FirstOrDefault() is ThicknedFrame tFrame)
				{
					tFrame.BorderColor = Color.FromHex(UserVm.UserSettings.SelectionColor);

					_previousElement = tFrame;
				}
			}

			if (CurrentRowIndex > 0)
			{
				CurrentRowIndex--;
			}
			else
			{
				CurrentRowIndex = _currentElementsPerColumn.Count - 1;
			}
		}

		/// <summary>
		/// Fine step through the stored group. A null entry stands for an off-grid position, so the
		/// step falls back to the first element and restarts the index. For the group [A, B, null],
		/// the visits run A, B, then A with the index reset to 0 and advanced to 1, so the cycle is
		/// A, B, A, B.
		/// </summary>
		public void ScanContiguousElementForward(IEnumerable<object> contiguousElements)
		{
			if (_previousElement != null)
			{
				_previousElement.BorderColor = Color.FromHex(UserVm.UserSettings.PreselectionColor);
			}

			var newContiguousElements = contiguousElements.ToList();

			if (!newContiguousElements.Any()) return;

			var newObject = newContiguousElements.ElementAt(_contiguousElementsIndex);

			if (newObject != null)
				_currentGridElement = newObject;
			else
			{
				_currentGridElement = newContiguousElements.FirstOrDefault();
				_contiguousElementsIndex = 0;
			}

			// When the element cannot be highlighted, the method returns before the index
			// advances.
			if (!(_currentGridElement is ContentView cElement)) return;

			if (!(cElement.Children.FirstOrDefault() is ThicknedFrame tFrame)) return;

			tFrame.BorderColor = Color.FromHex(UserVm.UserSettings.SelectionColor);
			_previousElement = tFrame;


			if (_contiguousElementsIndex < newContiguousElements.Count - 1)
			{
				_contiguousElementsIndex++;
			}
			else
			{
				_contiguousElementsIndex = 0;
			}
		}

		/// <summary>
		/// Backward counterpart: it steps the index down and wraps to the last position. A null
		/// entry falls back to the first element, as in the forward method.
		/// </summary>
		public void ScanContiguousElementBackward(IEnumerable<object> contiguousElements)
		{
			if (_previousElement != null)
			{
				_previousElement.BorderColor = Color.FromHex(UserVm.UserSettings.PreselectionColor);
			}

			var newContiguousElements = contiguousElements.ToList();

			if (!newContiguousElements.Any()) return;

			var newObject = newContiguousElements.ElementAt(_contiguousElementsIndex);

			if (newObject != null)
				_currentGridElement = newObject;
			else
			{
				_currentGridElement = newContiguousElements.FirstOrDefault();
				_contiguousElementsIndex = 0;
			}

			if (!(_currentGridElement is ContentView cElement)) return;

			if (!(cElement.Children.FirstOrDefault() is ThicknedFrame tFrame)) return;

			tFrame.BorderColor = Color.FromHex(UserVm.UserSettings.SelectionColor);
			_previousElement = tFrame;

			if (_contiguousElementsIndex > 0)
			{
				_contiguousElementsIndex--;
			}
			else
			{
				_contiguousElementsIndex = newContiguousElements.Count - 1;
			}
		}

		/// <summary>
		/// Adds one GridCell per row and column pair; 3 rows and 4 columns give 12. The handler is
		/// detached and re-attached so repeated calls never subscribe twice, but each call still
		/// appends a full new set of cells.
		/// </summary>
		public void SetGridCells()
		{
			var cells = RowDefinitions.Count * ColumnDefinitions.Count;

			GridCells.CollectionChanged -= GridCells_CollectionChanged;
			GridCells.CollectionChanged += GridCells_CollectionChanged;

			for (var i = 0; i < cells; i++)
			{
				GridCells.Add(new GridCell());
			}
		}

		/// <summary>
		/// Each Add raises its own event, so only the first new item is read. It places a white,
		/// rounded, borderless cell at the GridCell's column and row.
		/// </summary>
		private void GridCells_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems == null || e.NewItems.Count == 0 || !(e.NewItems[0] is GridCell gridCell)) return;

			Children.Add(new ContentView
				{
					Content = new Frame
					{
						BorderColor = Color.Transparent,
						BackgroundColor = Color.White,
						CornerRadius = 5
					}
				},
				gridCell.Column,
				gridCell.Row);
		}

		/// <summary>
		/// Unsubscribing before subscribing leaves exactly one handler per message, however often
		/// the binding context changes.
		/// </summary>
		private void ScansionableGrid_OnBindingContextChanged(object sender, EventArgs e)
		{
			MessagingCenter.Unsubscribe<UserViewModel, IAccessibilityButton>(this, "Simulate");
			MessagingCenter.Unsubscribe<UserViewModel>(this, "RunAutoscanTimer");

			MessagingCenter.Subscribe<UserViewModel, IAccessibilityButton>(this, "Simulate", (b, o) =>
				{
					ManageScan(o);
				}
			);
			MessagingCenter.Subscribe<UserViewModel>(this, "RunAutoscanTimer", n =>
				{
					RunAutoscanTimer();
				}
			);
		}

		/// <summary>
		/// Directions for the fine scan. Left is the first member, so it is the default value of
		/// the direction properties.
		/// </summary>
		private enum ScanDirection
		{
			Left,
			Right,
			Up,
			Down
		}
	}
}
