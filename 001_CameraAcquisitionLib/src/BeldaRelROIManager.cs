using System;
using System.Drawing;

namespace CameraAcquisitionLib
{
    public class BeldaRelROIManager
    {
        private Rectangle _maxResolution = Rectangle.Empty;

        /// <summary>
        /// The maximum resolution of the screen.
        /// </summary>
        public Rectangle MaxResolution
        {
            get { return _maxResolution; }
            set { _maxResolution = value; }
        }

        private Rectangle _actualResolution = Rectangle.Empty;

        /// <summary>
        /// The maximum resolution as for frame saved in camera frame buffers. This resolution must be inside the MaxResolution. A resolution along MaxResolution is just the maximum subset of MaxResolution: MaxResolution and ActualResolution could start in different X,Y points.
        /// </summary>
        public Rectangle ActualResolution
        {
            get { return _actualResolution; }
            set { _actualResolution = value; }
        }

        private bool _roiChanged;

        /// <summary>
        /// Gets or sets a value indicating whether the ROI changed or not.
        /// </summary>
        public bool ROIChanged
        {
            get { return _roiChanged; }
            set { _roiChanged = value; }
        }

        private Rectangle _actualROI = Rectangle.Empty;

        /// <summary>
        /// Gets or sets the actual ROI, as a Rectangle, inside the ActualResolution
        /// </summary>
        public Rectangle ActualROI
        {
            get { return _actualROI; }
            set
            {
                // The flag is overwritten and not OR-ed, so an earlier unobserved change is lost.
                // It also compares the value before the even-rounding step.
                _roiChanged = _actualROI != value;
                _actualROI = value;
                _adjustROI();
            }
        }

        /// <summary>
        /// Returns the actual ROI with its position relative to the ActualResolution.
        /// </summary>
        public Rectangle ActualROIAbsolute
        {
            get
            {
                Rectangle rect = _actualROI;
                // Subtracting ActualResolution's origin gives the ROI's position relative to it.
                rect.Offset(new Point(-_actualResolution.X, -_actualResolution.Y));
                return rect;
            }
        }

        /// <summary>
        /// Gets or sets the horizontal offset for camera ROI, in pixel (LEFT).
        /// </summary>
        public Int32 HorizontalROIOffset
        {
            get { return _actualROI.X - _actualResolution.X; }
            set
            {
                // Any unconsumed earlier change flag is overwritten here as well.
                _roiChanged = _actualROI.X != _actualResolution.X + value;
                int previousOffset = _actualROI.X - _actualResolution.X;
                _actualROI.X = _actualResolution.X + value;
                // The width shrinks by twice the change in offset, which keeps the ROI symmetric about its
                // old centre. For example, width 640 at offset 0 with offset 10 gives width 620. No clamping
                // is done, so a large offset can make the width zero or negative.
                _actualROI.Width = _actualROI.Width - (2 * (value - previousOffset));
                _adjustROI();
            }
        }

        /// <summary>
        /// Gets or sets the vertical offset for camera ROI, in pixel (TOP).
        /// </summary>
        public Int32 VerticalROIOffset
        {
            get { return _actualROI.Y - _actualResolution.Y; }
            set
            {
                int offset = _actualResolution.Y + value;
                int lowerBound = _actualResolution.Y;
                // This is the highest Y at which the ROI still fits inside ActualResolution with
                // its current height.
                int upperBound = (_actualResolution.Y + _actualResolution.Height) - _actualROI.Height;
                // The offset is clamped to [lowerBound, upperBound]. If the ROI is taller than
                // ActualResolution, upperBound falls below lowerBound and the else branch is never
                // reached.
                if (offset < lowerBound)
                {
                    offset = lowerBound;
                }
                else if (offset >= upperBound)
                {
                    offset = upperBound;
                }

                _roiChanged = _actualROI.Y != offset;
                _actualROI.Y = offset;
                _adjustROI();
            }
        }

        /// <summary>
        /// Gets or sets the width, in pixel, of the camera ROI (width).
        /// </summary>
        public Int32 ROIWidth
        {
            get { return _actualROI.Width; }
            set
            {
                _roiChanged = _actualROI.Width != value;
                // The value is not checked against ActualResolution, and an odd value is rounded
                // down to even.
                _actualROI.Width = value;
                _adjustROI();
            }
        }

        /// <summary>
        /// Gets or sets the height, in pixel, of the camera ROI (height).
        /// </summary>
        public Int32 ROIHeight
        {
            get { return _actualROI.Height; }
            set
            {
                _roiChanged = _actualROI.Height != value;
                // There is no range check, and an odd value is rounded down to even by _adjustROI.
                _actualROI.Height = value;
                _adjustROI();
            }
        }

        /// <summary>
        /// Creates a new instance of the CameraROIManager through the resolution and region.
        /// </summary>
        /// <param name="MaxResolution"></param>
        public BeldaRelROIManager(Size MaxResolution, Size ActualResolution, Point ActualResolutionLocation)
        {
            _maxResolution = new Rectangle(_pointOrigin, MaxResolution);
            // An empty location (0,0) means "centre inside MaxResolution", so an explicit origin
            // of (0,0) cannot be requested. For example, MaxResolution 1280x1024 with 640x480
            // gives origin (320, 272).
            var ORIGIN = ActualResolutionLocation.IsEmpty ? new Point((_maxResolution.Width / 2) - (ActualResolution.Width / 2), (_maxResolution.Height / 2) - (ActualResolution.Height / 2)) : ActualResolutionLocation;
            _actualResolution = new Rectangle(ORIGIN, ActualResolution);
            // The ROI starts out equal to the whole ActualResolution, and its odd values are then
            // rounded down to even.
            _actualROI = _actualResolution;
            _adjustROI();
        }

        /// <summary>
        /// Sets a new ROI starting from the top left corner.
        /// </summary>
        /// <param name="X"></param>
        /// <param name="Y"></param>
        public void SetROI(int X, int Y)
        {
            // X is applied before Y. Each setter reassigns the change flag, so the flag is forced
            // to true afterwards.
            HorizontalROIOffset = X;
            VerticalROIOffset = Y;
            _adjustROI();
            _roiChanged = true;
        }

        /// <summary>
        /// Resets tto the ActualResolution values.
        /// </summary>
        public void ResetROI()
        {
            _actualROI = _actualResolution;
            _adjustROI();
            _roiChanged = true;
        }

        /// <summary>
        /// Centers the ROI inside the maximum resolution.
        /// </summary>
        public void CenterROI()
        {
            Size currentSize = _actualROI.Size;
            // This centres on MaxResolution and not on ActualResolution, and it does not clamp, so
            // the ROI can end up outside ActualResolution.
            _actualROI = new Rectangle(new Point(_maxResolution.Width / 2, _maxResolution.Height / 2), currentSize);
            _actualROI.Offset((-_actualROI.Width / 2), (-_actualROI.Height / 2));
            _adjustROI();
            _roiChanged = true;
        }

        /// <summary>
        /// Every value is rounded down to even. A Bayer mosaic repeats every 2 pixels, so this
        /// presumably keeps the colour phase. Negative odd values also become even, because -3 % 2
        /// is -1, giving -4. For example, X 321 becomes 320 and width 641 becomes 640.
        /// </summary>
        private void _adjustROI()
        {
            if (_actualROI.X % 2 != 0)
            {
                _actualROI.X -= 1;
            }

            if (_actualROI.Y % 2 != 0)
            {
                _actualROI.Y -= 1;
            }

            if (_actualROI.Width % 2 != 0)
            {
                _actualROI.Width -= 1;
            }

            if (_actualROI.Height % 2 != 0)
            {
                _actualROI.Height -= 1;
            }
        }

        private static Point _pointOrigin = new Point(0, 0);
    }
}
