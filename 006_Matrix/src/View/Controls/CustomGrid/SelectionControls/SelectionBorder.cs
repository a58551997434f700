/*
 * A 3 x 3 Grid that frames content with a border and four corner handles, used to select, resize
 * and drag that content. The middle cell holds a CentralArea whose border shows the selection, and
 * the corner cells hold Handle views sized by HandleSize. A negative margin of HandleSize lets the
 * frame reach past its layout slot on every side. Pressing a handle records the starting position,
 * size and margin and subscribes to that handle's move and release events, which are passed
 * outward as Resizing and ResizingEnd. Resize and Drag change the frame only through Margin,
 * taking -HandleSize as each side's unmoved value, while SetBounds places it by translation and
 * sizes the middle row and column.
 */
using System;
using System.Collections.Generic;
using Matrix.View.Controls.CustomGrid.ContentControls;
using Matrix.View.Controls.CustomGrid.Utilities.Events;
using Xamarin.Forms;

namespace Matrix.View.Controls.CustomGrid.SelectionControls
{
    public class SelectionBorder : Grid
    {
        #region Events

        /// <summary>
        /// Resizing fires on each move of the pressed handle and ResizingEnd on its release.
        /// HandlePressed fires after the starting state has been captured, so its handlers can read
        /// StartingCoordinates and StartingSize.
        /// </summary>
        public event EventHandler Resizing;
        public event EventHandler ResizingEnd;
        public event EventHandler HandlePressed;

        #endregion

        #region Property

        public CustomGridCell AssociatedCustomGridCell;

        #region GridPositionIndex Property

        private int _gridPositionIndex;

        /// <summary>
        /// Raises PropertyChanging and PropertyChanged only when the value actually changes.
        /// Outside code can set it only through SetGridPositionIndex.
        /// </summary>
        public int GridPositionIndex
        {
            get
            {
                return _gridPositionIndex;
            }
            private set
            {
                if (_gridPositionIndex != value)
                {
                    OnPropertyChanging("GridPositionIndex");
                    _gridPositionIndex = value;
                    OnPropertyChanged("GridPositionIndex");
                }
            }
        }

        #endregion 

        #region StartingCoordinates Property

        /// <summary>
        /// Holds X and Y as they were at the most recent handle press.
        /// </summary>
        public Point StartingCoordinates { get; set; }
        
        #endregion

        #region StartingHeight Property

        /// <summary>
        /// Holds the actual Width and Height at the most recent handle press.
        /// RestoreStartingPosition writes them back as WidthRequest and HeightRequest.
        /// </summary>
        public Size StartingSize { get; set; }

        #endregion

        #region _startingMargin property

        /// <summary>
        /// Holds the Margin at the most recent handle press, so RestoreStartingPosition can undo a
        /// resize.
        /// </summary>
        private Thickness _startingMargin { get; set; }

        #endregion

        #region SelectionColor Property

        private Color _selectionColor;

        /// <summary>
        /// When the value changes, the setter pushes the color to the CentralArea border and to
        /// every handle's background through SetSelectionColor.
        /// </summary>
        public Color SelectionColor
        {
            get
            {
                return _selectionColor;
            }
            set
            {
                if (_selectionColor != value)
                {
                    OnPropertyChanging("SelectionColor");
                    this._selectionColor = value;
                    OnPropertyChanged("SelectionColor");
                    SetSelectionColor();
                }
            }
        }

        #endregion

        #region HandleSize Property

        /// <summary>
        /// Read in the constructor to size the outer rows and columns and to set the negative
        /// margin, and read again by Resize and Drag as each side's unmoved margin. Changing it
        /// later does not resize the rows and columns already built.
        /// </summary>
        private int _handleSize = 15;

        public int HandleSize
        {
            get
            {
                return _handleSize;
            }
            set
            {
                _handleSize = value;
            }
        }

        #endregion

        #region DoubleTap event

        public event EventHandler EventDoubleTapped;

        private TapGestureRecognizer _doubleTapGesture
        {
            get;
            set;
        }

        #endregion

        #region OneTap event

        public event EventHandler EventOneTapped;

        private TapGestureRecognizer _oneTapGesture
        {
            get;
            set;
        }

        #endregion

        #region Handles Property

        /// <summary>
        /// Filled by ManageHandles with four handles. Each handle's AutomationId decides both its
        /// corner cell and which branch of Resize it drives.
        /// </summary>
        public List<Handle> Handles { get; set; }

        #endregion

        #region LastSelectedHandle Property

        /// <summary>
        /// The handle from the most recent press. Resize uses it when no handle is passed in.
        /// </summary>
        public Handle LastSelectedHandle { get; set; }

        #endregion

        #region CentralArea Property

        public CentralArea CentralArea { get; private set; }

        #endregion

        #region Columns property

        /// <summary>
        /// Kept as fields so that SetBounds can resize the middle row and column after
        /// construction.
        /// </summary>
        private ColumnDefinition _column0 { get; set; }
        private ColumnDefinition _column1 { get; set; }
        private ColumnDefinition _column2 { get; set; }

        #endregion

        #region Rows property

        private RowDefinition _row0 { get; set; }
        private RowDefinition _row1 { get; set; }
        private RowDefinition _row2 { get; set; }

        #endregion

        #endregion

        #region Methods

        #region Constructor

        public SelectionBorder()
        {
            // Zero spacing keeps the handle cells flush against the central cell.
            this.ColumnSpacing = 0;
            this.RowSpacing = 0;

            // The outer columns and rows are HandleSize wide (15 by default). The middle ones
            // start star-sized until SetBounds gives them absolute sizes.
            _column0 = new ColumnDefinition() {Width = new GridLength(HandleSize, GridUnitType.Absolute)};
            _column1 = new ColumnDefinition();
            _column2 = new ColumnDefinition() { Width = new GridLength(HandleSize, GridUnitType.Absolute) };

            _row0 = new RowDefinition() { Height = new GridLength(HandleSize, GridUnitType.Absolute) };
            _row1 = new RowDefinition();
            _row2 = new RowDefinition() { Height = new GridLength(HandleSize, GridUnitType.Absolute) };

            this.ColumnDefinitions.Add(_column0);
            this.ColumnDefinitions.Add(_column1);
            this.ColumnDefinitions.Add(_column2);
            
            this.RowDefinitions.Add(_row0);
            this.RowDefinitions.Add(_row1);
            this.RowDefinitions.Add(_row2);

            // Handles are created and placed before SelectionColor is assigned below, so the
            // initial color reaches them.
            ManageHandles();

            // The margin of -1 extends the central area one unit into each neighbouring cell.
            CentralArea = new CentralArea()
            {
                CornerRadius = 0,
                Padding = 0,
                Margin = new Thickness(-1)
            };

            this.Children.Add(CentralArea, 1, 1);


            // Moves every side HandleSize outward, so the corner handles sit around the content's
            // slot rather than inside it. Resize and Drag treat this -HandleSize as each side's
            // resting value.
            this.Margin = new Thickness(-HandleSize);

            // Blue differs from the default field value, so the setter runs and colours the
            // CentralArea and the handles that now exist.
            SelectionColor = Color.Blue;

            #region DoubleTap gesture initialization

            _doubleTapGesture = new TapGestureRecognizer();
            _doubleTapGesture.NumberOfTapsRequired = 2;
            _doubleTapGesture.Tapped += DoubleTapGesture_Tapped;

            #endregion

            #region OneTap gesture initialization

            _oneTapGesture = new TapGestureRecognizer();
            _oneTapGesture.NumberOfTapsRequired = 1;
            _oneTapGesture.Tapped += _oneTapGesture_Tapped;

            #endregion

            this.GestureRecognizers.Add(_doubleTapGesture);
            this.GestureRecognizers.Add(_oneTapGesture);
        }
        #endregion

        #region Private

        private void _oneTapGesture_Tapped(object sender, EventArgs e)
        {
            // The event is raised with null EventArgs, so handlers must not read e.
            EventOneTapped?.Invoke(this, null);
        }

        private void DoubleTapGesture_Tapped(object sender, EventArgs e)
        {
            EventDoubleTapped?.Invoke(this, null);
        }

        #endregion

        #region Public

        public void SetGridPositionIndex(int index)
        {
            GridPositionIndex = index;
        }

        /// <summary>
        /// The null and empty checks let this run from the setter at any time, even before
        /// CentralArea or Handles exist.
        /// </summary>
        private void SetSelectionColor()
        {
            if(CentralArea != null)
            {
                CentralArea.BorderColor = SelectionColor;
            }
            if(Handles != null && Handles.Count > 0)
            {
                foreach(Handle handle in Handles)
                {
                    handle.BackgroundColor = SelectionColor;
                }
            }
            
        }

        /// <summary>
        /// Builds the default four handles only when Handles is null; a list assigned beforehand is
        /// used as it is. Each handle rounds its corners by 6, except the corner that faces the
        /// content, which is rounded by 2. A handle with a blank AutomationId is neither placed nor
        /// subscribed. A non-blank id that matches no corner is subscribed to HandlePressed but
        /// never added to the grid.
        /// </summary>
        private void ManageHandles()
        {
            if(Handles == null)
            {
                Handles = new List<Handle>();  
                Handles.Add(new Handle() { AutomationId = "TopLeftHandle", CornerRadius = new CornerRadius(6,6,6,2) });
                Handles.Add(new Handle() { AutomationId = "TopRightHandle", CornerRadius = new CornerRadius(6,6,2,6) });
                Handles.Add(new Handle() { AutomationId = "BottomLeftHandle", CornerRadius = new CornerRadius(6,2,6,6) });
                Handles.Add(new Handle() { AutomationId = "BottomRightHandle", CornerRadius = new CornerRadius(2,6,6,6) });
            }

            foreach (Handle handle in Handles)
            {
                if (!string.IsNullOrWhiteSpace(handle.AutomationId))
                {
                    if (handle.AutomationId == "TopLeftHandle")
                    {
                        this.Children.Add(handle, 0, 0);
                    }

                    if (handle.AutomationId == "TopRightHandle")
                    {
                        this.Children.Add(handle, 2, 0);
                    }

                    if (handle.AutomationId == "BottomLeftHandle")
                    {
                        this.Children.Add(handle, 0, 2);
                    }

                    if (handle.AutomationId == "BottomRightHandle")
                    {
                        this.Children.Add(handle, 2, 2);
                    }
                    
                    handle.HandlePressed += Handle_HandlePressed;
                }
            }
        }


        private void Handle_HandlePressed(object sender, HandleRoutedEventArgs e)
        {
            // Unsubscribing before subscribing keeps exactly one subscription per handle, even
            // when the same handle is pressed again with no release in between.
            LastSelectedHandle = sender as Handle;

            if (LastSelectedHandle != null)
            {
                LastSelectedHandle.HandleMoved -= Handle_HandleMoved;
                LastSelectedHandle.HandleReleased -= Handle_HandleReleased;
                LastSelectedHandle.HandleMoved += Handle_HandleMoved;
                LastSelectedHandle.HandleReleased += Handle_HandleReleased;
            }

            // Snapshot taken before any move, which RestoreStartingPosition rolls back to.
            StartingCoordinates = new Point() { X = X, Y = Y };
            StartingSize = new Size() { Width = Width, Height = Height };
            _startingMargin = this.Margin;
            HandlePressed?.Invoke(this, e);
        }

        private void Handle_HandleMoved(object sender, HandleRoutedEventArgs e)
        {
            if (!(sender is Handle handle))
            {
                return;
            }

            // Resizing carries no coordinates (its args are null), so whoever handles it must get
            // the pointer position elsewhere before calling Resize.
            Resizing?.Invoke(this, null);
        }


        private void Handle_HandleReleased(object sender, HandleRoutedEventArgs e)
        {
            var handle = sender as Handle;

            if(handle == null)
            {
                return;
            }

            // After this unsubscribe, moves of this handle raise nothing until it is pressed
            // again.
            handle.HandleMoved -= Handle_HandleMoved;
            handle.HandleReleased -= Handle_HandleReleased;

            ResizingEnd?.Invoke(this, null);
        }

        /// <summary>
        /// Returns to the margin and size captured at the last handle press; translation is left
        /// alone. WidthRequest and HeightRequest are set from the actual size at that press, so a
        /// size that was unconstrained before becomes fixed afterwards.
        /// </summary>
        public void RestoreStartingPosition()
        {
            Margin = _startingMargin;
            WidthRequest = StartingSize.Width;
            HeightRequest = StartingSize.Height;
        }

        /// <summary>
        /// Moves only the two sides that belong to the grabbed handle, based on how far the pointer
        /// is from where it was when the handle was pressed. Each new margin starts from
        /// -HandleSize rather than from the current margin, so the result is absolute for the whole
        /// gesture, not incremental. Each side is checked on its own: if its move would bring the
        /// caller's starting size below minimumSize, that side keeps its current margin.
        /// </summary>
        public void Resize(Point pointerAbsoluteCoordinates, Size minimumSize, double startingHeight, double startingWidth, Handle handle = null)
        {

            if (handle == null)
            {
                handle = LastSelectedHandle;
            }

            // DX is positive when the pointer has moved left since the press, and DY is positive
            // when it has moved up.
            var pointerMovingWRTHandleDXmove = handle.PointerStartingAbsoluteCoordinates.X - pointerAbsoluteCoordinates.X;

            var pointerMovingWRTHandleDYmove = handle.PointerStartingAbsoluteCoordinates.Y - pointerAbsoluteCoordinates.Y;

            var minimumRequestedWidth = minimumSize.Width;

            var minimumRequestedHeight = minimumSize.Height;


            //Calcolo in base alla maniglia afferrata, il nuovo margin


            //TOP LEFT
            double leftMargin = -HandleSize;
            double topMargin = -HandleSize;

            //TOP RIGHT
            double rightMargin = -HandleSize;
            double topMargin2 = -HandleSize;


            //BOTTOM LEFT
            double leftMargin2 = -HandleSize;
            double bottomMargin = -HandleSize;


            //BOTTOM RIGHT
            double rightMargin2 = -HandleSize;
            double bottomMargin2 = -HandleSize;


            // Candidate margins for all four corners are computed up front, but only the pair for
            // the grabbed handle is used. Example for TopLeft with HandleSize 15: moving the
            // pointer 20 to the right gives DX = -20 and kLeft = -15 + 20 = 5, so the left edge
            // moves 20 inward.
            double kLeftMarginTopLeftHandle = leftMargin - pointerMovingWRTHandleDXmove;

            double kTopMarginTopLeftHandle = topMargin - pointerMovingWRTHandleDYmove;


            double kRightMarginTopRightHandle = rightMargin + pointerMovingWRTHandleDXmove;
             
            double kTopMarginTopRightHandle = topMargin2 - pointerMovingWRTHandleDYmove;
            

            double kLeftMarginBottomLeftHandle = leftMargin2 - pointerMovingWRTHandleDXmove;
            
            double kBottomMarginBottomLeftHandle = bottomMargin + pointerMovingWRTHandleDYmove;
           

            double kRightMarginBottomRightHandle = rightMargin2 + pointerMovingWRTHandleDXmove;
            
            double kBottomMarginBottomRightHandle = bottomMargin2 + pointerMovingWRTHandleDYmove;

           
            switch (handle.AutomationId)
            {
                case "TopLeftHandle":

                    // Example: startingHeight 100 and minimum 40. Moving down 50 gives DY = -50
                    // and kTop = 35; 100 - 35 = 65 is at least 40, so topMargin becomes 35. Moving
                    // down 90 gives kTop = 75; 100 - 75 = 25 is below 40, so the top stays put.
                    if(startingHeight - kTopMarginTopLeftHandle >= minimumRequestedHeight)
                    {
                        topMargin = topMargin - pointerMovingWRTHandleDYmove;
                    }
                    else
                    {
                        // On rejection the current margin is kept rather than clamped to the
                        // limit, so the edge stays where the last accepted move left it.
                        topMargin = this.Margin.Top;
                    }

                    if (startingWidth - kLeftMarginTopLeftHandle >= minimumRequestedWidth)
                    {
                        leftMargin = leftMargin - pointerMovingWRTHandleDXmove;
                    }
                    else
                    {
                        leftMargin = this.Margin.Left;
                    }


                    // Only left and top are replaced. Right and bottom keep their current values,
                    // so the opposite corner does not move.
                    this.Margin = new Thickness(leftMargin, topMargin, this.Margin.Right, this.Margin.Bottom);

                    break;

                case "TopRightHandle":

                    // Example for the right side: moving the pointer 20 to the right gives DX =
                    // -20 and a right margin of -15 - 20 = -35, which pushes the right edge
                    // outward.
                    if (startingHeight - kTopMarginTopRightHandle >= minimumRequestedHeight)
                    {
                        topMargin = topMargin - pointerMovingWRTHandleDYmove;
                    }
                    else
                    {
                        topMargin = this.Margin.Top;
                    }

                    if (startingWidth - kRightMarginTopRightHandle >= minimumRequestedWidth)
                    {
                        rightMargin = rightMargin + pointerMovingWRTHandleDXmove;
                    }
                    else
                    {
                        rightMargin = this.Margin.Right;
                    }

                    this.Margin = new Thickness(this.Margin.Left, topMargin, rightMargin, this.Margin.Bottom);

                    break;

                case "BottomLeftHandle":

                    // Example for the bottom side: moving the pointer 20 down gives DY = -20 and a
                    // bottom margin of -35, which extends the frame downward.
                    if (startingHeight - kBottomMarginBottomLeftHandle >= minimumRequestedHeight)
                    {
                        bottomMargin = bottomMargin + pointerMovingWRTHandleDYmove;


                    }
                    else
                    {
                        bottomMargin = this.Margin.Bottom;
                    }

                    if (startingWidth - kLeftMarginBottomLeftHandle >= minimumRequestedWidth)
                    {
                        leftMargin2 = leftMargin2 - pointerMovingWRTHandleDXmove;
                        
                    }
                    else
                    {
                        leftMargin2 = this.Margin.Left;
                    }


                    this.Margin = new Thickness(leftMargin2, this.Margin.Top, this.Margin.Right, bottomMargin);


                    break;

                case "BottomRightHandle":


                    // Same bottom-side rule as BottomLeft, paired with the right-side rule from
                    // TopRight.
                    if (startingHeight - kBottomMarginBottomRightHandle >= minimumRequestedHeight)
                    {
                        bottomMargin2 = bottomMargin2 + pointerMovingWRTHandleDYmove;
                        
                        

                    }
                    else
                    {
                        bottomMargin2 = this.Margin.Bottom;

                    }

                    if (startingWidth - kRightMarginBottomRightHandle >= minimumRequestedWidth)
                    {
                        rightMargin2 = rightMargin2 + pointerMovingWRTHandleDXmove;
                        
                    }
                    else
                    {
                        rightMargin2 = this.Margin.Right;

                    }



                    this.Margin = new Thickness(this.Margin.Left, this.Margin.Top, rightMargin2, bottomMargin2);


                    break;

                // An unrecognised AutomationId leaves the margin unchanged.
                default:
                    break;
            }
        }

        /// <summary>
        /// Moves the whole frame by shifting all four margins by the same pointer offset, measured
        /// from CentralArea's starting pointer position, so the frame's size is kept. The full move
        /// is applied only while the projected edges all stay within limits taken from the
        /// CustomGrid two parents up. When one edge is out, the later branches let the frame slide
        /// along the other axis only.
        /// </summary>
        public void Drag(Point pointerAbsoluteCoordinates)
        {

            if(CentralArea == null)
            {
                return;
            }

            var pointerMovingWRTHandleDXmove = this.CentralArea.PointerStartingAbsoluteCoordinates.X - pointerAbsoluteCoordinates.X;

            var pointerMovingWRTHandleDYmove = this.CentralArea.PointerStartingAbsoluteCoordinates.Y - pointerAbsoluteCoordinates.Y;

            double leftMargin = -HandleSize;
            double topMargin = -HandleSize;
            double rightMargin = -HandleSize;
            double bottomMargin = -HandleSize;


            // The projected left and top edges are the pointer minus
            // PointerStartingRelativeCoordinates. The right and bottom edges are the pointer plus
            // PointerStartingOppositeRelativeCoordinates. Example: pointer x 200 with relative x
            // 30 and opposite x 70 gives left 170 and right 270.
            double pointerLeftValueWrt = pointerAbsoluteCoordinates.X - this.CentralArea.PointerStartingRelativeCoordinates.X;
            double pointerTopValueWrt = pointerAbsoluteCoordinates.Y - this.CentralArea.PointerStartingRelativeCoordinates.Y;

            double pointerRightValueWrt = pointerAbsoluteCoordinates.X + this.CentralArea.PointerStartingOppositeRelativeCoordinates.X;
            double pointerBottomValueWrt = pointerAbsoluteCoordinates.Y + this.CentralArea.PointerStartingOppositeRelativeCoordinates.Y;


            // Requires the parent to be a Grid whose own parent is a CustomGrid.
            // GetRelativeResolutionWrtView supplies the left and top limits, and the two shifted
            // values supply the right and bottom limits.
            Point relativeResWrtView = ((this.Parent as Grid).Parent as CustomGrid).GetRelativeResolutionWrtView();

            double relativeRightValueWrt = ((this.Parent as Grid).Parent as CustomGrid).ShiftedRelativeOppositeXWrtPage;

            double relativeBottomValueWrt = ((this.Parent as Grid).Parent as CustomGrid).ShiftedRelativeOppositeYWrtPage;


            // All four edges are within their limits, so the frame moves on both axes.
            if (pointerLeftValueWrt >= relativeResWrtView.X && pointerTopValueWrt >= relativeResWrtView.Y && pointerRightValueWrt <= relativeRightValueWrt && pointerBottomValueWrt <= relativeBottomValueWrt)
            {
                leftMargin = leftMargin - pointerMovingWRTHandleDXmove;
                topMargin = topMargin - pointerMovingWRTHandleDYmove;
                rightMargin = rightMargin + pointerMovingWRTHandleDXmove;
                bottomMargin = bottomMargin + pointerMovingWRTHandleDYmove;

                this.Margin = new Thickness(leftMargin, topMargin, rightMargin, bottomMargin);
            }


            // The right edge is past its limit while top and bottom are inside, so only the
            // vertical margins change. Because the comparisons are strict, an edge exactly on a
            // limit combined with another edge out, or two edges out at once, matches no branch
            // and the frame stays put.
            if(pointerRightValueWrt > relativeRightValueWrt && pointerTopValueWrt > relativeResWrtView.Y && pointerBottomValueWrt < relativeBottomValueWrt)
            {
                this.Margin = new Thickness(this.Margin.Left, topMargin - pointerMovingWRTHandleDYmove, this.Margin.Right, bottomMargin + pointerMovingWRTHandleDYmove);
            }

            // The left edge is past its limit, so the frame slides vertically only.
            if (pointerLeftValueWrt < relativeResWrtView.X && pointerTopValueWrt > relativeResWrtView.Y && pointerBottomValueWrt < relativeBottomValueWrt)
            {
                this.Margin = new Thickness(this.Margin.Left, topMargin - pointerMovingWRTHandleDYmove, this.Margin.Right, bottomMargin + pointerMovingWRTHandleDYmove);
            }

            // The top edge is past its limit, so the frame slides horizontally only.
            if (pointerTopValueWrt < relativeResWrtView.Y && pointerRightValueWrt < relativeRightValueWrt && pointerLeftValueWrt > relativeResWrtView.X)
            {
                this.Margin = new Thickness(leftMargin - pointerMovingWRTHandleDXmove, this.Margin.Top, rightMargin + pointerMovingWRTHandleDXmove, this.Margin.Bottom);
            }

            // The bottom edge is past its limit, so the frame slides horizontally only.
            if (pointerBottomValueWrt > relativeBottomValueWrt && pointerRightValueWrt < relativeRightValueWrt && pointerLeftValueWrt > relativeResWrtView.X)
            {
                this.Margin = new Thickness(leftMargin - pointerMovingWRTHandleDXmove, this.Margin.Top, rightMargin + pointerMovingWRTHandleDXmove, this.Margin.Bottom);
            }
        }

        public void OLDResize(string handleAutomationId, Point handleCoordinates)
        {
            switch (handleAutomationId)
            {
                case "TopLeft":
                    this.TranslationX = handleCoordinates.X;
                    this.TranslationY = handleCoordinates.Y;
                    
                    break;

                case "TopRight":
                        
                    break;

                case "BottomLeft":
                    
                    break;

                case "BottomRight":
                    
                    break;

                default:
                    break;

            }
        }

        /// <summary>
        /// The content goes inside the central area, not into the grid itself, so it sits within
        /// the selection border between the handle cells.
        /// </summary>
        public void SetContent(Xamarin.Forms.View content)
        {
            CentralArea.Content = content;
        }

        public void Select()
        {
            // Shows the border in blue and makes every handle visible. Deselect reverses both,
            // using a transparent border.
            CentralArea.BorderColor = Color.Blue;

            foreach (Handle handle in this.Handles)
            {
                handle.IsVisible = true;
            }
        }

        public void Deselect()
        {
            CentralArea.BorderColor = Color.Transparent;

            foreach (Handle handle in this.Handles)
            {
                handle.IsVisible = false;
            }
        }

        /// <summary>
        /// The translation is taken from the given position; the negative margin already offsets the
        /// corners. The middle row and column are set to the cell size, so the total frame equals
        /// the cell plus two HandleSize borders.
        /// </summary>
        public void SetBounds(double placeholderX, double placeholderY, double placeholderHeight, double placeholderWidth)
        {
            // Margin is left untouched, so any offset from an earlier Resize or Drag still applies
            // on top of this translation. Height comes before width in the parameters: a 100 high,
            // 80 wide cell with HandleSize 15 gives a 130 x 110 frame.
            this.TranslationX = placeholderX;
            this.TranslationY = placeholderY; 
            _row1.Height = new GridLength(placeholderHeight, GridUnitType.Absolute);
            _column1.Width = new GridLength(placeholderWidth, GridUnitType.Absolute);
            
        }

        #endregion

        #endregion
    }
}
