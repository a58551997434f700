/*
 * Draws a shape (rectangle, speech cloud, circle or one of four arrows) behind a cell's content
 * and fills it from a Style. In player mode it also recolours that shape and switches hit-testing
 * according to plugin tags. When the BindingContext changes, ResetShapeContainer resolves the
 * CellContainer, reads the plugin tags of the lowest-ZIndex cell and subscribes to pause and
 * cell-info events. A ContentManager added as a child supplies the Content, from which the style
 * and blocked flag are read before DrawShape rebuilds the shape. DrawShape and every
 * player-service handler end in SetCurrentShapeFill, which picks a highlight brush or falls back
 * to GetGradient; Dispose detaches the handlers it lists.
 */
using Matrix.Shared.Enums;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.MatrixSettings;
using Matrix.Shared.Utility.IControls;
using Matrix.View.Controls;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Style = Matrix.Shared.Models.Style;
using Cell = Matrix.Shared.Models.Cell;
using Rectangle = Xamarin.Forms.Shapes.Rectangle;
using Grid = Xamarin.Forms.Grid;

namespace Matrix.View.Controls
{
    /// <summary>
    /// A Grid whose Children hold the content plus at most one drawn shape, which DrawShape
    /// removes, recreates and pushes to the back on every redraw.
    /// </summary>
    public class ShapeContainer : Grid
    {
        /// <summary>
        /// Backing field for CellContainer; assigning through the property is what moves the
        /// PropertyChanged subscription from the old container to the new one.
        /// </summary>
        private CellContainer _cellContainer;
        /// <summary>
        /// The shape currently placed in Children, if any; DrawShape reads it to remove the
        /// previous shape before it creates the next.
        /// </summary>
        private Shape _CurrentShape;
        /// <summary>
        /// Backing field for ContentManager, normally filled by ShapeContainer_ChildAdded when a
        /// ContentManager child is added to this grid.
        /// </summary>
        private ContentManager _contentManager;
        /// <summary>
        /// Tag string tested with Contains for markers wrapped in dashes, such as
        /// "-Writing_Shift_Highlight-", so a marker counts wherever it appears in the string.
        /// </summary>
        private string _playerCellPluginTags;

        /// <summary>
        /// These four events fire only when the matching OnPointer method is called, and they pass
        /// the current BindingContext (a CellContainer, a Cell or anything else bound) as the
        /// argument.
        /// </summary>
        public event EventHandler<object> PointerEntered;
        public event EventHandler<object> PointerExited;
        public event EventHandler<object> PointerPressed;
        public event EventHandler<object> PointerReleased;
        /// <summary>
        /// Used as the layout template: DrawShape computes the margin, size requests and alignment
        /// here and then copies them onto ContentManager.
        /// </summary>
        public ContentPresenter contentPresenter { get; set; }

        /// <summary>
        /// Setting the same reference again returns early, so the PropertyChanged handler is never
        /// attached twice through this setter.
        /// </summary>
        public CellContainer CellContainer
        {
            get => _cellContainer; 
            set
            {
                if (_cellContainer == value)
                    return;

                CellContainer oldValue = _cellContainer;
                _cellContainer = value;
                OnCellContainerChanged(oldValue, value);
            }
        }

        /// <summary>
        /// Only its Margin is read, in the circle case, where its vertical or horizontal thickness
        /// is subtracted from the content size request.
        /// </summary>
        private Grid contentGrid { get; set; }
        /// <summary>
        /// Written by BubbleCloud as 12.5% of Width and read right afterwards by DrawShape for the
        /// cloud margins, so BubbleCloud must run before that margin is computed.
        /// </summary>
        private double cloudRadius { get; set; }
        /// <summary>
        /// Style used for stroke, radius, shape kind and fill; when it is null every shape builder
        /// falls back to its defaults and DrawShape draws a rectangle.
        /// </summary>
        private Style CurrentStyle { get; set; }

        /// <summary>
        /// Raises OnPropertyChanged only when a different shape instance is assigned.
        /// </summary>
        public Shape CurrentShape
        {
            get { return _CurrentShape; }
            set
            {
                if (_CurrentShape == value)
                    return;

                _CurrentShape = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Replacing the manager unhooks and disposes the previous one before hooking the new one,
        /// so this control treats an assigned ContentManager as its own and disposes it on
        /// replacement; null only releases the old one.
        /// </summary>
        public ContentManager ContentManager
        {
            get => _contentManager; 
            set
            {
                if (_contentManager == value)
                    return;

                ContentManager oldValue = _contentManager;
                _contentManager = value;
                OnPropertyChanged();

                if (oldValue != null)
                {
                    oldValue.BindingContextChanged -= ContentManager_BindingContextChanged;
                    oldValue.Dispose();
                }
                if (ContentManager != null)
                    ContentManager.BindingContextChanged += ContentManager_BindingContextChanged;
            }
        }

        /// <summary>
        /// Last value taken from ContentManager.BindingContext; it is null when that context is not
        /// a Content, and SizeChanged redraws only when its ContentType contains "TextImage".
        /// </summary>
        private Content content { get; set; }

        /// <summary>
        /// Changed only when the content JSON deserializes to a non-null configuration; otherwise
        /// the previous value stays.
        /// </summary>
        public bool IsCellBlocked { get; set; }


        /// <summary>
        /// An equal string returns early, so the tag-driven event subscriptions are recomputed only
        /// when the tags actually change.
        /// </summary>
        public string PlayerCellPluginTags
        {
            get => _playerCellPluginTags;
            set
            {
                string oldValue = _playerCellPluginTags;
                if (_playerCellPluginTags == value)
                    return;

                _playerCellPluginTags = value;
                OnPlayerCellPluginTagsChanged(oldValue, value);
            }
        }

        /// <summary>
        /// Hooks its own layout events first; ContentManager and shape arrive later, through
        /// ChildAdded and the ContentManager's BindingContextChanged.
        /// </summary>
        public ShapeContainer()
        {
            BindingContextChanged += ShapeContainer_BindingContextChanged;
            ChildAdded += ShapeContainer_ChildAdded;
            SizeChanged += ShapeContainer_SizeChanged;
            BackgroundColor = Color.Transparent;

            contentPresenter = new ContentPresenter()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };

            contentGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent
            };
        }

        /// <summary>
        /// Raise PointerEntered with the BindingContext as payload; no handler means nothing
        /// happens.
        /// </summary>
        public void OnPointerEntered()
        {
            PointerEntered?.Invoke(this, BindingContext);
        }

        public void OnPointerExited()
        {
            PointerExited?.Invoke(this, BindingContext);
        }

        public void OnPointerPressed()
        {
            PointerPressed?.Invoke(this, BindingContext);
        }

        public void OnPointerReleased()
        {
            PointerReleased?.Invoke(this, BindingContext);
        }

        /// <summary>
        /// Outside player mode and with no PlayerService, the container is stored but no
        /// PropertyChanged handler is attached or detached, so changes to Cells go unobserved.
        /// </summary>
        private void OnCellContainerChanged(CellContainer oldValue, CellContainer newValue)
        {
            if ((!AppViewModel.App.IsPlayer) && (AppViewModel.App.PlayerService == null))
                return;

            if (oldValue != null)
                oldValue.PropertyChanged -= CellContainer_PropertyChanged;

            if (newValue != null)
                newValue.PropertyChanged += CellContainer_PropertyChanged;
        }
        
        /// <summary>
        /// Keeps each PlayerService subscription in step with the tags: a marker that is absent
        /// unsubscribes, and a present one does -= then += so exactly one handler stays attached.
        /// </summary>
        private void OnPlayerCellPluginTagsChanged(string oldValue, string newValue)
        {
            if ((!AppViewModel.App.IsPlayer) && (AppViewModel.App.PlayerService == null))
                return;

            // With null tags both Contains checks yield null, so neither the removal nor the
            // addition branches run and existing subscriptions are left as they were.
            if (newValue?.Contains("-Writing_Shift_Highlight-") == false)
                AppViewModel.App.PlayerService.CurrentShiftKeyStateChanged -= PlayerService_CurrentShiftKeyStateChangedForShift;

            if (newValue?.Contains("-DeviceControl_SimulateClick_Highlight-") == false)
                AppViewModel.App.PlayerService.IsDeviceControlSimulatingClickChanged -= PlayerService_IsDeviceControlSimulatingClickChanged;

            if (newValue?.Contains("-Writing_Shift_Highlight-") == true)
            {
                AppViewModel.App.PlayerService.CurrentShiftKeyStateChanged -= PlayerService_CurrentShiftKeyStateChangedForShift;
                AppViewModel.App.PlayerService.CurrentShiftKeyStateChanged += PlayerService_CurrentShiftKeyStateChangedForShift;
            }

            if (newValue?.Contains("-DeviceControl_SimulateClick_Highlight-") == true)
            {
                AppViewModel.App.PlayerService.IsDeviceControlSimulatingClickChanged -= PlayerService_IsDeviceControlSimulatingClickChanged;
                AppViewModel.App.PlayerService.IsDeviceControlSimulatingClickChanged += PlayerService_IsDeviceControlSimulatingClickChanged;
            }
        }

        /// <summary>
        /// The event value is ignored; the fill is recomputed on the main thread from the service's
        /// current state, because SetCurrentShapeFill touches the shape's Fill.
        /// </summary>
        private void PlayerService_IsDeviceControlSimulatingClickChanged(object sender, PropertyValueChangedEventArgs<bool> e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SetCurrentShapeFill();
            });
        }

        /// <summary>
        /// Same pattern as the click handler: a shift state change only triggers a main-thread
        /// recomputation of the fill.
        /// </summary>
        private void PlayerService_CurrentShiftKeyStateChangedForShift(object sender, PropertyValueChangedEventArgs<PluginExecutionState> e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SetCurrentShapeFill();
            });
        }

        /// <summary>
        /// Any new BindingContext, including null, goes through ResetShapeContainer, which returns
        /// early for null.
        /// </summary>
        private void ShapeContainer_BindingContextChanged(object sender, EventArgs e)
        {
            this.ResetShapeContainer();
        }

        /// <summary>
        /// A CellContainer context is used directly and a Cell context supplies its parent
        /// container; any other non-null type leaves CellContainer unchanged.
        /// </summary>
        public void ResetShapeContainer()
        {
            if (BindingContext == null)
                return;

            CellContainer cellContainer = BindingContext as CellContainer;

            if (cellContainer != null)
                CellContainer = cellContainer;
            else
            {
                Cell cell = BindingContext as Cell;

                if (cell != null)
                    CellContainer = cell.CellContainer;
            }

            // Tags are read before ManagePlayerSelectionAccessibility because that method decides
            // from PlayerCellPluginTags.
            if (AppViewModel.App.IsPlayer && (AppViewModel.App.PlayerVM != null))
            {
                GetPlayerCellPluginTags();

                ManagePlayerSelectionAccessibility(AppViewModel.App.PlayerVM.IsPauseActive);
                // The -= before += keeps one handler per instance when ResetShapeContainer runs
                // again for each new BindingContext.
                AppViewModel.App.PlayerVM.IsPauseActiveChanged -= PlayerVM_IsPauseActiveChanged;
                AppViewModel.App.PlayerVM.IsPauseActiveChanged += PlayerVM_IsPauseActiveChanged;
                // A static event, so the same -=/+= pairing prevents stacking; Dispose removes
                // this handler.
                MatrixSettingsPlugin.UICellInfoChanging -= MatrixSettingsPlugin_UICellInfoChanging;
                MatrixSettingsPlugin.UICellInfoChanging += MatrixSettingsPlugin_UICellInfoChanging;
            }
        }

        /// <summary>
        /// Expects an object array of cell ID, brightness and input-transparency flag in that
        /// order; any other argument shape is ignored, and wrong element types make the casts
        /// throw.
        /// </summary>
        private void MatrixSettingsPlugin_UICellInfoChanging(object sender, object args)
        {
            string cellID;
            double brightness;
            bool inputTransparent;

            object[] parameters = args as object[];
            if (parameters != null)
            {
                cellID = (string)parameters[0];
                brightness = (double)parameters[1];
                inputTransparent = (bool)parameters[2];
            }    
            else
                return;


            // Only the container showing the named cell reacts; this reads CellContainer without a
            // null check.
            if (CellContainer.DisplayedCellID == cellID)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    InputTransparent = inputTransparent;

                    if (CurrentShape != null)
                    {
                        // A brightness below 1 is used directly as the target luminosity, for
                        // example 0.4 gives the background colour at luminosity 0.4; 1 or more
                        // restores the style's normal fill via GetGradient, bypassing the
                        // highlight rules in SetCurrentShapeFill.
                        if (brightness < 1)
                            CurrentShape.Fill = GetCustomLuminosityBrush(CurrentStyle?.BackgroundColor, colorLuminosityFactor: brightness);
                        else
                            GetGradient(CurrentStyle, CurrentShape);
                    }
                });
            }
        }

        /// <summary>
        /// Tags come from the cell with the smallest ZIndex: for ZIndex values 3, 1 and 2 the cell
        /// with 1 is chosen; null or empty Cells leave the tags unchanged.
        /// </summary>
        private void GetPlayerCellPluginTags()
        {
            if (CellContainer == null)
                return;

            Cell cell = null;
            if (CellContainer.Cells?.Count > 1)
                cell = CellContainer.Cells.OrderBy(element => element.ZIndex).FirstOrDefault();
            else
                cell = CellContainer.Cells?.FirstOrDefault();

            // A cell whose PluginTags is null sets the property to null, which
            // PlayerCellPluginTags treats like any other change.
            if (cell != null)
                PlayerCellPluginTags = cell.PluginTags;
        }

        /// <summary>
        /// Reacts only to a replaced Cells collection, re-reading the tags and reapplying the
        /// pause-based hit-testing.
        /// </summary>
        private void CellContainer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(CellContainer.Cells))
                return;

            if (AppViewModel.App.IsPlayer && (AppViewModel.App.PlayerVM != null))
            {
                GetPlayerCellPluginTags();
                ManagePlayerSelectionAccessibility(AppViewModel.App.PlayerVM.IsPauseActive);
            }
        }
        /// <summary>
        /// On pause toggle, hit-testing follows the new value and the fill is recomputed so the
        /// pause highlight appears or disappears.
        /// </summary>
        private void PlayerVM_IsPauseActiveChanged(object sender, PropertyValueChangedEventArgs<bool> e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ManagePlayerSelectionAccessibility(e.NewValue);
                SetCurrentShapeFill();
            });
        }

        /// <summary>
        /// Cells tagged ManagePause always stay hit-testable; every other cell becomes
        /// input-transparent while the pause is active, for example pause true gives
        /// InputTransparent true for an untagged cell.
        /// </summary>
        public void ManagePlayerSelectionAccessibility(bool selectionPauseState)
        {
            if (!String.IsNullOrWhiteSpace(PlayerCellPluginTags))
            {
                if (PlayerCellPluginTags.Contains("-MatrixSettings_SelectionPause_ManagePause-"))
                    InputTransparent = false;
                else
                    InputTransparent = selectionPauseState;
            }
            else
                InputTransparent = selectionPauseState;
        }

        /// <summary>
        /// Only a ContentManager child is captured; other children added to the grid, including the
        /// drawn shape, are ignored.
        /// </summary>
        private void ShapeContainer_ChildAdded(object sender, ElementEventArgs e)
        {
            ContentManager contentManager = e.Element as ContentManager;

            if (contentManager != null)
                this.ContentManager = contentManager;
        }

        /// <summary>
        /// Shape geometry is built from Width and Height at creation time, so TextImage content is
        /// redrawn on every size change to keep the outline matching the control.
        /// </summary>
        private void ShapeContainer_SizeChanged(object sender, EventArgs e)
        {
            if (this.content != null && content.ContentType.Contains("TextImage"))
            {
                DrawShape();
            }
        }

        /// <summary>
        /// Reads the new Content, then its JSON Value twice: once as a blocking configuration and,
        /// when there is no Style_ID, once as a Style.
        /// </summary>
        private void ContentManager_BindingContextChanged(object sender, EventArgs e)
        {
            this.content = this.ContentManager.BindingContext as Content;
            if (content != null && !string.IsNullOrWhiteSpace(content.Value))
            {
                BlockableIControlConfiguration configuration = JsonConvert.DeserializeObject<BlockableIControlConfiguration>(content.Value);
                if (configuration != null)
                    this.IsCellBlocked = configuration.IsBlocked;
            }

            if (this.content != null && this.content.ContentType.Contains("TextImage"))
            {
                // A Style_ID is looked up in the app's style list; if no style matches,
                // CurrentStyle keeps its previous value.
                if (this.CellContainer != null && !String.IsNullOrWhiteSpace(CellContainer?.Style_ID))
                {
                    Style style = AppViewModel.App.StyleViewModel.Items.FirstOrDefault(a => a.ID == CellContainer.Style_ID);
                    if (style != null)
                        CurrentStyle = style;
                }
                else
                    CurrentStyle = string.IsNullOrWhiteSpace(content.Value) ? null : JsonConvert.DeserializeObject<Style>(content.Value);

                // Redraws only for TextImage content; other content types leave any existing shape
                // untouched.
                DrawShape();
            }
        }

        /// <summary>
        /// Runs on the main thread, so Width, Height and ContentManager are read when the posted
        /// action executes, not when DrawShape is called; without a ContentManager nothing is
        /// drawn.
        /// </summary>
        public void DrawShape()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (ContentManager == null)
                    return;

                // Every case first removes the old shape so Children never holds two; a null style
                // or an unknown shape value falls into the rectangle default.
                switch (CurrentStyle?.SelectedShape)
                {
                    case Matrix.Shared.Models.Style.Shape.Rectangle:
                        if (CurrentShape != null && Children.Contains(CurrentShape))
                            this.Children.Remove(CurrentShape);

                        CurrentShape = Rectangle();
                        // Inset by a quarter of the corner radius plus the stroke: with defaults
                        // 15 and 10 this gives a uniform 13.75 margin.
                        contentPresenter.Margin = new Thickness(((Rectangle)CurrentShape).RadiusX / 4 + CurrentShape.StrokeThickness);
                        break;
                    case Matrix.Shared.Models.Style.Shape.Cloud:
                        if (CurrentShape != null && Children.Contains(CurrentShape))
                            this.Children.Remove(CurrentShape);

                        CurrentShape = BubbleCloud();
                        // BubbleCloud returns null before layout; the old shape is already
                        // removed, so nothing is drawn until a later size change redraws.
                        if (CurrentShape == null)
                            break;

                        // The bottom margin adds Height / 5 for the tail strip: at 200 by 100 with
                        // stroke 10, the sides get 25/4+10 = 16.25 and the bottom 20+16.25 =
                        // 36.25.
                        contentPresenter.Margin = new Thickness(cloudRadius / 4 + CurrentShape.StrokeThickness, cloudRadius / 4 + CurrentShape.StrokeThickness, cloudRadius / 4 + CurrentShape.StrokeThickness, this.Height / 5 + cloudRadius / 4 + CurrentShape.StrokeThickness);
                        break;
                    case Matrix.Shared.Models.Style.Shape.Circle:
                        if (CurrentShape != null && Children.Contains(CurrentShape))
                            this.Children.Remove(CurrentShape);

                        CurrentShape = Circle();
                        // Inset by a sixth of the shorter side plus stroke: at 300 by 120 with
                        // stroke 10, the margin is 20+10 = 30.
                        contentPresenter.Margin = new Thickness(Math.Min(this.Width, this.Height) / 6 + CurrentShape.StrokeThickness);

                        // The content is limited to the square of the circle along the longer axis
                        // and centred across it; for equal sides only WidthRequest is set to
                        // Height.
                        if (this.Height > this.Width)
                        {
                            this.contentPresenter.HeightRequest = this.Width - this.contentGrid.Margin.VerticalThickness;
                            this.contentPresenter.HorizontalOptions = LayoutOptions.FillAndExpand;
                            this.contentPresenter.VerticalOptions = LayoutOptions.Center;
                        }
                        else if (this.Height < this.Width)
                        {
                            this.contentPresenter.WidthRequest = this.Height - this.contentGrid.Margin.HorizontalThickness;
                            this.contentPresenter.HorizontalOptions = LayoutOptions.Center;
                            this.contentPresenter.VerticalOptions = LayoutOptions.FillAndExpand;
                        }
                        else
                        {
                            this.contentPresenter.WidthRequest = this.Height;
                            this.contentPresenter.HorizontalOptions = LayoutOptions.FillAndExpand;
                            this.contentPresenter.VerticalOptions = LayoutOptions.FillAndExpand;
                        }
                        // Mirrors the presenter's computed size and alignment onto ContentManager
                        // so the real content gets the same placement.
                        this.ContentManager.HeightRequest = this.contentPresenter.HeightRequest;
                        this.ContentManager.WidthRequest = this.contentPresenter.WidthRequest;
                        this.ContentManager.HorizontalOptions = this.contentPresenter.HorizontalOptions;
                        this.ContentManager.VerticalOptions = this.contentPresenter.VerticalOptions;
                        break;
                    case Matrix.Shared.Models.Style.Shape.ArrowLeft:
                        if (CurrentShape != null && Children.Contains(CurrentShape))
                            this.Children.Remove(CurrentShape);

                        CurrentShape = ArrowLeft();
                        // The left arrow's head spans the left half, so the left margin takes
                        // Width / 4 and top and bottom take Height / 4 to stay inside the shaft;
                        // the right edge keeps only the stroke.
                        contentPresenter.Margin = new Thickness(Width / 4 + CurrentShape.StrokeThickness, Height / 4 + CurrentShape.StrokeThickness, CurrentShape.StrokeThickness, Height / 4 + CurrentShape.StrokeThickness);
                        break;
                    case Matrix.Shared.Models.Style.Shape.ArrowRight:
                        if (CurrentShape != null && Children.Contains(CurrentShape))
                            this.Children.Remove(CurrentShape);

                        CurrentShape = ArrowRight();
                        // Mirror of the left arrow: Width / 4 on the head side at right, stroke
                        // only at the left end of the shaft.
                        contentPresenter.Margin = new Thickness(CurrentShape.StrokeThickness, Height / 4 + CurrentShape.StrokeThickness, Width / 4 + CurrentShape.StrokeThickness, Height / 4 + CurrentShape.StrokeThickness);
                        break;
                    case Matrix.Shared.Models.Style.Shape.ArrowUp:
                        if (CurrentShape != null && Children.Contains(CurrentShape))
                            this.Children.Remove(CurrentShape);

                        CurrentShape = ArrowUp();
                        // The up arrow's shaft lies between Width / 4 and 3 Width / 4, hence the
                        // side margins; the flat base at the bottom keeps only the stroke.
                        contentPresenter.Margin = new Thickness(Width / 4 + CurrentShape.StrokeThickness, Height / 4 + CurrentShape.StrokeThickness, Width / 4 + CurrentShape.StrokeThickness, CurrentShape.StrokeThickness);
                        break;
                    case Matrix.Shared.Models.Style.Shape.ArrowDown:
                        if (CurrentShape != null && Children.Contains(CurrentShape))
                            this.Children.Remove(CurrentShape);

                        CurrentShape = ArrowDown();
                        // The down arrow's head points down, so the bottom takes the extra Height
                        // / 4 and the top keeps only the stroke.
                        contentPresenter.Margin = new Thickness(Width / 4 + CurrentShape.StrokeThickness, CurrentShape.StrokeThickness, Width / 4 + CurrentShape.StrokeThickness, Height / 4 + CurrentShape.StrokeThickness);
                        break;
                    default:
                        if (CurrentShape != null && Children.Contains(CurrentShape))
                            this.Children.Remove(CurrentShape);

                        CurrentShape = Rectangle();
                        contentPresenter.Margin = new Thickness(((Rectangle)CurrentShape).RadiusX / 4 + CurrentShape.StrokeThickness);
                        break;
                }

                // Shared finishing steps for every shape built: fill, sizing, stroke join, margin
                // and placement behind the content.
                if (CurrentShape != null)
                {
                    this.SetCurrentShapeFill();

                    // Non-circle shapes let content fill the whole control, which overrides any
                    // size requests left over from an earlier circle drawing.
                    if (!(CurrentShape is Ellipse))
                    {
                        this.contentPresenter.WidthRequest = this.Width;
                        this.contentPresenter.HeightRequest = this.Height;
                        this.contentPresenter.HorizontalOptions = LayoutOptions.FillAndExpand;
                        this.contentPresenter.VerticalOptions = LayoutOptions.FillAndExpand;
                        this.ContentManager.HeightRequest = this.contentPresenter.HeightRequest;
                        this.ContentManager.WidthRequest = this.contentPresenter.WidthRequest;
                        this.ContentManager.HorizontalOptions = this.contentPresenter.HorizontalOptions;
                        this.ContentManager.VerticalOptions = this.contentPresenter.VerticalOptions;
                    }

                    // Stretch.Fill scales the geometry to the shape's bounds, and round joins
                    // smooth the stroke at path corners.
                    CurrentShape.Aspect = Stretch.Fill;
                    CurrentShape.StrokeLineJoin = PenLineJoin.Round;
                    this.ContentManager.Margin = this.contentPresenter.Margin;

                    this.Children.Add(CurrentShape);
                    // Moved to the back after being added, so the ContentManager and other
                    // children draw on top of the shape.
                    this.LowerChild(CurrentShape);
                }
            });
        }

        /// <summary>
        /// Priority: pause highlight, then shift-state shading, then simulated-click shading, and
        /// finally the style's normal fill; every highlight path returns early.
        /// </summary>
        public void SetCurrentShapeFill()
        {
            if (CurrentShape == null)
                return;

            if (AppViewModel.App.IsPlayer && (AppViewModel.App.PlayerVM != null) && (AppViewModel.App.PlayerService != null) && !String.IsNullOrWhiteSpace(PlayerCellPluginTags))
            {
                // Needs both the ManagePause and Highlight tags and an active pause; the fixed hex
                // colour then replaces the style fill.
                if ((PlayerCellPluginTags.Contains("-MatrixSettings_SelectionPause_ManagePause-")) && (PlayerCellPluginTags.Contains("-MatrixSettings_SelectionPause_Highlight-")) && (AppViewModel.App.PlayerVM.IsPauseActive))
                {
                    CurrentShape.Fill = BrushFromHex("#FFBE5413");
                    return;
                }
                else if (PlayerCellPluginTags.Contains("-Writing_Shift_Highlight-"))
                {
                    if (AppViewModel.App.PlayerService.CurrentShiftKeyState == PluginExecutionState.OneTime)
                    {
                        // OneTime shading sets luminosity to 0.55 and Blocked to 0.30, so the two
                        // states are distinguishable on the same background colour.
                        CurrentShape.Fill = GetCustomLuminosityBrush(CurrentStyle?.BackgroundColor, 0.55);
                        return;
                    }
                    else if (AppViewModel.App.PlayerService.CurrentShiftKeyState == PluginExecutionState.Blocked)
                    {
                        CurrentShape.Fill = GetCustomLuminosityBrush(CurrentStyle?.BackgroundColor, 0.30);
                        return;
                    }
                }

                if (AppViewModel.App.PlayerService.IsDeviceControlSimulatingClick && (PlayerCellPluginTags.Contains("-DeviceControl_SimulateClick_Highlight-")))
                {
                    // Besides the generic highlight tag, the cell must carry the tag built from
                    // the last selected click type, so only the matching click cell is shaded.
                    string tag = $"-DeviceControl_SimulateClick_{AppViewModel.App.PlayerService.LastSelectedClickType}-";

                    if (PlayerCellPluginTags.Contains(tag))
                    {
                        if (AppViewModel.App.PlayerService.CurrentSimulatedClickState == PluginExecutionState.OneTime)
                        {
                            CurrentShape.Fill = GetCustomLuminosityBrush(CurrentStyle?.BackgroundColor, 0.55);
                            return;
                        }
                        else if (AppViewModel.App.PlayerService.CurrentSimulatedClickState == PluginExecutionState.Blocked)
                        {
                            CurrentShape.Fill = GetCustomLuminosityBrush(CurrentStyle?.BackgroundColor, 0.30);
                            return;
                        }
                    }
                }
            }

            GetGradient(CurrentStyle, CurrentShape);
        }



        /// <summary>
        /// Detaches the handlers listed here and must be called explicitly; it does not remove the
        /// shape or dispose the ContentManager.
        /// </summary>
        public void Dispose()
        {
            BindingContextChanged -= ShapeContainer_BindingContextChanged;
            ChildAdded -= ShapeContainer_ChildAdded;
            SizeChanged -= ShapeContainer_SizeChanged;
            MatrixSettingsPlugin.UICellInfoChanging -= MatrixSettingsPlugin_UICellInfoChanging;

            if (CellContainer != null)
                CellContainer.PropertyChanged -= CellContainer_PropertyChanged;

            if (AppViewModel.App.PlayerVM != null)
                AppViewModel.App.PlayerVM.IsPauseActiveChanged -= PlayerVM_IsPauseActiveChanged;

            if (ContentManager != null)
                ContentManager.BindingContextChanged -= ContentManager_BindingContextChanged;
        }

        /// <summary>
        /// Null or empty input gives a transparent brush; anything else goes through Color.FromHex
        /// into a solid brush.
        /// </summary>
        public Brush BrushFromHex(string hex)
        {
            if (String.IsNullOrEmpty(hex))
                return Brush.Transparent;

            return new SolidColorBrush(Color.FromHex(hex));
        }

        /// <summary>
        /// The factor is an absolute target luminosity, not a multiplier; forceVisibleDifference
        /// adds 0.1 when it lies within 0.09 of the source, for example source 0.5 and factor 0.55
        /// becomes 0.65, while source 0.9 and factor 0.3 stays 0.3.
        /// </summary>
        private Brush GetCustomLuminosityBrush(string hexColor, double colorLuminosityFactor, bool forceVisibleDifference = true)
        {
            // Without a background colour a solid black brush is returned, whatever the factor.
            if (String.IsNullOrWhiteSpace(hexColor))
                return BrushFromHex("#000000");

            double modifiableColorLuminosity = colorLuminosityFactor;
            Color sourceColor = Color.FromHex(hexColor);

            if ((forceVisibleDifference) && (modifiableColorLuminosity <= (sourceColor.Luminosity + .09)) && (modifiableColorLuminosity >= (sourceColor.Luminosity - .09)))
                modifiableColorLuminosity += .1;

            string shiftColorHex = sourceColor.WithLuminosity(modifiableColorLuminosity).ToHex();
            return BrushFromHex(shiftColorHex);
        }

        /// <summary>
        /// Compares the public properties of Style by reflection and returns those whose values
        /// differ; if either style is null the list is empty.
        /// </summary>
        public List<PropertyInfo> StyleDifference(Style style1, Style style2)
        {
            List<PropertyInfo> difference = new List<PropertyInfo>();

            if (style1 == null || style2 == null)
                return difference;

            PropertyInfo[] properties = typeof(Style).GetProperties();
            foreach (PropertyInfo propertyInfo in properties)
            {
                PropertyInfo propertyInfo1 = style1.GetType().GetProperty(propertyInfo.Name);

                try
                {
                    object value1 = propertyInfo1.GetValue(style1);
                    object value2 = propertyInfo1.GetValue(style2);

                    // Both null counts as equal; otherwise a property differs when either value
                    // fails Equals against the other, so "A" against null or "A" against "B" is
                    // added.
                    if ((value1 == null && value2 != null) || ((value1 != null && !value1.Equals(value2)) || (value2 != null && !value2.Equals(value1))))
                        difference.Add(propertyInfo);
                }
                catch(Exception)
                { }
            }

            return difference;
        }

        /// <summary>
        /// Defaults when the style lacks a value: stroke 10, corner radius 15 on both axes and a
        /// transparent stroke colour.
        /// </summary>
        public Shape Rectangle()
        {
            Rectangle graphicsPath = new Rectangle();

            Color _colour = Color.Transparent;
            graphicsPath.StrokeThickness = double.Parse((this.CurrentStyle?.BorderThickness == null) ? "10" : this.CurrentStyle?.BorderThickness.ToString());
            graphicsPath.Stroke = BrushFromHex((this.CurrentStyle?.BorderColor == null) ? _colour.ToHex() : this.CurrentStyle?.BorderColor);
            graphicsPath.RadiusX = double.Parse((this.CurrentStyle?.BorderRadius == null) ? "15" : this.CurrentStyle?.BorderRadius.ToString());
            graphicsPath.RadiusY = double.Parse((this.CurrentStyle?.BorderRadius == null) ? "15" : this.CurrentStyle?.BorderRadius.ToString());

            return graphicsPath;
        }

        /// <summary>
        /// Right arrow at 200 by 100: shaft from (0,25) to (100,75), head from x 100 to the tip at
        /// (200,50), with points in control coordinates.
        /// </summary>
        public Shape ArrowRight()
        {
            var path = new Path();
            path.Data = new PathGeometry
            {
                Figures = new PathFigureCollection
                    {
                        new PathFigure
                        {
                            StartPoint =  new Point(0, this.Height/4),
                            Segments = new PathSegmentCollection
                            {
                                new LineSegment{ Point = new Point(this.Width/2, this.Height/4) },
                                new LineSegment{ Point = new Point(this.Width/2, 0) },
                                new LineSegment{ Point = new Point(this.Width, this.Height/2) },
                                new LineSegment{ Point = new Point(this.Width/2, this.Height) },
                                new LineSegment{ Point = new Point(this.Width/2, this.Height/4*3) },
                                new LineSegment{ Point = new Point(0, this.Height/4*3) },
                                new LineSegment{ Point = new Point(0, this.Height/4) },
                            },
                            IsClosed = true
                        }
                    }
            };

            Color _colour = Color.Transparent;
            path.StrokeThickness = double.Parse((this.CurrentStyle?.BorderThickness == null) ? "10" : this.CurrentStyle?.BorderThickness.ToString());
            path.Stroke = BrushFromHex((this.CurrentStyle?.BorderColor == null) ? _colour.ToHex() : this.CurrentStyle?.BorderColor);

            return path;
        }

        /// <summary>
        /// Mirror of the right arrow: the tip sits at (0, Height / 2) and the shaft runs from Width
        /// / 2 to Width between the quarter heights.
        /// </summary>
        public Shape ArrowLeft()
        {
            Path path = new Path();
            path.Data = new PathGeometry
            {
                Figures = new PathFigureCollection
                    {
                        new PathFigure
                        {
                            StartPoint =  new Point(0, this.Height / 2),
                            Segments = new PathSegmentCollection
                            {
                                new LineSegment{ Point = new Point(this.Width/2, 0) },
                                new LineSegment{ Point = new Point(this.Width/2, this.Height/4) },
                                new LineSegment{ Point = new Point(this.Width, this.Height/4) },
                                new LineSegment{ Point = new Point(this.Width, this.Height/4*3) },
                                new LineSegment{ Point = new Point(this.Width/2, this.Height/4*3) },
                                new LineSegment{ Point = new Point(this.Width/2, this.Height) },
                                new LineSegment{ Point = new Point(0, this.Height/2) },
                            },
                            IsClosed = true
                        }
                    }
            };

            Color _colour = Color.Transparent;
            path.StrokeThickness = double.Parse((this.CurrentStyle?.BorderThickness == null) ? "10" : this.CurrentStyle?.BorderThickness.ToString());
            path.Stroke = BrushFromHex((this.CurrentStyle?.BorderColor == null) ? _colour.ToHex() : this.CurrentStyle?.BorderColor);

            return path;
        }

        /// <summary>
        /// Tip at (Width / 2, 0), head down to half height, shaft between Width / 4 and 3 Width / 4
        /// down to the bottom edge.
        /// </summary>
        public Shape ArrowUp()
        {
            Path path = new Path();
            path.Data = new PathGeometry
            {
                Figures = new PathFigureCollection
                    {
                        new PathFigure
                        {
                            StartPoint =  new Point(this.Width / 2, 0),
                            Segments = new PathSegmentCollection
                            {
                                new LineSegment{ Point = new Point(this.Width, this.Height / 2) },
                                new LineSegment{ Point = new Point(this.Width/4*3, this.Height / 2) },
                                new LineSegment{ Point = new Point(this.Width/4*3, this.Height) },
                                new LineSegment{ Point = new Point(this.Width/4, this.Height) },
                                new LineSegment{ Point = new Point(this.Width/4, this.Height / 2) },
                                new LineSegment{ Point = new Point(0, this.Height / 2) },
                                new LineSegment{ Point = new Point(this.Width / 2, 0) },
                            },
                            IsClosed = true
                        }
                    }
            };

            Color _colour = Color.Transparent;
            path.StrokeThickness = double.Parse((this.CurrentStyle?.BorderThickness == null) ? "10" : this.CurrentStyle?.BorderThickness.ToString());
            path.Stroke = BrushFromHex((this.CurrentStyle?.BorderColor == null) ? _colour.ToHex() : this.CurrentStyle?.BorderColor);

            return path;
        }

        /// <summary>
        /// Shaft from the top between Width / 4 and 3 Width / 4 to half height, then a head
        /// narrowing to the tip at (Width / 2, Height).
        /// </summary>
        public Shape ArrowDown()
        {
            Path path = new Path();
            path.Data = new PathGeometry
            {
                Figures = new PathFigureCollection
                    {
                        new PathFigure
                        {
                            StartPoint =  new Point((this.Width / 4), 0),
                            Segments = new PathSegmentCollection
                            {
                                new LineSegment{ Point = new Point(this.Width/4*3, 0) },
                                new LineSegment{ Point = new Point(this.Width/4*3, this.Height / 2) },
                                new LineSegment{ Point = new Point(this.Width, this.Height / 2) },
                                new LineSegment{ Point = new Point(this.Width / 2, this.Height) },
                                new LineSegment{ Point = new Point(0, this.Height / 2) },
                                new LineSegment{ Point = new Point(this.Width/4, this.Height / 2) },
                                new LineSegment{ Point = new Point(this.Width/4, 0) },
                            },
                            IsClosed = true
                        }
                    }
            };

            Color _colour = Color.Transparent;
            path.StrokeThickness = double.Parse((this.CurrentStyle?.BorderThickness == null) ? "10" : this.CurrentStyle?.BorderThickness.ToString());
            path.Stroke = BrushFromHex((this.CurrentStyle?.BorderColor == null) ? _colour.ToHex() : this.CurrentStyle?.BorderColor);

            return path;
        }

        /// <summary>
        /// The ellipse is constrained to a square of the shorter side, centred along the longer
        /// axis; equal sides take the else branch with WidthRequest equal to Height.
        /// </summary>
        public Shape Circle()
        {
            Ellipse graphicsPath = new Ellipse();

            Color _colour = Color.Transparent;
            graphicsPath.StrokeThickness = double.Parse((this.CurrentStyle?.BorderThickness == null) ? "10" : this.CurrentStyle?.BorderThickness.ToString());
            graphicsPath.Stroke = BrushFromHex((this.CurrentStyle?.BorderColor == null) ? _colour.ToHex() : this.CurrentStyle?.BorderColor);

            if (this.Height > this.Width)
            {
                graphicsPath.HeightRequest = this.Width;
                graphicsPath.VerticalOptions = LayoutOptions.Center;
                graphicsPath.HorizontalOptions = LayoutOptions.FillAndExpand;
            }
            else
            {
                graphicsPath.HorizontalOptions = LayoutOptions.Center;
                graphicsPath.VerticalOptions = LayoutOptions.FillAndExpand;
                graphicsPath.WidthRequest = this.Height;
            }

            return graphicsPath;
        }

        public Shape BubbleCloud()
        {
            // Xamarin.Forms reports -1 for an unmeasured Width or Height, so no cloud is built
            // before layout.
            if (this.Height == -1 || this.Width == -1)
                return null;

            Path path = new Path();
            Color clr = Color.Transparent;

            path.StrokeThickness = double.Parse((this.CurrentStyle?.BorderThickness == null) ? "10" : this.CurrentStyle?.BorderThickness.ToString());
            path.Stroke = BrushFromHex((this.CurrentStyle?.BorderColor == null) ? clr.ToHex() : this.CurrentStyle?.BorderColor);

            // For Width 200 the corner radius is 25; DrawShape reads this field for the cloud
            // margins.
            this.cloudRadius = (this.Width * 12.5) / 100;

            // A rounded body over the top four fifths plus a tail in the bottom fifth: at 200 by
            // 100 the body bottom is y 80, and the tail leaves at x 100, reaches (33.3,100) and
            // returns at x 43.3.
            path.Data = new PathGeometry
            {
                Figures = new PathFigureCollection
                {
                    new PathFigure
                    {
                        StartPoint = new Point(cloudRadius, 0),
                        Segments = new PathSegmentCollection
                        {
                            new LineSegment{ Point = new Point(this.Width - cloudRadius, 0) },
                            new ArcSegment{ Point = new Point(this.Width, cloudRadius), RotationAngle = 90, Size = new Size(cloudRadius, cloudRadius), SweepDirection = SweepDirection.Clockwise },
                            new LineSegment{ Point = new Point(this.Width, this.Height - (this.Height/5) - cloudRadius) },
                            new ArcSegment{ Point = new Point(this.Width - cloudRadius, this.Height-(this.Height/5)), RotationAngle = 90, Size = new Size(cloudRadius, cloudRadius), SweepDirection = SweepDirection.Clockwise },
                            new LineSegment{ Point = new Point(this.Width/2, (this.Height) - (this.Height/5) ) },
                            new LineSegment{ Point = new Point(this.Width/6, (this.Height) ) },
                            new LineSegment{ Point = new Point((this.Width/6) + (this.Width * 5/100), (this.Height) - (this.Height/5) ) },
                            new LineSegment{ Point = new Point((0 + cloudRadius), (this.Height) - (this.Height/5) ) },
                            new ArcSegment{ Point = new Point(0, (this.Height) - (this.Height/5) - cloudRadius), RotationAngle = 90, Size = new Size(cloudRadius, cloudRadius), SweepDirection = SweepDirection.Clockwise },
                            new LineSegment{ Point = new Point(0, cloudRadius) },
                            new ArcSegment{ Point = new Point(cloudRadius, 0), RotationAngle = 90, Size = new Size(cloudRadius, cloudRadius), SweepDirection = SweepDirection.Clockwise },
                        }
                    }
                }
            };
            return path;
        }

        /// <summary>
        /// A null shape is left alone; a Radial style gets a radial brush, any other non-None
        /// gradient a linear one, and otherwise a solid BackgroundColor, with white when the style
        /// or its colour is missing.
        /// </summary>
        public void GetGradient(Style style, Shape shape)
        {
            if (shape == null)
                return;

            if (style != null)
            {
                if ((style?.Gradient ?? GradientType.None) != GradientType.None)
                {
                    if (style?.Gradient == GradientType.Radial)
                    {
                        shape.Fill = GetRadialGradient(style);
                        return;
                    }

                    shape.Fill = GetLinearGradient(style);
                    return;
                }
            }

            shape.Fill = BrushFromHex((style?.BackgroundColor == null) ? "#FFFFFF" : style?.BackgroundColor);
        }

        /// <summary>
        /// Two stops, the background colour at offset 0.1 and the secondary colour at 1, each white
        /// when missing; the direction values map to relative start and end points, with left to
        /// right as the fallback.
        /// </summary>
        public LinearGradientBrush GetLinearGradient(Style style)
        {
            if (style == null)
                return null;

            LinearGradientBrush gradientBrush = new LinearGradientBrush();
            float primaryOffset = 0.1f;
            float secondaryOffset = 1;

            GradientStop gradientStopPrimary = new GradientStop
            {
                Color = Color.FromHex(style?.BackgroundColor != null ? style?.BackgroundColor : "#FFFFFF"),
                Offset = primaryOffset
            };
            GradientStop gradientStopSecondary = new GradientStop
            {
                Color = Color.FromHex(style?.SecondaryGradientColor != null ? style?.SecondaryGradientColor : "#FFFFFF"),
                Offset = secondaryOffset
            };

            gradientBrush.GradientStops.Add(gradientStopPrimary);
            gradientBrush.GradientStops.Add(gradientStopSecondary);

            switch (style.Gradient)
            {
                case GradientType.LeftToRight:
                    gradientBrush.StartPoint = new Point(0, 0);
                    gradientBrush.EndPoint = new Point(1, 0);
                    break;

                case GradientType.RightToLeft:
                    gradientBrush.StartPoint = new Point(1, 0);
                    gradientBrush.EndPoint = new Point(0, 0); ;
                    break;

                case GradientType.UpToDown:
                    gradientBrush.StartPoint = new Point(0, 0);
                    gradientBrush.EndPoint = new Point(0, 1);
                    break;

                case GradientType.DownToUp:
                    gradientBrush.StartPoint = new Point(0, 1);
                    gradientBrush.EndPoint = new Point(0, 0);
                    break;

                default:
                    gradientBrush.StartPoint = new Point(0, 0);
                    gradientBrush.EndPoint = new Point(1, 0);
                    break;
            }
            return gradientBrush;
        }

        /// <summary>
        /// Uses the same two stops as the linear brush, leaving centre and radius at the brush
        /// defaults.
        /// </summary>
        public RadialGradientBrush GetRadialGradient(Style style)
        {
            if (style == null)
                return null;

            RadialGradientBrush gradientBrush = new RadialGradientBrush();
            float primaryOffset = 0.1f;
            float secondaryOffset = 1;

            GradientStop gradientStopPrimary = new GradientStop
            {
                Color = Color.FromHex(style?.BackgroundColor != null ? style?.BackgroundColor : "#FFFFFF"),
                Offset = primaryOffset
            };
            GradientStop gradientStopSecondary = new GradientStop
            {
                Color = Color.FromHex(style?.SecondaryGradientColor != null ? style?.SecondaryGradientColor : "#FFFFFF"),
                Offset = secondaryOffset
            };

            gradientBrush.GradientStops.Add(gradientStopPrimary);
            gradientBrush.GradientStops.Add(gradientStopSecondary);

            return gradientBrush;
        }
    }
}
