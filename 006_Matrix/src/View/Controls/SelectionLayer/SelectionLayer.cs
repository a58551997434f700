/*
 * Overlays a Grid of highlight shapes on a player grid and decides which item is preselected and
 * which is selected. Input can come from touch, from eye tracking (autoclick, hover or sensor), or
 * from switch scanning that is either timed (AutoScan) or stepped by buttons (ManualScan). Setting
 * ItemsSource rebuilds the ordered item list and the sorted lists of occupied rows and columns
 * that every scan step and cell lookup reads. Each step sets PreselectedItem, whose setter draws
 * the marker. A Select press then copies it into SelectedItem, restrokes the marker in the
 * selection colour and raises ActiveItemSelected. Playerstructure_Appearing must run before
 * anything is drawn, because CreateAndRemoveMarkers does nothing until the parent structure is
 * known.
 */
using Autofac;
using Matrix.Resources;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Plugins.Jump;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.ViewModels;
using Matrix.Services;
using Matrix.Shared.Utility;
using Matrix.View.Player;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Font = Xamarin.Forms.Font;

namespace Matrix.View.Controls.SelectionLayer
{
    using View = Xamarin.Forms.View;
    using Rectangle = Xamarin.Forms.Shapes.Rectangle;
    using Command = Xamarin.Forms.Command;

    public class SelectionLayer : Grid
    {
        /// <summary>
        /// Raised from the SelectedItem property-changed callback with the old and new values, so
        /// it fires only when the bindable value actually changes.
        /// </summary>
        public event EventHandler<PropertyValueChangedEventArgs> SelectionChanged;
        /// <summary>
        /// Raised after a selection has been drawn in the selection colour, carrying the selected
        /// item; it also fires when the marker could not be found or recoloured.
        /// </summary>
        public event EventHandler<object> ActiveItemSelected;
        /// <summary>
        /// Raised only while cell zoom is enabled, carrying the item that was preselected before
        /// the change so a listener can undo its zoom.
        /// </summary>
        public event EventHandler<object> ZoomItemPreSelected;

        #region Static fields
        /// <summary>
        /// Resolved from the container on every read, so each use sees the current user settings
        /// rather than a copy taken at construction.
        /// </summary>
        private UserSettings _userSettings => App.Container.Resolve<ICurrentStateService>().CurrentUserSettings;

        /// <summary>
        /// A null ScanEngineMode counts as false, meaning AutoScan waits for a Select press to
        /// start instead of starting by itself on appearing and after each selection.
        /// </summary>
        private bool _useAutoPlayInAutoMode => _userSettings.ScanEngineMode == null ? false : (bool)_userSettings.ScanEngineMode;
        /// <summary>
        /// Seconds per scan step. It is the timer interval in StartScan and also the pause before a
        /// scan restarts after a selection; for example, 1.5 gives 1500 ms.
        /// </summary>
        private double _timerScanInSeconds => _userSettings.ScanTick;
        #endregion

        #region Bindable properties

        /// <summary>
        /// Changing the column count rebuilds ColumnDefinitions through SetColumns. ManualMove also
        /// uses this value as its wrap bound and as the ring length for circular distances.
        /// </summary>
        public static readonly BindableProperty ColumnsRequestProperty =
            BindableProperty.Create(nameof(ColumnsRequest),
                typeof(int),
                typeof(SelectionLayer),
                propertyChanged: (bindable, value, newValue) =>
                    ((SelectionLayer)bindable).SetColumns((int)newValue), defaultBindingMode: BindingMode.TwoWay);

        public int ColumnsRequest
        {
            get { return (int)GetValue(ColumnsRequestProperty); }
            set { SetValue(ColumnsRequestProperty, value); }
        }

        /// <summary>
        /// Changing the row count rebuilds RowDefinitions through SetRows. It is also the ring
        /// length when vertical candidates are compared and the full-height test in
        /// SelectElem_SelectColumnThenRow.
        /// </summary>
        public static readonly BindableProperty RowsRequestProperty =
            BindableProperty.Create(nameof(RowsRequest),
                typeof(int),
                typeof(SelectionLayer),
                propertyChanged: (bindable, value, newValue) =>
                    ((SelectionLayer)bindable).SetRows((int)newValue), defaultBindingMode: BindingMode.TwoWay);

        public int RowsRequest
        {
            get { return (int)GetValue(RowsRequestProperty); }
            set { SetValue(RowsRequestProperty, value); }
        }

        /// <summary>
        /// Expressed as a percentage of the layer's shorter side, not in device units;
        /// SetCellSpacing turns it into the absolute value.
        /// </summary>
        public static readonly BindableProperty CellSpacingProperty =
            BindableProperty.Create(nameof(CellSpacing),
                typeof(double),
                typeof(SelectionLayer),
                propertyChanged: (bindable, value, newValue) =>
                   ((SelectionLayer)bindable).SetCellSpacing(), defaultBindingMode: BindingMode.TwoWay);
        /// <summary>
        /// Last absolute spacing computed by SetCellSpacing; it is applied to padding and to both
        /// row and column spacing.
        /// </summary>
        private double _absoluteCellSpacing { get; set; }
        public double CellSpacing
        {
            get { return (double)GetValue(CellSpacingProperty); }
            set { SetValue(CellSpacingProperty, value); }
        }
        /// <summary>
        /// Read live from settings, so the scan branch can change between calls. The order of
        /// _columnRowBordersOrdered, however, is fixed only when ItemsSource is set.
        /// </summary>
        public CellsScanModeEnum SelectedScanMode
        {
            get => App.Container.Resolve<ICurrentStateService>().CurrentUserSettings.CurrentScanMode;
        }

        public GridInteractionType SelectedGridInteractionType
        {
            get => App.Container.Resolve<ICurrentStateService>().CurrentUserSettings.GridInteractionType;
        }

        /// <summary>
        /// Items sorted for the current scan mode. Every index stored in indexScan and in the
        /// current/previous index lists points into this list.
        /// </summary>
        private IList _columnRowBordersOrdered { get; set; }
        /// <summary>
        /// Holds an actual grid row value taken from rowsAvailableInThisPlayerCustomGrid, not a
        /// position within that list.
        /// </summary>
        private int indexRowScan { get; set; }
        /// <summary>
        /// Holds an actual grid column value; in RowColumn mode it is the column the next item step
        /// looks at inside the locked row.
        /// </summary>
        private int indexColumnScan { get; set; }
        /// <summary>
        /// Position in _columnRowBordersOrdered of the next item for sequential scanning;
        /// ManualMove falls back to it when no item is given.
        /// </summary>
        private int indexScan;
        /// <summary>
        /// Position within rowsAvailableInThisPlayerCustomGrid. After each group step it already
        /// points one past the row just shown.
        /// </summary>
        private int rowScanned;
        /// <summary>
        /// Position within columnsAvailableInThisPlayerCustomGrid, advanced the same way as
        /// rowScanned.
        /// </summary>
        private int columnScanned;

        /// <summary>
        /// The new list triggers a full rebuild of the ordering and of the row/column lists, and
        /// clears all markers.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource),
                typeof(IList),
                typeof(SelectionLayer),
                propertyChanged: (bindable, value, newValue) =>
                    ((SelectionLayer)bindable).RetrivingColumnRowBordersOrdered((IList)newValue), defaultBindingMode: BindingMode.TwoWay);

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }


        /// <summary>
        /// The change callback only forwards the old and new values to SelectionChanged; drawing of
        /// the selection happens in SelectedItemAssignmentUsingPreSelectedItemAsync.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
          BindableProperty.Create(nameof(SelectedItem),
                 typeof(object),
                 typeof(SelectionLayer),
                 defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: async (bindable, value, newValue) => ((SelectionLayer)bindable).SelectedItemChanged(value, newValue));



        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// pausedItem is captured when pause turns on; while it is set, every scan step
        /// re-preselects it instead of advancing.
        /// </summary>
        private object _preselectedItem;
        private object pausedItem;
        /// <summary>
        /// Assigning the same reference is ignored, so no marker is redrawn and no zoom event
        /// fires. A non-null value draws the marker that suits the interaction type. Null stops any
        /// autoclick animation and clears every child shape. The old value is passed on so the zoom
        /// event can report what was left.
        /// </summary>
        public object PreselectedItem
        {
            get => _preselectedItem;
            set
            {
                if (value == _preselectedItem)
                    return;

                var old = _preselectedItem;
                _preselectedItem = value;


                if (_preselectedItem != null)
                {
                    DrawMarker();
                }

                if (_preselectedItem == null)
                {
                    AbortSelectionTimerAnimation();

                }
                OnPropertyChanged(old);

            }
        }

        /// <summary>
        /// The completion handler is detached before stopping, so the stopped animation can no
        /// longer trigger a selection through Anim_Completed. All children are removed, which
        /// includes the static markers as well as the animation.
        /// </summary>
        public void AbortSelectionTimerAnimation()
        {

            if(dinAnim != null)
            {
                dinAnim.AnimationCompleted -= Anim_Completed;
                dinAnim.StopAnimation();
            }
            
                currentShape = null;
                Children?.Clear();
            
           
        }
        /// <summary>
        /// Touch pointers and every mode other than Tracker get a plain preselection outline. In
        /// Tracker mode, Autoclick adds a timed fill animation whose completion selects the item,
        /// while Hover and Sensor draw only the outline. Any other TrackingClick value draws
        /// nothing.
        /// </summary>
        private void DrawMarker()
        {
            if (SelectedGridInteractionType != GridInteractionType.Tracker ||
                AppViewModel.App.PlayerService.CurrentPointerDeviceType =="Touch")
            {
                CreateAndRemoveMarkers(PreselectedItem as IGridElement, _userSettings.PreselectionColor, true);
                return;
            }

            if (_userSettings.OcularParameters.TrackingClick == OcularSelection.Autoclick)
            {
                createDynamicAnimationOnPreselectedItem(true);
            }
            else if (_userSettings.OcularParameters.TrackingClick == OcularSelection.Hover)
            {
                CreateAndRemoveMarkers(PreselectedItem as IGridElement, _userSettings.PreselectionColor, true);
               
            }
            else if (_userSettings.OcularParameters.TrackingClick == OcularSelection.Sensor)
            {
                CreateAndRemoveMarkers(PreselectedItem as IGridElement, _userSettings.PreselectionColor, true);
            }
        }

        /// <summary>
        /// Holds the latest animation, whether it came from autoclick or from long press; both
        /// share Anim_Completed as their completion handler.
        /// </summary>
        private DynamicAnimations dinAnim { get; set; }
        /// <summary>
        /// Detaches itself first so one animation selects only once. It then selects the
        /// preselected item without resetting the scan. When Repeat is on, it waits RepeatDelay
        /// seconds (0.8 gives 800 ms) and restarts the animation if an item is still preselected.
        /// </summary>
        private async void Anim_Completed(object sender, EventArgs e)
        {
            dinAnim.AnimationCompleted -= Anim_Completed;
            await UpdateSelectedItemAndRunExecuteCommandandWaitableColorChanging(false);
            if (sender is DynamicAnimations anim && anim.Repeat)
            {


                // The wait uses AutoClickRepeatCts, so a grid or structure change from JumpPlugin
                // cancels it. Any exception here, including a failing conversion of the delay,
                // ends the repeat loop instead of restarting the animation.
                try
                {
                    await Task.Delay(Convert.ToUInt16
                        (_userSettings.OcularParameters.RepeatDelay * 1000f), AutoClickRepeatCts.Token);
                }
                catch (Exception)
                {
                    return;
                }



                if (PreselectedItem != null)
                {
                    createDynamicAnimationOnPreselectedItem(true);
                }
            }
        }

        /// <summary>
        /// Builds the autoclick animation from the ocular settings; for example, an autoclick
        /// duration of 2.5 seconds becomes 2500 ms.
        /// </summary>
        private void createDynamicAnimationOnPreselectedItem(bool addChildren = true)
        {
            var column = (PreselectedItem as IGridElement).Column;
            var row = (PreselectedItem as IGridElement).Row;
            var columnSpan = (PreselectedItem as IGridElement).ColumnSpan;
            var rowSpan = (PreselectedItem as IGridElement).RowSpan;

            dinAnim = new DynamicAnimations()
            {
                AutoStart = true,
                Repeat = _userSettings.OcularParameters.RepeatAutoSelection,
                DurationInMilliseconds = Convert.ToUInt16
                    (_userSettings.OcularParameters.AutoclickDurationSeconds * 1000f),
                SelectedAnimation = (Animations)_userSettings.OcularParameters.SelectedAutoclickShape,
                StartingColor = Color.FromHex(_userSettings.PreselectionColor),
                EndingColor = Color.FromHex(_userSettings.SelectionColor),
                ShapePercentageFilling = _userSettings.OcularParameters.AutoclickAnimationFilling
            };

            dinAnim.AnimationCompleted += Anim_Completed;
            // This call clears Children before drawing the outline, so the animation has to be
            // added afterwards or it would be removed as well.
            CreateAndRemoveMarkers(PreselectedItem as IGridElement, _userSettings.PreselectionColor, true);
            if (addChildren)
            {
                // The animation is placed on the same cell and span as the preselected item, on
                // top of its outline.
                Children.Add(dinAnim, column, row);
                SetColumnSpan(dinAnim, columnSpan);
                SetRowSpan(dinAnim, rowSpan);
            }
        }

        /// <summary>
        /// CallerMemberName fills propertyName with "PreselectedItem" when this is called from that
        /// setter. That is the only case that raises ZoomItemPreSelected.
        /// </summary>
        public virtual void OnPropertyChanged(object oldValue, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == "PreselectedItem" && isZoomActive) { ZoomItemPreSelected?.Invoke(this, oldValue); }
        }

        public bool isZoomActive => _userSettings.IsCellZoomActive;


        /// <summary>
        /// Changing the reference grid copies its row and column count through SetView; a null
        /// value resets the layer.
        /// </summary>
        public static readonly BindableProperty ReferenceGridProperty =
          BindableProperty.Create(nameof(ReferenceGrid),
                 typeof(Grid),
                 typeof(SelectionLayer),
                 propertyChanged: (bindable, value, newValue) =>
                    ((SelectionLayer)bindable).SetView(newValue as Grid), defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// The template is stored, but its change callback does nothing.
        /// </summary>
        public static readonly BindableProperty ItemTemplateProperty =
          BindableProperty.Create(nameof(ItemTemplate),
                 typeof(DataTemplate),
                 typeof(SelectionLayer),
                 propertyChanged: (bindable, value, newValue) =>
                 {
                 }, defaultBindingMode: BindingMode.TwoWay);

        public Grid ReferenceGrid
        {
            get => (Grid)GetValue(ReferenceGridProperty);
            set => SetValue(ReferenceGridProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        #endregion


        #region commands
        /// <summary>
        /// The constructor assigns only the start, stop and refresh commands; the four direction
        /// commands are not set here.
        /// </summary>
        public ICommand StartAutomaticScanCommand { get; set; }
        public ICommand StopAutomaticScanCommand { get; set; }
        public ICommand RefreshAutomaticScanCommand { get; set; }
        public ICommand UpScanCommand { get; set; }
        public ICommand DownScanCommand { get; set; }
        public ICommand RightScanCommand { get; set; }
        public ICommand LeftScanCommand { get; set; }
        #endregion

        #region managed Timers

        /// <summary>
        /// _timerRunning gates the timer callback. Each timer captures the value of
        /// _timerGeneration it was started with, and a later StartScan increments the counter, so
        /// an older timer returns false on its next tick and stops instead of running alongside the
        /// new one.
        /// </summary>
        private bool _timerRunning;
        private int _timerGeneration;
        private Shape currentShape { get; set; }
        private int _timerInSecondsForNullSelection = 1;

        #endregion


        /// <summary>
        /// Distinct starting rows of the items, sorted. A row that is only covered by a span from
        /// above is not included.
        /// </summary>
        List<int> rowsAvailableInThisPlayerCustomGrid { get; set; } = new List<int>();
        /// <summary>
        /// Every row covered by any item's span, sorted. For example, an item at row 0 with RowSpan
        /// 2 and another at row 3 give [0, 1, 3] here, while the list above holds [0, 3].
        /// </summary>
        List<int> rowsAvailableInThisPlayerCustomGridManualMove { get; set; } = new List<int>();
        List<int> columnsAvailableInThisPlayerCustomGrid { get; set; } = new List<int>();
        List<int> columnsAvailableInThisPlayerCustomGridManualMove { get; set; } = new List<int>();

        public double CurrentZoomFactor = 1.2f;
        public float StandardZoomFactor = 1.2f;
        public uint MillisecsForZoomIn = 250;
        public uint MillisecsForZoomOut = 100;

        private double startScale;
        private double yOffset;
        private double xOffset;
        private double currentScale;

        /// <summary>
        /// Cleared by StartScan when only one row (or column) exists and no group is locked yet.
        /// Select presses are ignored until the first item step sets it back to true.
        /// </summary>
        bool _canSelectUsingScanMode { get; set; } = true;

        /// <summary>
        /// Indexes into _columnRowBordersOrdered of the items highlighted in the current row group;
        /// the previous list is used to skip a group identical to the last one shown.
        /// </summary>
        List<int> currentIndexesRowElem = new List<int>();
        List<int> previousIndexesRowElem = new List<int>();
        /// <summary>
        /// Index of the item shown in the last step inside a locked row. A result equal to the
        /// previous one is skipped so that a wide item is not shown twice.
        /// </summary>
        int _currentIndexColumnElem = -1;
        int _previousIndexColumnElem = -1;
        List<int> currentIndexesColumnElem = new List<int>();
        List<int> previousIndexesColumnElem = new List<int>();
        int _currentIndexRowElem = -1;
        int _previousIndexRowElem = -1;

        #region Constructor

        /// <summary>
        /// Both reset calls do the same thing here, clearing the preselected and selected items and
        /// rewinding the indexes. The JumpPlugin events are static and are not unsubscribed in this
        /// class.
        /// </summary>
        public SelectionLayer()
        {
            DoTheInteractionType();
            DoTheScanModeSelected();
            AutoClickRepeatCts = new CancellationTokenSource();
            JumpPlugin.GridChanging += JumpPlugin_GridChanging;
            JumpPlugin.StructureSetChanging += JumpPlugin_GridChanging;
            StopAutomaticScanCommand = new Command(StopScan);
            StartAutomaticScanCommand = new Command(StartScan);
            RefreshAutomaticScanCommand = new Command(RefreshScan);
        }
        #endregion

        /// <summary>
        /// Cancelled whenever JumpPlugin reports a grid or structure change, which ends any pending
        /// autoclick repeat delay.
        /// </summary>
        public CancellationTokenSource AutoClickRepeatCts;
        private void JumpPlugin_GridChanging(object sender, string e)
        {
            AutoClickRepeatCts.Cancel();
        }

        /// <summary>
        /// Recomputes the absolute spacing on resize. Negative sizes, which occur before layout,
        /// are skipped.
        /// </summary>
        private void SelectionLayer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

            if (e.PropertyName == "Height" || e.PropertyName == "Width")
            {
                if (Height < 0 || Width < 0)
                    return;

                SetCellSpacing();
            }
        }

        /// <summary>
        /// When pause turns on, the current preselection is remembered. In AutoScan the timer is
        /// started if no scan was running; otherwise startedScan is cleared. When pause turns off,
        /// the remembered item is dropped and scanning advances normally again.
        /// </summary>
        private void OnIsPauseActiveChanged(object sender, PropertyValueChangedEventArgs<bool> e)
        {
            if (e.NewValue)
            {
                pausedItem = PreselectedItem;

                if (SelectedGridInteractionType == GridInteractionType.AutoScan && !startedScan)
                {
                    StartScan();
                    startedScan = true;
                }
                else
                {
                    startedScan = false;
                }

            }
            else
            {
                pausedItem = null;
            }
        }

        private void SelectedItemChanged(object oldValue, object newValue)
        {
            SelectionChanged?.Invoke(this, new PropertyValueChangedEventArgs(oldValue, newValue));
        }

        /// <summary>
        /// Must be set before any marker can be drawn; CreateAndRemoveMarkers returns immediately
        /// while it is null.
        /// </summary>
        PlayerPlayStructure parentPlayerPlayStructure;
        /// <summary>
        /// Handlers are removed before being added so that repeated appearances do not subscribe
        /// twice. The binding context is assumed to be a PlayerViewModel; any other type fails on
        /// the next line. In AutoScan with autoplay on, scanning starts immediately.
        /// </summary>
        public void Playerstructure_Appearing(PlayerPlayStructure playerPlayStructure)
        {
            PropertyChanged -= SelectionLayer_PropertyChanged;
            PropertyChanged += SelectionLayer_PropertyChanged;

            var bindingContext = playerPlayStructure.BindingContext as PlayerViewModel;
            bindingContext.IsPauseActiveChanged -= OnIsPauseActiveChanged;
            bindingContext.IsPauseActiveChanged += OnIsPauseActiveChanged;

            parentPlayerPlayStructure = playerPlayStructure;
            SetCellSpacing();

            if ((SelectedGridInteractionType == GridInteractionType.AutoScan) && _useAutoPlayInAutoMode)
            {
                StartScan();
                startedScan = true;
            }
        }
        /// <summary>
        /// Stops the timer only for AutoScan with autoplay. The timer ends on its next tick, once
        /// it sees _timerRunning cleared.
        /// </summary>
        public void Playerstructure_Disappearing()
        {
            if ((SelectedGridInteractionType == GridInteractionType.AutoScan) && _useAutoPlayInAutoMode)
            {
                StopScan();
            }
        }

        /// <summary>
        /// The pending HandleSelectButton task. While it is running, every scan button press is
        /// ignored, so a second Select cannot overlap the selection delay.
        /// </summary>
        private Task taskSelection;

        /// <summary>
        /// Routes accessibility button presses by interaction type. CellForward, CellBackward,
        /// CellUpward and CellDownward act only in ManualScan with Sequential mode, because the
        /// ManualMove helpers check this. ColumnForward and RowForward step the scan only in
        /// ManualScan, since in AutoScan the timer does the stepping. RowBackward and None do
        /// nothing. In Tracker mode with sensor click, Select chooses the preselected item
        /// directly. Any exception raised while handling is caught and dropped.
        /// </summary>
        public async void UserDB_ScanEventAsync(object sender, ItemEventArgs e)
        {
            try
            {
                if (e.Item is AccessibilityButton pressedButton)
                {
                    if (SelectedGridInteractionType == GridInteractionType.AutoScan ||
                                SelectedGridInteractionType == GridInteractionType.ManualScan)
                    {
                        if (taskSelection != null && !taskSelection.IsCompleted) return;

                        switch (pressedButton.ActionValue)
                        {
                            case AccessibilityButtonAction.None:
                                break;

                            case AccessibilityButtonAction.RowBackward:
                                break;
                            case AccessibilityButtonAction.Select:
                                if (!_canSelectUsingScanMode) break;
                                taskSelection = HandleSelectButton();

                                break;
                            case AccessibilityButtonAction.CellForward:
                                {
                                    ManualMoveRight();
                                    break;
                                }
                            case AccessibilityButtonAction.CellBackward:
                                {
                                    ManualMoveLeft();
                                    break;
                                }
                            case AccessibilityButtonAction.CellUpward:
                                {
                                    ManualMoveUp();
                                    break;
                                }
                            case AccessibilityButtonAction.CellDownward:
                                {
                                    ManualMoveDown();
                                    break;
                                }
                            case AccessibilityButtonAction.ColumnForward:
                                {
                                    if (SelectedGridInteractionType != GridInteractionType.AutoScan)
                                    {
                                        ScanModeSelectionStart();
                                    }

                                    break;
                                }

                            case AccessibilityButtonAction.RowForward:
                                {
                                    if (SelectedGridInteractionType != GridInteractionType.AutoScan)
                                    {
                                        ScanModeSelectionStart();
                                    }

                                    break;
                                }

                            default:
                                break;
                        }
                    }
                    else if(SelectedGridInteractionType == GridInteractionType.Tracker && 
                        _userSettings.OcularParameters.TrackingClick == OcularSelection.Sensor 
                        && pressedButton.ActionValue == AccessibilityButtonAction.Select)
                    {
                        await UpdateSelectedItemAndRunExecuteCommandandWaitableColorChanging(false);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same dispatch as UserDB_ScanEventAsync, taking the sensor directly. In the Tracker
        /// branch the selection task is started without being awaited, so this method returns
        /// before the selection has been drawn.
        /// </summary>
        public void ManageScanActions(AccessibilityButton pressedSensor)
        {
            try
            {
                if (pressedSensor == null)
                    return;

                if (SelectedGridInteractionType == GridInteractionType.AutoScan ||
                                SelectedGridInteractionType == GridInteractionType.ManualScan)
                {
                    if (taskSelection != null && !taskSelection.IsCompleted) return;

                    switch (pressedSensor.ActionValue)
                    {
                        case AccessibilityButtonAction.None:
                            break;

                        case AccessibilityButtonAction.RowBackward:
                            break;
                        case AccessibilityButtonAction.Select:
                            if (!_canSelectUsingScanMode) break;
                            taskSelection = HandleSelectButton();

                            break;
                        case AccessibilityButtonAction.CellForward:
                            {
                                ManualMoveRight();
                                break;
                            }
                        case AccessibilityButtonAction.CellBackward:
                            {
                                ManualMoveLeft();
                                break;
                            }
                        case AccessibilityButtonAction.CellUpward:
                            {
                                ManualMoveUp();
                                break;
                            }
                        case AccessibilityButtonAction.CellDownward:
                            {
                                ManualMoveDown();
                                break;
                            }
                        case AccessibilityButtonAction.ColumnForward:
                            {
                                if (SelectedGridInteractionType != GridInteractionType.AutoScan)
                                {
                                    ScanModeSelectionStart();
                                }

                                break;
                            }

                        case AccessibilityButtonAction.RowForward:
                            {
                                if (SelectedGridInteractionType != GridInteractionType.AutoScan)
                                {
                                    ScanModeSelectionStart();
                                }

                                break;
                            }

                        default:
                            break;
                    }
                }
                else
                {
                    if (SelectedGridInteractionType == GridInteractionType.Tracker &&
                         _userSettings.OcularParameters.TrackingClick == OcularSelection.Sensor
                         && pressedSensor.ActionValue == AccessibilityButtonAction.Select)
                    {
                        UpdateSelectedItemAndRunExecuteCommandandWaitableColorChanging(false);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }



        /// <summary>
        /// The absolute spacing is CellSpacing percent of the shorter side. For example,
        /// CellSpacing 2 on a 500 by 800 layer gives 10, used as the padding on every side and as
        /// the spacing between rows and columns.
        /// </summary>
        private void SetCellSpacing()
        {
            if (Height < 0 || Width < 0)
                return;

            var floorCellSpacing = Math.Min(this.Height, this.Width);

            _absoluteCellSpacing = this.CellSpacing * floorCellSpacing / 100;
            base.Padding = new Thickness(_absoluteCellSpacing);
            base.ColumnSpacing = _absoluteCellSpacing;
            base.RowSpacing = _absoluteCellSpacing;
        }


        /// <summary>
        /// Restarts scanning from the first row and column. If a row or column group was locked,
        /// the switch call unlocks it (or, when the group holds one item, preselects that item and
        /// handles the restart itself). The preselected item is kept. With autoplay in AutoScan,
        /// scanning resumes after one ScanTick interval.
        /// </summary>
        public async void RefreshScan()
        {
            StopScan();
            columnScanned = 0;
            rowScanned = 0;

            if (selectedColumnUsingStop || selectedRowUsingStop)
            {
                SwitchFromColumnRowToRowColumnAndViceversa();
            }

            ResetScanIndexes(false);
            startedScan = false;
            if ((SelectedGridInteractionType == GridInteractionType.AutoScan) && _useAutoPlayInAutoMode)
            {
                await Task.Run(async () => { await Task.Delay((int)(_timerScanInSeconds * 1000)); });
                StartScan();
                startedScan = true;
            }
        }


        /// <summary>
        /// Interprets a Select press according to interaction type, scan mode and whether a group
        /// is locked. In row/column modes, a first press locks the highlighted group, and a second
        /// press stops the scan, unlocks the group, rewinds the indexes and selects. Branches that
        /// leave startedScan false fall through to the final block, which selects the preselected
        /// item and then clears SelectedItem.
        /// </summary>
        private async Task HandleSelectButton()
        {


            if (SelectedGridInteractionType == GridInteractionType.TouchAndMouse)
                return;

            if (SelectedGridInteractionType == GridInteractionType.AutoScan)
            {
                // Without autoplay, the first Select press only starts the timer. Because
                // startedScan is then true, the final block does not select anything on that
                // press.
                if (!_useAutoPlayInAutoMode)
                {
                    if (!_timerRunning)
                    {
                        StartScan();
                        startedScan = true;
                    }
                    else
                    {
                        // A sequential scan stops at the item shown now: the indexes are rewound
                        // and startedScan is cleared, so the final block selects that item.
                        if ((_timerRunning) && (SelectedScanMode == CellsScanModeEnum.Sequential))
                        {
                            StopScan();
                            ResetScanIndexes(false);
                            startedScan = false;
                        }
                        else if ((_timerRunning) &&
                            (SelectedScanMode != CellsScanModeEnum.Sequential) &&
                            (!selectedColumnUsingStop) &&
                            (!selectedRowUsingStop))
                        {
                            // No group is locked yet, so this press locks the highlighted row or
                            // column and the timer continues through its items.
                            SwitchFromColumnRowToRowColumnAndViceversa();
                        }
                        else if ((_timerRunning) &&
                            (SelectedScanMode != CellsScanModeEnum.Sequential) &&
                            (selectedColumnUsingStop || selectedRowUsingStop))
                        {
                            // A group is locked, so this press stops the scan and unlocks the
                            // group; the final block then selects the item shown.
                            StopScan();
                            columnScanned = 0;
                            rowScanned = 0;

                            //solo ora, che ho selezionato quale griglia occorre selezionare, entro in gioco.

                            SwitchFromColumnRowToRowColumnAndViceversa();

                            ResetScanIndexes(false);
                            startedScan = false;
                        }
                    }

                }
                else
                {
                    // With autoplay, selection happens here and the scan restarts by itself.
                    // resetScanAll clears the preselected and selected items once the selection
                    // has been drawn, and the wait of one ScanTick keeps the highlight visible
                    // before scanning resumes.
                    if (SelectedScanMode == CellsScanModeEnum.Sequential || selectedColumnUsingStop || selectedRowUsingStop)
                    {
                        //I need to be sure the timer is stopped or when I manage the evetn selection, the timer mi selects the next element
                        StopScan();
                        columnScanned = 0;
                        rowScanned = 0;

                        //solo ora, che ho selezionato quale griglia occorre selezionare, entro in gioco.

                        SwitchFromColumnRowToRowColumnAndViceversa();

                        ResetScanIndexes(false);
                        startedScan = false;


                        await UpdateSelectedItemAndRunExecuteCommandandWaitableColorChanging(true);


                        await Task.Run(async () => { await Task.Delay((int)(_timerScanInSeconds * 1000)); });

                        StartScan();
                        startedScan = true;

                        return;
                    }


                    // With autoplay and no group locked yet, the press only locks the highlighted
                    // group.
                    SwitchFromColumnRowToRowColumnAndViceversa();

                }
            }
            else if (SelectedGridInteractionType == GridInteractionType.ManualScan)
            {
                if (SelectedScanMode == CellsScanModeEnum.RowColumn ||
                        SelectedScanMode == CellsScanModeEnum.ColumnRow)
                {
                    // Set first so that the final block never selects in this mode. Selection
                    // happens only in the locked-group branch below.
                    startedScan = true;
                    if (selectedColumnUsingStop || selectedRowUsingStop)
                    {
                        StopScan();
                        columnScanned = 0;
                        rowScanned = 0;
                        SwitchFromColumnRowToRowColumnAndViceversa();
                        await UpdateSelectedItemAndRunExecuteCommandandWaitableColorChanging(true);
                        return;
                    }
                    else
                    {
                        SwitchFromColumnRowToRowColumnAndViceversa();
                    }
                }

            }
            if (!startedScan)
            {
                await UpdateSelectedItemAndRunExecuteCommandandWaitableColorChanging(false);
                SelectedItem = null;
            }
        }

        /// <summary>
        /// If the preselected item is already the SelectedItem, the bindable value is not
        /// reassigned, so SelectionChanged does not fire a second time; the marker is still
        /// recoloured and ActiveItemSelected is still raised. With resetScanAll, both items are
        /// then nulled, which also clears the markers through the PreselectedItem setter.
        /// </summary>
        public async Task UpdateSelectedItemAndRunExecuteCommandandWaitableColorChanging(bool resetScanAll)
        {
            if (SelectedItem == PreselectedItem)
            {
                await SelectedItemAssignmentUsingPreSelectedItemAsync();

            }
            else
            {
                SelectedItem = PreselectedItem;
                await SelectedItemAssignmentUsingPreSelectedItemAsync();
            }

            if (resetScanAll)
                ResetScanIndexes(true);

        }

        /// <summary>
        /// With nothing selected, it clears the layer and the preselection. Otherwise, on the UI
        /// thread, it removes the autoclick animation and looks at the first Shape child. If that
        /// shape sits on the selected cell, its stroke is turned to the selection colour. If it
        /// sits elsewhere, the markers are redrawn in the selection colour. If no Shape child
        /// exists at all, nothing is drawn.
        /// </summary>
        private async Task SelectedItemAssignmentUsingPreSelectedItemAsync()
        {
            if (SelectedItem == null)
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    Children.Clear();
                });

                PreselectedItem = null;
                return;
            }

            var selectedColumn = (SelectedItem as IGridElement).Column;
            var selectedRow = (SelectedItem as IGridElement).Row;
            var selectedcolumnSpan = (SelectedItem as IGridElement).ColumnSpan;
            var selectedrowSpan = (SelectedItem as IGridElement).RowSpan;

            await Device.InvokeOnMainThreadAsync(async () =>
            {
                if (dinAnim != null)
                    Children.Remove(dinAnim);

                // This local variable shadows the field of the same name; the field is not changed
                // here.
                Shape currentShape = Children?.FirstOrDefault(child => child is Shape) as Shape;

                if (currentShape != null)
                {
                    if (currentShape == null)
                    {
                        CreateAndRemoveMarkers(SelectedItem as IGridElement, _userSettings.SelectionColor);
                    }
                    else if (currentShape != null)
                    {
                        if (Grid.GetColumn(currentShape) == selectedColumn && Grid.GetRow(currentShape) == selectedRow)
                        {
                            var brush = new SolidColorBrush(Color.FromHex(_userSettings.SelectionColor));
                            currentShape.Stroke = brush;

                        }
                        else
                        {
                            CreateAndRemoveMarkers(SelectedItem as IGridElement, _userSettings.SelectionColor);
                        }
                    }

                }
                // Raised inside the UI-thread block, after any recolouring, whenever an item is
                // selected.
                if (SelectedItem != null) { ActiveItemSelected?.Invoke(this, SelectedItem); }

            });
        }
        #region proc di selezione
        #region standard scan procedures
        /// <summary>
        /// Moves the preselection from item by one step in a direction: a row offset of -1 or 1
        /// moves up or down, and a column offset of -1 or 1 moves left or right. With no offsets it
        /// preselects the cell of item itself and sets indexScan to that item. A null item falls
        /// back to the item at indexScan.
        /// </summary>
        private void ManualMove(object item, int columnVariable = 0, int rowVariable = 0, int columnSpanVariable = 0, int rowSpanVariable = 0)
        {
            if (_columnRowBordersOrdered.Count == 0)
            {
                return;
            }

            if (item == null)
            {
                item = _columnRowBordersOrdered[indexScan];
            }

            int nextRow, nextColumn;
            var currentColumn = (item as IGridElement).Column;
            var currentRow = (item as IGridElement).Row;
            var currentColumnSpan = (item as IGridElement).ColumnSpan;
            var currentRowSpan = (item as IGridElement).RowSpan;
            var currentOppositeColumn = (item as IGridElement).OppositeColumn;
            var currentOppositeRow = (item as IGridElement).OppositeRow;

            nextRow = currentRow;
            nextColumn = currentColumn;

            // Upward moves from Row and downward moves from OppositeRow; left and right use Column
            // and OppositeColumn in the same way. Only the first nonzero offset is honoured.
            if (rowVariable == -1) //su
            {
                nextRow = currentRow + rowVariable;
            }
            else if (rowVariable == 1) //giù
            {
                nextRow = currentOppositeRow + rowVariable;
            }
            else if (columnVariable == -1)//sinistra
            {
                nextColumn = currentColumn + columnVariable;
            }
            else if (columnVariable == 1)//destra
            {
                nextColumn = currentOppositeColumn + columnVariable;
            }

            // Moving past an edge wraps around using the lists that include spanned cells. For
            // example, with ColumnsRequest 4, moving right from OppositeColumn 3 gives 4, which
            // wraps to the first covered column.
            if (nextColumn < 0)
            {
                nextColumn = columnsAvailableInThisPlayerCustomGridManualMove.LastOrDefault();
            }

            if (nextRow < 0)
            {
                nextRow = rowsAvailableInThisPlayerCustomGridManualMove.LastOrDefault();
            }

            if (nextColumn >= ColumnsRequest)
            {
                nextColumn = columnsAvailableInThisPlayerCustomGridManualMove.FirstOrDefault();
            }

            if (nextRow >= RowsRequest)
            {
                nextRow = rowsAvailableInThisPlayerCustomGridManualMove.FirstOrDefault();
            }

            // Downward move. First it looks for an item whose Row is the next row and whose
            // OppositeColumn equals the current column. If there is none, it takes the nearest row
            // group at or below (or, when none exists, above) and picks the item whose Column is
            // circularly closest to any column of the current span.
            if (rowVariable == 1)
            {
                var elemAtNextCell = _cellContainerBorders.Where(x => x.Row == nextRow && x.OppositeColumn == nextColumn).FirstOrDefault();
                if (elemAtNextCell == null)
                {
                    //caso in cui bisogna riposizionare orizzontalm,mente
                    var ListDoiter = _cellContainerBorders.Where(x => x.Row >= nextRow).OrderBy(x => x.Row).ThenBy(x => x.Column).ToList();
                    if (!ListDoiter.Any())
                    {
                        ListDoiter = _cellContainerBorders.Where(x => x.Row < nextRow).OrderBy(x => x.Row).ThenBy(x => x.Column).ToList();
                    }


                    // The candidate list is non-empty whenever any items are loaded, because the
                    // second query takes every item the first one excluded.
                    var firstRow = ListDoiter.FirstOrDefault().Row;

                    //selection of the first available row
                    var nextAvaliableRow = ListDoiter.Where(x => x.Row == firstRow);
                    var nextAvailableColumnList = nextAvaliableRow.Select(i => i.Column).ToList();

                    // For example, with 4 columns, a current Column of 1 with ColumnSpan 2 and
                    // candidates at columns [0, 3]: offset 0 finds column 0 at distance 1, and
                    // offset 1 finds column 3 at distance 1. The tie keeps the first, so the item
                    // at column 0 is chosen.
                    var index = MinDistanceForEachSpanAnalyzed(currentColumnSpan, nextColumn, nextAvailableColumnList, ColumnsRequest);
                    PreselectedItem = nextAvaliableRow.ToList()[index];

                }
                else
                {
                    PreselectedItem = elemAtNextCell;
                }
                return;

            }

            // Upward move, mirroring the downward case. It matches on OppositeRow and
            // OppositeColumn, orders candidates by OppositeRow descending, and takes the nearest
            // group at or above, falling back to rows below.
            if (rowVariable == -1)
            {
                var elemAtNextCell = _cellContainerBorders.Where(x => x.OppositeRow == nextRow && x.OppositeColumn == nextColumn).FirstOrDefault();
                if (elemAtNextCell == null)
                {
                    //caso in cui bisogna riposizionare orizzontalm,mente
                    var ListDoiter = _cellContainerBorders.Where(x => x.OppositeRow <= nextRow).OrderByDescending(x => x.OppositeRow).ThenBy(x => x.Column).ToList();
                    if (!ListDoiter.Any())
                    {
                        ListDoiter = _cellContainerBorders.Where(x => x.Row > nextRow).OrderByDescending(x => x.OppositeRow).ThenBy(x => x.Column).ToList();
                    }


                    var firstRow = ListDoiter.FirstOrDefault().OppositeRow;

                    var nextAvaliableRow = ListDoiter.Where(x => x.OppositeRow == firstRow).ToList();
                    //selection of the first available row
                    var nextAvailableColumnList = nextAvaliableRow.Select(p => p.Column).ToList();

                    var index = MinDistanceForEachSpanAnalyzed(currentColumnSpan, nextColumn, nextAvailableColumnList, ColumnsRequest);
                    PreselectedItem = nextAvaliableRow[index];
                }
                else
                {
                    PreselectedItem = elemAtNextCell;
                }
                return;
            }


            // Rightward move. It looks for an item at the next column whose OppositeRow equals the
            // current row; otherwise it takes the nearest column group to the right, falling back
            // to columns on the left, and picks by closest Row. The current ColumnSpan sets how
            // many offsets are tried.
            if (columnVariable == 1)
            {
                var elemAtNextCell = _cellContainerBorders.Where(x => x.OppositeRow == nextRow && x.Column == nextColumn).FirstOrDefault();
                if (elemAtNextCell == null)
                {
                    //caso in cui bisogna riposizionare verticalmente
                    var ListDoiter = _cellContainerBorders.Where(x => x.Column >= nextColumn).OrderBy(x => x.Column).ThenByDescending(x => x.Row).ToList();
                    if (!ListDoiter.Any())
                    {
                        ListDoiter = _cellContainerBorders.Where(x => x.Column < nextColumn).OrderBy(x => x.Column).ThenByDescending(x => x.Row).ToList();
                    }


                    var firstColumn = ListDoiter.FirstOrDefault().Column;

                    var nextAvailableColumn = ListDoiter.Where(x => x.Column == firstColumn).ToList();
                    var nextAvailableRowList = nextAvailableColumn.Select(w => w.Row).ToList();

                    var index = MinDistanceForEachSpanAnalyzed(currentColumnSpan, nextRow, nextAvailableRowList, RowsRequest);
                    PreselectedItem = nextAvailableColumn[index];
                }
                else
                {
                    PreselectedItem = elemAtNextCell;
                }
                return;
            }

            // Leftward move, mirroring the rightward case by OppositeColumn in descending order.
            if (columnVariable == -1)
            {
                var elemAtNextCell = _cellContainerBorders.Where(x => x.OppositeRow == nextRow && x.OppositeColumn == nextColumn).FirstOrDefault();
                if (elemAtNextCell == null)
                {
                    //caso in cui bisogna riposizionare verticalmente
                    var ListDoiter = _cellContainerBorders.Where(x => x.OppositeColumn <= nextColumn).OrderByDescending(x => x.OppositeColumn).ThenBy(x => x.Row).ToList();
                    if (!ListDoiter.Any())
                    {
                        ListDoiter = _cellContainerBorders.Where(x => x.Column > nextColumn).OrderByDescending(x => x.OppositeColumn).ThenBy(x => x.Row).ToList();
                    }


                    var firstColumn = ListDoiter.FirstOrDefault().OppositeColumn;

                    var nextAvailableColumn = ListDoiter.Where(x => x.OppositeColumn == firstColumn).ToList();
                    var nextAvailableRowList = nextAvailableColumn.Select(cb => cb.Row).ToList();

                    var index = MinDistanceForEachSpanAnalyzed(currentColumnSpan, nextRow, nextAvailableRowList, RowsRequest);
                    PreselectedItem = nextAvailableColumn[index];
                }
                else
                {
                    PreselectedItem = elemAtNextCell;
                }
                return;
            }

            // Reached only when no offset was given. The lookup clamps and resolves spans exactly
            // as ConverterColumnRowToListIndex does, and a negative result leaves the preselection
            // unchanged.
            indexScan = ConverterColumnRowToListIndex(nextColumn, nextRow, (List<IGridElement>)_columnRowBordersOrdered);
            if (indexScan >= 0)
            {
                PreselectedItem = _columnRowBordersOrdered[indexScan];
            }
        }

        /// <summary>
        /// Tries each offset from nextColumnOrRow up to selectedSpan - 1 and keeps the candidate
        /// with the strictly smallest circular distance, so ties keep the earliest offset and the
        /// earliest candidate. It returns a position in the candidate list, and 0 when the span is
        /// 0 or there are no candidates.
        /// </summary>
        private int MinDistanceForEachSpanAnalyzed
            (int selectedSpan, int nextColumnOrRow, List<int> rowsOrColumnsOfCellsWithNextColumnOrRowSelected, int rowsOrColumnRequest)
        {
            var index = 0;
            var minDistance = int.MaxValue;
            for (int s = 0; s < selectedSpan; s++)
            {
                var x = 0;
                var y = 0;
                (x, y) = MinDistanceFromRowOrColumn(nextColumnOrRow + s, rowsOrColumnsOfCellsWithNextColumnOrRowSelected, rowsOrColumnRequest);


                if (x < minDistance)
                {
                    minDistance = x;
                    index = y;
                }
            }
            return index;
        }
        /// <summary>
        /// Returns the smallest distance together with the candidate's position. An empty list
        /// gives (int.MaxValue, -1), which never beats the starting minimum in the caller.
        /// </summary>
        private (int, int) MinDistanceFromRowOrColumn(int selectedRowOrColumn, List<int> nextColumnOrRowSelected, int rowsOrColumnRequest)
        {
            var minDistance = int.MaxValue;
            var index = -1;

            for (int i = 0; i < nextColumnOrRowSelected.Count(); i++)
            {
                int x = MinDistance(rowsOrColumnRequest, selectedRowOrColumn, nextColumnOrRowSelected[i]);

                if (x < minDistance)
                {
                    minDistance = x;
                    index = i;
                }
            }
            return (minDistance, index);
        }
        /// <summary>
        /// Distance on a ring of len_my_list positions. For example, with length 5, the positions 0
        /// and 4 are 1 apart, not 4.
        /// </summary>
        private int MinDistance(int len_my_list, int idx_1, int idx_2)
        {
            var abs_val = Math.Abs(idx_1 - idx_2);
            return Math.Min(len_my_list - abs_val, abs_val);
        }

        /// <summary>
        /// A null list clears the markers but keeps the previous ordering and row/column lists.
        /// </summary>
        private void RetrivingColumnRowBordersOrdered(IList items)
        {
            Children?.Clear();

            if (items == null)
                return;

            // The Cast is deferred, so every later query on _cellContainerBorders re-reads the
            // current contents of ItemsSource.
            _cellContainerBorders = ItemsSource.Cast<IGridElement>();

            // Sequential and ColumnRow use row-major order, while RowColumn uses column-major
            // order; any other mode keeps the previous ordering.
            if (SelectedScanMode == CellsScanModeEnum.ColumnRow || SelectedScanMode == CellsScanModeEnum.Sequential)
            {
                _columnRowBordersOrdered = _cellContainerBorders.OrderBy(elem => elem.Row).ThenBy(elem => elem.Column).ToList();
            }
            else if (SelectedScanMode == CellsScanModeEnum.RowColumn)
            {
                _columnRowBordersOrdered = _cellContainerBorders.OrderBy(elem => elem.Column).ThenBy(elem => elem.Row).ToList();
            }

            InstantiateIndexesOfColumnRow();

            //se sono in modalita manualScan mi metto subito su quella centrale
            if (SelectedGridInteractionType == GridInteractionType.ManualScan)
            {
                if (SelectedScanMode == CellsScanModeEnum.Sequential)
                {
                    if (_columnRowBordersOrdered.Count > 0)
                    {
                        // In manual sequential scanning the first item in order is preselected
                        // right away, so the arrow buttons have a starting point.
                        PreselectedItem = _columnRowBordersOrdered[0];
                    }
                    else
                    {
                        PreselectedItem = null;
                    }
                }
                else
                {
                    // In row/column manual scanning, nothing is preselected and any locked group
                    // is released, so the next step starts with a group.
                    PreselectedItem = null;
                    currentIndexesRowElem.Clear();
                    currentIndexesColumnElem.Clear();
                    selectedColumnUsingStop = false;
                    selectedRowUsingStop = false;
                }
            }
        }
        private IEnumerable<IGridElement> _cellContainerBorders;


        /// <summary>
        /// Rebuilds both kinds of row and column lists and rewinds the scan cursors to the first
        /// occupied row and column. FirstOrDefault gives 0 when no items exist.
        /// </summary>
        private void InstantiateIndexesOfColumnRow()
        {
            rowsAvailableInThisPlayerCustomGrid.Clear();
            columnsAvailableInThisPlayerCustomGrid.Clear();

            foreach (var item in _cellContainerBorders)
            {
                if (!rowsAvailableInThisPlayerCustomGrid.Contains(item.Row))
                {
                    rowsAvailableInThisPlayerCustomGrid.Add(item.Row);
                }

                if (!columnsAvailableInThisPlayerCustomGrid.Contains(item.Column))
                {
                    columnsAvailableInThisPlayerCustomGrid.Add(item.Column);
                }
            }

            rowsAvailableInThisPlayerCustomGrid.Sort();
            columnsAvailableInThisPlayerCustomGrid.Sort();

            columnScanned = 0;
            rowScanned = 0;

            indexRowScan = rowsAvailableInThisPlayerCustomGrid.FirstOrDefault();
            indexColumnScan = columnsAvailableInThisPlayerCustomGrid.FirstOrDefault();

            //procedura per impostare le frecce
            columnsAvailableInThisPlayerCustomGridManualMove = new List<int>();
            rowsAvailableInThisPlayerCustomGridManualMove = new List<int>();

            foreach (var item in _cellContainerBorders)
            {
                foreach (var row in Enumerable.Range(item.Row, item.RowSpan).ToArray())
                {
                    if (!rowsAvailableInThisPlayerCustomGridManualMove.Contains(row))
                    {
                        rowsAvailableInThisPlayerCustomGridManualMove.Add(row);
                    }
                }
                foreach (var column in Enumerable.Range(item.Column, item.ColumnSpan).ToArray())
                {
                    if (!columnsAvailableInThisPlayerCustomGridManualMove.Contains(column))
                    {
                        columnsAvailableInThisPlayerCustomGridManualMove.Add(column);
                    }
                }
            }

            rowsAvailableInThisPlayerCustomGridManualMove.Sort();
            columnsAvailableInThisPlayerCustomGridManualMove.Sort();
        }

        #endregion

        #region auto scan procedure

        /// <summary>
        /// startedScan true means a Select press is starting or advancing a scan rather than
        /// choosing, so HandleSelectButton's final block skips the selection. The two flags mark a
        /// locked row or column group whose items are being stepped through one at a time.
        /// </summary>
        bool startedScan;
        private bool selectedRowUsingStop;
        private bool selectedColumnUsingStop;
        /// <summary>
        /// In AutoScan, a grid with a single row (RowColumn) or a single column (ColumnRow) blocks
        /// Select until the first item step, since the one group is locked automatically. The
        /// interval is read once here, so a new ScanTick applies only from the next StartScan. The
        /// timer repeats while its callback returns true and stops once the scan is stopped,
        /// restarted or no longer in AutoScan. In ManualScan this takes a single step.
        /// </summary>
        private void StartScan()
        {
            if (SelectedGridInteractionType == GridInteractionType.AutoScan)
            {
                switch (SelectedScanMode)
                {
                    case CellsScanModeEnum.RowColumn:
                        {
                            if (rowsAvailableInThisPlayerCustomGrid.Count == 1 && !selectedRowUsingStop)
                            {
                                _canSelectUsingScanMode = false;
                            }

                            break;
                        }

                    case CellsScanModeEnum.ColumnRow:
                        {
                            if (columnsAvailableInThisPlayerCustomGrid.Count == 1 && !selectedColumnUsingStop)
                            {
                                _canSelectUsingScanMode = false;
                            }
                            break;
                        }
                    default:
                        break;
                }

                if (!_timerRunning)
                {
                    _timerRunning = true;
                    var generation = ++_timerGeneration;
                    Device.StartTimer(TimeSpan.FromSeconds(_timerScanInSeconds), () =>
                    {
                        if (_timerRunning && generation == _timerGeneration && SelectedGridInteractionType == GridInteractionType.AutoScan)
                        {
                            ScanModeSelectionStart();
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    });
                }
            }
            else if (SelectedGridInteractionType == GridInteractionType.ManualScan)
            {
                ScanModeSelectionStart();
            }
        }
        /// <summary>
        /// Only clears the flag; a running timer ends at its next tick, when its callback returns
        /// false. In ManualScan nothing changes.
        /// </summary>
        private void StopScan()
        {
            if (SelectedGridInteractionType == GridInteractionType.AutoScan)
            {
                _timerRunning = false;
            }
        }

        /// <summary>
        /// Locks or unlocks the current row or column group. A group with a single item skips the
        /// item phase: the scan is stopped and rewound, that item is preselected, and with autoplay
        /// the scan restarts after one ScanTick. When a larger group is being locked, its outlines
        /// turn to the selection colour. With an empty group nothing happens. Being async void,
        /// callers continue before the delayed restart happens.
        /// </summary>
        private async void SwitchFromColumnRowToRowColumnAndViceversa()
        {
            if (SelectedScanMode == CellsScanModeEnum.ColumnRow)
            {
                if (currentIndexesColumnElem.Count == 1)
                {
                    StopScan();
                    columnScanned = 0;
                    rowScanned = 0;
                    ResetScanIndexes(false);
                    startedScan = false;
                    PreselectedItem = _columnRowBordersOrdered[currentIndexesColumnElem.FirstOrDefault()];

                    if (_useAutoPlayInAutoMode)
                    {
                        await Task.Run(async () => { await Task.Delay((int)(_timerScanInSeconds * 1000)); });
                        StartScan();
                        startedScan = true;
                    }

                    return;
                }
                else if (currentIndexesColumnElem.Count > 1)
                {
                    if (!selectedColumnUsingStop)
                    {
                        // Recolours every child to show that the highlighted column is now locked;
                        // each child is treated as a Shape.
                        foreach (Shape shape in Children)
                        {
                            var brush = new SolidColorBrush(Color.FromHex(_userSettings.SelectionColor));
                            shape.Stroke = brush;

                        }
                    }
                    selectedColumnUsingStop = !selectedColumnUsingStop;
                }
            }
            else if (SelectedScanMode == CellsScanModeEnum.RowColumn)
            {
                if (currentIndexesRowElem.Count == 1)
                {
                    StopScan();
                    columnScanned = 0;
                    rowScanned = 0;
                    ResetScanIndexes(false);
                    startedScan = false;
                    PreselectedItem = _columnRowBordersOrdered[currentIndexesRowElem.FirstOrDefault()];
                    if (_useAutoPlayInAutoMode)
                    {
                        await Task.Run(async () => { await Task.Delay((int)(_timerScanInSeconds * 1000)); });
                        StartScan();
                        startedScan = true;
                    }

                    return;
                }
                else if (currentIndexesRowElem.Count > 1)
                {
                    if (!selectedRowUsingStop)
                    {
                        foreach (Shape shape in Children)
                        {
                            var brush = new SolidColorBrush(Color.FromHex(_userSettings.SelectionColor));
                            shape.Stroke = brush;

                        }
                    }
                    selectedRowUsingStop = !selectedRowUsingStop;
                }
            }
        }
        #endregion

        #region manual scan procedures
        /// <summary>
        /// The four direction moves act only in ManualScan with Sequential mode; in any other
        /// combination the button is ignored.
        /// </summary>
        private void ManualMoveUp()
        {
            if (SelectedGridInteractionType == GridInteractionType.ManualScan && SelectedScanMode == CellsScanModeEnum.Sequential)
            {
                ManualMove(PreselectedItem, 0, -1);
            }
        }
        private void ManualMoveDown()
        {
            if (SelectedGridInteractionType == GridInteractionType.ManualScan && SelectedScanMode == CellsScanModeEnum.Sequential)
            {
                ManualMove(PreselectedItem, 0, 1);
            }
        }
        private void ManualMoveRight()
        {
            if (SelectedGridInteractionType == GridInteractionType.ManualScan && SelectedScanMode == CellsScanModeEnum.Sequential)
            {
                ManualMove(PreselectedItem, 1, 0);
            }

        }
        private void ManualMoveLeft()
        {
            if (SelectedGridInteractionType == GridInteractionType.ManualScan && SelectedScanMode == CellsScanModeEnum.Sequential)
            {
                ManualMove(PreselectedItem, -1, 0);
            }
        }
        #endregion
        #endregion

        #region mia proc
        /// <summary>
        /// Performs one scan step. While pause holds an item, that item is preselected again
        /// instead of advancing.
        /// </summary>
        private void ScanModeSelectionStart()
        {
            if (SelectedGridInteractionType == GridInteractionType.TouchAndMouse)
                return;

            if (pausedItem != null)
            {
                PreselectedItem = pausedItem;
                return;
            }

            if (SelectedScanMode == CellsScanModeEnum.Sequential)
            {
                ForwardScan();
            }
            else if (SelectedScanMode == CellsScanModeEnum.ColumnRow)
            {
                SelectColumnThenRow();
            }
            else if (SelectedScanMode == CellsScanModeEnum.RowColumn)
            {
                SelectRowThenColumn();
            }
        }
        /// <summary>
        /// Preselects the item at indexScan (ManualMove with no offsets resolves to the same
        /// index), then advances with wrap-around. For example, with three items the steps go 0, 1,
        /// 2, 0.
        /// </summary>
        public void ForwardScan()
        {
            if (_columnRowBordersOrdered.Count > 0)
            {
                ManualMove(_columnRowBordersOrdered[indexScan]);
                indexScan++;
                if (indexScan >= _columnRowBordersOrdered.Count)
                {
                    indexScan = 0;
                }
            }

        }

        /// <summary>
        /// Same as ForwardScan but stepping backwards, wrapping from 0 to the last item.
        /// </summary>
        public void BackwordsScan()
        {
            if (_columnRowBordersOrdered.Count > 0)
            {
                ManualMove(_columnRowBordersOrdered[indexScan]);
                indexScan--;
                if (indexScan < 0)
                {
                    indexScan = _columnRowBordersOrdered.Count - 1;
                }
            }
        }

        /// <summary>
        /// One step of row-then-column scanning. With no row locked, it highlights every item found
        /// on the next row and advances the row cursor. With a row locked, it steps to the next
        /// item inside that row.
        /// </summary>
        private void SelectRowThenColumn()
        {
            if (_columnRowBordersOrdered.Count == 0)
            {
                return;
            }

            //questo if deve stare prima del selectElem_RowThenColumn, perchè devo permettere l'esecuzione dell'ultimo elemento
            if (rowsAvailableInThisPlayerCustomGrid.Count == 1 && selectedRowUsingStop)
            {
                _canSelectUsingScanMode = true;
            }

            //selezione dell'elemento giusto
            if (selectedRowUsingStop)
            {
                SelectElem_SelectRowThenColumn();
                previousIndexesRowElem = new List<int>();
            }
            else
            {
                //quando non ho selezionato la riga, vado a vedere gli elementi su quella riga e li evidenzio (salvo lo storico degli indici su di un array)
                Children.Clear();
                // Items are gathered by probing each occupied column on the current row. The
                // lookup also matches items spanning into that cell, so an item from an earlier
                // row can be included; duplicates and misses (-1) are skipped.
                currentIndexesRowElem.Clear();

                // Setting null also stops any animation and clears every child, so only this row's
                // outlines remain.
                PreselectedItem = null;

                foreach (var column in columnsAvailableInThisPlayerCustomGrid)
                {
                    var index = ConverterColumnRowToListIndex(column, indexRowScan, (List<IGridElement>)_columnRowBordersOrdered);
                    if (!currentIndexesRowElem.Contains(index) && index >= 0)
                    {
                        currentIndexesRowElem.Add(index);
                    }
                }


                // A row that yields exactly the same items as the previous one is skipped by
                // moving on and recursing. For example, with occupied rows [0, 1] and a single
                // item at row 0 spanning both rows, row 1 repeats row 0 and is passed over.
                if (previousIndexesRowElem.SequenceEqual(currentIndexesRowElem) && _columnRowBordersOrdered.Count > 1 && rowsAvailableInThisPlayerCustomGrid.Count > 1)
                {
                    PrepareNextRowToAnalize();
                    SelectRowThenColumn();
                    return;
                }
                else
                {
                    for (var i = 0; i < currentIndexesRowElem.Count; i++)
                    {
                        var selectedRowElem = _columnRowBordersOrdered[currentIndexesRowElem[i]];
                        var column = (selectedRowElem as IGridElement).Column;
                        var row = (selectedRowElem as IGridElement).Row;
                        var columnSpan = (selectedRowElem as IGridElement).ColumnSpan;
                        var rowSpan = (selectedRowElem as IGridElement).RowSpan;
                        // Outlines are drawn on the UI thread without clearing first, so every
                        // item of the row stays highlighted together.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            CreateAndRemoveMarkers(selectedRowElem as IGridElement, _userSettings.PreselectionColor, false);

                        });
                    }
                    //prepare index for next iteration
                    PrepareNextRowToAnalize();
                }
            }

            // With a single row there is nothing to choose between, so the row is locked right
            // after it is shown and the next step goes straight to its items.
            if (rowsAvailableInThisPlayerCustomGrid.Count == 1 && !selectedRowUsingStop)
            {
                selectedRowUsingStop = true;
            }
        }

        /// <summary>
        /// Moves to the next occupied row, wrapping to the first. By default it also rewinds the
        /// column cursor. It records either the whole highlighted group or the last single item,
        /// depending on which phase is calling.
        /// </summary>
        private void PrepareNextRowToAnalize(bool resetIndexColumnScan = true, bool isPreviousList = true)
        {
            rowScanned++;
            if (rowScanned >= rowsAvailableInThisPlayerCustomGrid.Count)
            {
                rowScanned = 0;
            }
            indexRowScan = rowsAvailableInThisPlayerCustomGrid[rowScanned];
            if (resetIndexColumnScan)
            {
                indexColumnScan = columnsAvailableInThisPlayerCustomGrid.FirstOrDefault();
            }

            if (isPreviousList)
            {
                previousIndexesRowElem = new List<int>(currentIndexesRowElem);
            }
            else
            {
                _previousIndexRowElem = _currentIndexRowElem;
            }
        }

        /// <summary>
        /// Finds the next item inside the locked row, skipping a repeat of the previous item or an
        /// empty cell by advancing the column and recursing. When the span covers the full width,
        /// the column cursor is not advanced.
        /// </summary>
        private void SelectElem_SelectRowThenColumn()
        {
            //set indici corretti, dato che adesso analizzo la colonna selezionata e non avanzo gli indici a react until without premuto il tasto (quindi cmq di fatto mi riferisco alla riga prima che variasse con il +1)
            var indexRowScanLocal = rowScanned - 1;
            // For example, with occupied rows [0, 2, 5] and rowScanned at 0 because it has
            // wrapped, the locked row is 5.
            if (indexRowScanLocal < 0)
            {
                indexRowScanLocal = rowsAvailableInThisPlayerCustomGrid.Count - 1;
            }

            var y = rowsAvailableInThisPlayerCustomGrid[indexRowScanLocal];

            // The -1 column is only a placeholder; the threshold check turns it into the last
            // occupied column, and only the row result is used.
            var x = -1;
            (x,y) = CheckOverUnderThreshold(x, y);

            if (y >= 0)
            {
                _currentIndexColumnElem = -1;

                var ypos = indexColumnScan;
                _currentIndexColumnElem = ConverterColumnRowToListIndex(ypos, y, (List<IGridElement>)_columnRowBordersOrdered);

                if(_currentIndexColumnElem == _previousIndexColumnElem || _currentIndexColumnElem < 0)
                {
                    if (columnsAvailableInThisPlayerCustomGrid.Count > 1)
                    {
                        PrepareNextColumnToAnalize(false, false);
                        SelectElem_SelectRowThenColumn();
                        return;
                    }
                }


                // Both branches preselect the same item. Only the else branch advances the column
                // cursor, so an item whose ColumnSpan equals ColumnsRequest stays put.
                if ((_columnRowBordersOrdered[_currentIndexColumnElem] as IGridElement).ColumnSpan == ColumnsRequest) //se una cella occupa tutta la spazio della griglia vuol dire che non la stiamo analizzando in modalità rowColumn, bensì in modalità singola, quindi subito salvo il valore e mi tolgo dalle palle
                {
                    PreselectedItem = _columnRowBordersOrdered[_currentIndexColumnElem];
                }
                else
                {
                    PreselectedItem = _columnRowBordersOrdered[_currentIndexColumnElem];

                    PrepareNextColumnToAnalize(false, false);

                }
            }
            else
            {
                //qui lascio vuoto perchè non ho bisogno di fare altro
                return;
            }
        }


        /// <summary>
        /// Column-then-row counterpart of SelectRowThenColumn: it highlights a whole column per
        /// step, and once that column is locked, steps through its items row by row.
        /// </summary>
        private void SelectColumnThenRow()
        {
            if (_columnRowBordersOrdered.Count == 0)
            {
                return;
            }

            //questo if deve stare prima del selectElem_ColumnThenRow, perchè devo permettere l'esecuzione dell'ultimo elemento
            if (columnsAvailableInThisPlayerCustomGrid.Count == 1 && selectedColumnUsingStop)
            {
                _canSelectUsingScanMode = true;
            }

            //selezione dell'elemento giusto
            if (selectedColumnUsingStop)
            {
                SelectElem_SelectColumnThenRow();
                previousIndexesColumnElem = new List<int>();
            }
            else
            {
                //quando non ho selezionato la riga, vado a vedere gli elementi su quella riga e li evidenzio (salvo lo storico degli indici su di un array)
                Children.Clear();
                // Items are gathered by probing each occupied row at the current column, including
                // items spanning into that cell.
                currentIndexesColumnElem.Clear();

                PreselectedItem = null;

                foreach (var row in rowsAvailableInThisPlayerCustomGrid)
                {
                    var index = ConverterColumnRowToListIndex
                        (indexColumnScan, row, (List<IGridElement>)_columnRowBordersOrdered);

                    if (!currentIndexesColumnElem.Contains(index) && index >= 0)
                    {
                        currentIndexesColumnElem.Add(index);
                    }
                }


                // A column that yields the same items as the previous one is skipped by moving on
                // and recursing.
                if (previousIndexesColumnElem.SequenceEqual(currentIndexesColumnElem) && _columnRowBordersOrdered.Count > 1 && columnsAvailableInThisPlayerCustomGrid.Count > 1)
                {
                    PrepareNextColumnToAnalize();
                    SelectColumnThenRow();
                    return;
                }
                else
                {
                    for (var i = 0; i < currentIndexesColumnElem.Count; i++)
                    {
                        var selectedColumnElem = _columnRowBordersOrdered[currentIndexesColumnElem[i]];
                        var column = (selectedColumnElem as IGridElement).Column;
                        var row = (selectedColumnElem as IGridElement).Row;
                        var columnSpan = (selectedColumnElem as IGridElement).ColumnSpan;
                        var rowSpan = (selectedColumnElem as IGridElement).RowSpan;
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            CreateAndRemoveMarkers(selectedColumnElem as IGridElement, _userSettings.PreselectionColor, false);


                        });
                    }
                    //prepare index for next iteration
                    PrepareNextColumnToAnalize();
                }
            }

            // With a single column the group is locked immediately, so the next step selects among
            // its items.
            if (columnsAvailableInThisPlayerCustomGrid.Count == 1 && !selectedColumnUsingStop)
            {
                selectedColumnUsingStop = true;
            }
        }


        /// <summary>
        /// Moves to the next occupied column, wrapping to the first. It rewinds the row cursor when
        /// asked, and records the previous group or the previous single item.
        /// </summary>
        private void PrepareNextColumnToAnalize(bool resetIndexRowScan = true, bool isPreviousList = true)
        {
            columnScanned++;
            if (columnScanned >= columnsAvailableInThisPlayerCustomGrid.Count)
            {
                columnScanned = 0;
            }
            indexColumnScan = columnsAvailableInThisPlayerCustomGrid[columnScanned];
            if (resetIndexRowScan)
            {
                indexRowScan = rowsAvailableInThisPlayerCustomGrid.FirstOrDefault();
            }

            if (isPreviousList)
            {
                previousIndexesColumnElem = new List<int>(currentIndexesColumnElem);
            }
            else
            {
                _previousIndexColumnElem = _currentIndexColumnElem;
            }
        }

        /// <summary>
        /// Finds the next item inside the locked column, skipping a repeat or an empty cell by
        /// advancing the row and recursing. For a full-height item the row cursor is not advanced.
        /// </summary>
        private void SelectElem_SelectColumnThenRow()
        {
            //set indici corretti, dato che adesso analizzo la colonna selezionata e non avanzo gli indici a react until without premuto il tasto (quindi cmq di fatto mi riferisco alla riga prima che variasse con il +1)
            var indexColumnScanLocal = columnScanned - 1;
            if (indexColumnScanLocal < 0)
            {
                indexColumnScanLocal = columnsAvailableInThisPlayerCustomGrid.Count - 1;
            }

            var x = columnsAvailableInThisPlayerCustomGrid[indexColumnScanLocal];

            // The -1 row is only a placeholder; the threshold check turns it into the last
            // occupied row, and only the column result is used.
            var y = -1;
            (x, y) = CheckOverUnderThreshold(x, y);

            if (x >= 0)
            {
                _currentIndexRowElem = -1;

                var xpos = indexRowScan;
                _currentIndexRowElem = ConverterColumnRowToListIndex(x, xpos, (List<IGridElement>)_columnRowBordersOrdered);

                if (_currentIndexRowElem == _previousIndexRowElem || _currentIndexRowElem < 0)
                {
                    if (rowsAvailableInThisPlayerCustomGrid.Count > 1)
                    {
                        PrepareNextRowToAnalize(false, false);
                        SelectElem_SelectColumnThenRow();
                        return;
                    }
                }


                int rowSpan = (_columnRowBordersOrdered[_currentIndexRowElem] as IGridElement).RowSpan;
                // A cell spanning every row has no vertical neighbours to visit, so the row cursor
                // stays where it is.
                if (rowSpan == RowsRequest) //se una cella occupa tutta la spazio della griglia vuol dire che non la stiamo analizzando in modalità rowColumn, bensì in modalità singola, quindi subito salvo il valore e mi tolgo dalle palle
                {
                    PreselectedItem = _columnRowBordersOrdered[_currentIndexRowElem];
                }
                else
                {
                    PreselectedItem = _columnRowBordersOrdered[_currentIndexRowElem];

                    PrepareNextRowToAnalize(false, false);

                }
            }
            else
            {
                //qui lascio vuoto perchè non ho bisogno di fare altro
                return;
            }
        }

        #endregion

        /// <summary>
        /// Recreates one column definition per requested column. Each new definition uses the
        /// default star width, so the columns share the space equally.
        /// </summary>
        private void SetColumns(int columnsRequest)
        {
            ColumnDefinitions?.Clear();
            for (var j = 0; j < columnsRequest; j++)
            {
                ColumnDefinitions?.Add(new ColumnDefinition());
            }
        }

        private void SetRows(int rowsRequest)
        {
            RowDefinitions?.Clear();

            for (var i = 0; i < rowsRequest; i++)
            {
                RowDefinitions?.Add(new RowDefinition());
            }
        }

        /// <summary>
        /// Draws an outline over the element's cell and span, optionally clearing every existing
        /// child first. When the matching player view is a ShapeContainer, the outline copies its
        /// shape (ellipse size, path data or rectangle radii) with a stroke of 5 and a negative
        /// margin equal to the source stroke thickness. Otherwise a plain rectangle sized to the
        /// view is used. A source shape of any other type draws nothing.
        /// </summary>
        public void CreateAndRemoveMarkers(IGridElement gridElement, string borderColor, bool cleanBordersAtStart = true)
        {
            if (parentPlayerPlayStructure == null)
                return;

            var column = gridElement.Column;
            var row = gridElement.Row;
            var columnSpan = gridElement.ColumnSpan;
            var rowSpan = gridElement.RowSpan;

            (column, row) = CheckOverUnderThreshold(column, row);
            if (cleanBordersAtStart)
            {
                Children?.Clear();
            }

            var item = parentPlayerPlayStructure.GetViewFromGridElement(gridElement);
            currentShape = (item as ShapeContainer)?.CurrentShape;

            Shape shape = null;
            var brush = new SolidColorBrush(Color.FromHex(borderColor));
            double thickness = 5;

            if (currentShape != null)//caso in cui utilizzo le shape per la creazione della selection
            {
                if (currentShape is Ellipse)
                {
                    var ellipse = currentShape as Ellipse;
                    shape = new Ellipse
                    {
                        WidthRequest = ellipse.Width,
                        HeightRequest = ellipse.Height,
                        Stroke = brush,
                        StrokeThickness = thickness,
                        Margin = new Thickness(-(ellipse.StrokeThickness)),
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Fill = null,
                        Aspect = Stretch.Fill,
                        StrokeLineJoin = PenLineJoin.Round
                    };
                }
                else if (currentShape is Path)
                {
                    var path = currentShape as Path;
                    shape = new Path
                    {
                        Data = path.Data,
                        Stroke = brush,
                        StrokeThickness = thickness,
                        Margin = new Thickness(-(path.StrokeThickness)),
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Fill = null,
                        Aspect = Stretch.Fill,
                        StrokeLineJoin = PenLineJoin.Round
                    };
                }
                else if (currentShape is Rectangle)
                {
                    var rect = currentShape as Rectangle;
                    shape = new Rectangle
                    {
                        WidthRequest = rect.Width,
                        HeightRequest = rect.Height,
                        Stroke = brush,
                        StrokeThickness = thickness,
                        Margin = new Thickness(-(rect.StrokeThickness)),
                        RadiusX = rect.RadiusX,
                        RadiusY = rect.RadiusY,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Fill = null,
                        Aspect = Stretch.Fill,
                        StrokeLineJoin = PenLineJoin.Round
                    };
                }
            }
            else //shape di default
            {
                shape = new Rectangle
                {
                    WidthRequest = item.Width,
                    HeightRequest = item.Height,
                    Stroke = brush,
                    StrokeThickness = thickness,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Fill = null,
                    Aspect = Stretch.Fill,
                };
            }

            if (shape != null)
            {
                Children.Add(shape);
                Grid.SetColumn(shape, column);
                Grid.SetRow(shape, row);
                Grid.SetColumnSpan(shape, columnSpan);
                Grid.SetRowSpan(shape, rowSpan);
            }
        }

        /// <summary>
        /// Clears the preselected and selected items and rewinds every scan cursor.
        /// </summary>
        public void DoTheInteractionType()
        {
            ResetScanIndexes(true);
        }

        public void DoTheScanModeSelected()
        {
            ResetScanIndexes(true);

        }

        /// <summary>
        /// Returns the index of the item starting at the given cell. Failing that, it returns the
        /// first item with a span larger than one that covers the cell, and otherwise -1. For
        /// example, with an item at column 1, row 0 and ColumnSpan 2, a lookup of column 2, row 0
        /// returns that item's index.
        /// </summary>
        public int ConverterColumnRowToListIndex(int column, int row, List<IGridElement> objs)
        {

            //CHECK PER COLONNA E RIGA> se la colonna, o la riga, non sono contenute bestmente nella coppia columnAvailableINcustoListContainer-rowsAvailableInThisPlayerCustomGrid, setto il suo valore al massimo-minimo ad essa collegato remindato.

            int index;

            (column, row) = CheckOverUnderThreshold(column, row);

            index = objs.FindIndex(obj => obj.Column == column && obj.Row == row);

            if (index == -1)
            {
                for (var i = 0; i < objs.Count; i++)
                {
                    var itemObjs = objs[i];
                    var columnSpan = itemObjs.ColumnSpan;
                    var rowSpan = itemObjs.RowSpan;
                    if (columnSpan > 1 || rowSpan > 1)
                    {
                        var colum = itemObjs.Column;
                        var rows = itemObjs.Row;
                        if (colum + columnSpan - 1 >= column && column >= colum &&
                            rows + rowSpan - 1 >= row && row >= rows)
                        {
                            return i;
                        }
                    }
                }          
            }
            return index;
        }
        /// <summary>
        /// Wraps values outside the occupied range: below the smallest value goes to the last
        /// (largest) entry, and above the largest goes to the first. For example, with columns [0,
        /// 2, 4], -1 becomes 4, 5 becomes 0 and 3 stays 3. Min and Max throw on empty lists, so
        /// items must be loaded first.
        /// </summary>
        private (int, int) CheckOverUnderThreshold(int column, int row)
        {           
                if (column < columnsAvailableInThisPlayerCustomGrid.Min())
                {
                    column = columnsAvailableInThisPlayerCustomGrid.LastOrDefault();
                }
                if (row < rowsAvailableInThisPlayerCustomGrid.Min())
                {
                    row = rowsAvailableInThisPlayerCustomGrid.LastOrDefault();
                }

                if (column > columnsAvailableInThisPlayerCustomGrid.Max())
                {
                    column = columnsAvailableInThisPlayerCustomGrid.FirstOrDefault();
                }
                if (row > rowsAvailableInThisPlayerCustomGrid.Max())
                {
                    row = rowsAvailableInThisPlayerCustomGrid.FirstOrDefault();
                }
            return (column, row);
        }
        /// <summary>
        /// Clearing the items also removes every marker through the PreselectedItem setter and
        /// raises SelectionChanged if a selection existed. The cursors return to the first occupied
        /// row and column, and indexScan returns to 0.
        /// </summary>
        private void ResetScanIndexes(bool nullitems = true)
        {
            if (nullitems)
            {
                PreselectedItem = null;
                SelectedItem = null;
            }

            indexRowScan = rowsAvailableInThisPlayerCustomGrid.FirstOrDefault();
            indexColumnScan = columnsAvailableInThisPlayerCustomGrid.FirstOrDefault();

            indexScan = 0;
        }

        /// <summary>
        /// Setting CellSpacing to 0 triggers SetCellSpacing, which zeroes the padding and both
        /// spacings.
        /// </summary>
        private void ResetView()
        {
            Children?.Clear();
            RowDefinitions?.Clear();
            ColumnDefinitions?.Clear();
            CellSpacing = 0;
        }

        /// <summary>
        /// Adds one row and one column definition for each one in the reference grid. They are
        /// appended to any definitions already present.
        /// </summary>
        internal void SetView(Grid grid)
        {
            if (grid == null)
            {
                ResetView();
                return;
            }

            foreach (var item in grid.ColumnDefinitions)
            {
                ColumnDefinitions?.Add(new ColumnDefinition());
            }

            foreach (var item in grid.RowDefinitions)
            {
                RowDefinitions?.Add(new RowDefinition());
            }

            foreach (IGridElement item in grid.Children)
            {
                var column = item.Column;
                var row = item.Row;
                var columnSpan = item.ColumnSpan;
                var rowSpan = item.RowSpan;
            }
        }

        /// <summary>
        /// Starts a long-press fill over the preselected item using the long-touch settings, with
        /// no repeat. A preselected item is required. When the animation completes, Anim_Completed
        /// selects the item just as an autoclick would.
        /// </summary>
        public void StartLongPressSelection()
        {
            dinAnim = new DynamicAnimations()
            {
                AutoStart = true,
                DurationInMilliseconds = Convert.ToUInt16(_userSettings.LongTouchDurationSeconds
                    * 1000f),
                SelectedAnimation = (Animations)_userSettings.SelectedLongTouchAnimation,
                StartingColor = Color.FromHex(_userSettings.PreselectionColor),
                EndingColor = Color.FromHex(_userSettings.SelectionColor),
                ShapePercentageFilling = _userSettings.LongTouchAnimationFillingPercentage
            };

            dinAnim.AnimationCompleted += Anim_Completed;
            var column = (PreselectedItem as IGridElement).Column;
            var row = (PreselectedItem as IGridElement).Row;
            var columnSpan = (PreselectedItem as IGridElement).ColumnSpan;
            var rowSpan = (PreselectedItem as IGridElement).RowSpan;

            CreateAndRemoveMarkers(PreselectedItem as IGridElement, _userSettings.PreselectionColor, true);
            Children.Add(dinAnim, column, row);
            SetColumnSpan(dinAnim, columnSpan);
            SetRowSpan(dinAnim, rowSpan);
        }

        public delegate Task AsyncEventHandler(object sender, EventArgs e);
    }
}
