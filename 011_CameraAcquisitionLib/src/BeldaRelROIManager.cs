using System.Drawing;

namespace CameraAcquisitionLib
{
    /// <summary>
    /// questa classe fornisce il supporto per il calcolo e la gestione del
    /// ROI delle immagini
    /// </summary>
    public class BeldaRelROIManager
    {
        #region proprietà
        /// <summary>
        /// flag che segnala se c'è stato un qualche cambiamento nella ROI tra un'immagine e quella precedente
        /// </summary>
        public bool ROIChanged
        {
            get
            {
                return _roiChanged;
            }
            set
            {
                _roiChanged = value;
            }
        }

        /// <summary>
        /// Indica la risoluzione in pixel che dovrà assumere la prossima acquisizione
        /// </summary>
        public Rectangle MaxResolution
        {
            get
            {
                return _maxResolution;
            }
            set
            {
                _maxResolution = value;
            }
        }

        /// <summary>
        /// riferimento alla risoluzione attuale dei frame, per tenere traccia di ogni cambiamento fatto
        /// </summary>
        public Rectangle ActualResolution
        {
            get
            {
                return _actualResolution;
            }
            set
            {
                _actualResolution = value;
            }
        }

        /// <summary>
        /// riferimento alla ROI di attuale
        /// </summary>
        public Rectangle ActualROI
        {
            get
            {
                return _actualROI;
            }
            set
            {
                // The change flag compares the requested value before any even-alignment. An odd
                // value that rounds back to the current ROI still reports a change.
                _roiChanged = _actualROI != value;
                _actualROI = value;
                // Every setter ends with _adjustROI, so the ROI always has even X, Y, width and
                // height.
                _adjustROI();
            }
        }

        public Rectangle ActualROIAbsolute
        {
            get
            {
                // Rectangle is a struct, so offsetting this copy leaves _actualROI untouched.
                Rectangle rectAbsolute = _actualROI; //il riferimento usato per le coordinate è il punto in alto a sinistra dell'immagine
                // Subtracting the resolution origin gives the ROI's position relative to the
                // resolution's top-left corner. For example, with resolution X=100 and ROI X=140,
                // the result has X=40.
                rectAbsolute.Offset(new Point(-_actualResolution.X, -_actualResolution.Y)); 
                return rectAbsolute;
            }
        }

        /// <summary>
        /// Offset orizzontale della ROI, total_roi_width / 2 = offset_roi_width <BR />
        /// Utile per spostare la ROI a destra o a sinistra rimanendo ben centrati <BR />
        /// </summary>
        public int HorizontalROIOffset
        {
            get
            {
                return (_actualROI.X - _actualResolution.X);
            }
            set
            {
                // The value is relative to the resolution's left edge and is not clamped, unlike
                // the vertical offset.
                _roiChanged = _actualROI.X == (_actualResolution.X + value) ? false : true;
                int previousOffset = _actualROI.X - _actualResolution.X;
                _actualROI.X = (_actualResolution.X + value);
                // Width shrinks by twice the change in offset to keep the ROI symmetric. For
                // example, width 800 at offset 0 with offset 50 becomes 700, and offset 50 again
                // keeps 700.
                _actualROI.Width = _actualROI.Width - (2 * (value - previousOffset)); //keep centred
                _adjustROI();
            }
        }

        public int VerticalROIOffset
        {
            get
            {
                return (_actualROI.Y - _actualResolution.Y);
            }
            set
            {
                // The vertical offset is clamped to the resolution. For example, resolution Y=0
                // with height 480 and ROI height 200 allows Y from 0 to 280.
                int offset = (_actualResolution.Y + value);

                //control passing bound
                if (offset < _actualResolution.Y)
                    offset = _actualResolution.Y;
                else if (offset >= (_actualResolution.Y + _actualResolution.Height - _actualROI.Height))
                    offset = (_actualResolution.Y + _actualResolution.Height - _actualROI.Height);

                _roiChanged = _actualROI.Y == offset ? false : true;
                _actualROI.Y = offset;
                _adjustROI();
            }
        }

        public int ROIWidth
        {
            get
            {
                return _actualROI.Width;
            }
            set
            {
                _roiChanged = _actualROI.Width == value ? false : true;
                _actualROI.Width = value;                
                _adjustROI();
            }
        }

        public int ROIHeight
        {
            get
            {
                return _actualROI.Height;
            }
            set
            {
                _roiChanged = _actualROI.Height == value ? false : true;
                _actualROI.Height = value;
                _adjustROI();
            }
        }
        #endregion

        #region campi

        private bool _roiChanged = false;
        private Rectangle _maxResolution = Rectangle.Empty;
        private Rectangle _actualResolution = Rectangle.Empty;
        private static Point _pointOrigin = new Point(0, 0);
        private Rectangle _actualROI = Rectangle.Empty;

        #endregion

        /// <summary>
        /// istanza di <code>ROIManager</code>
        /// </summary>
        /// <param name="MaxResolution">dimensioni massime della telecamera</param>
        /// <param name="ActualResolution">dimensioni attuali della telecamera</param>
        /// <param name="ActualResolutionLocation">posizione della sensor's grid attuale</param>
        public BeldaRelROIManager(Size MaxResolution, Size ActualResolution, Point ActualResolutionLocation)
        {
            // The maximum resolution is always anchored at the origin.
            _maxResolution = new Rectangle(_pointOrigin, MaxResolution);
            // An empty location, meaning (0,0), is treated as "centre the actual resolution inside
            // the maximum". For example, max 1280 with actual 640 gives X=320. An explicit (0,0)
            // therefore cannot be requested.
            Point actualResLocation = ActualResolutionLocation.IsEmpty ? new Point((_maxResolution.Width / 2) - (ActualResolution.Width / 2), (_maxResolution.Height / 2) - (ActualResolution.Height / 2))
                                                                        : ActualResolutionLocation;
            _actualResolution = new Rectangle(actualResLocation, ActualResolution);
            // The ROI starts equal to the full actual resolution.
            _actualROI = _actualResolution;
            _adjustROI();
        }

        /// <summary>
        /// setta la coordinata dell'angolo superiore sx della ROI
        /// </summary>
        public void SetROI(int X, int Y)
        {
            // The order matters. The horizontal setter also changes the width, and the vertical
            // clamp uses the current height. The flag is then forced true regardless of what the
            // setters computed.
            HorizontalROIOffset = X;
            VerticalROIOffset = Y;
            _adjustROI();
            _roiChanged = true;
        }

        /// <summary>
        /// resetta la ROI tornando "grandi" quanto <code>ActualResolution</code>
        /// </summary>
        public void ResetROI()
        {
            _actualROI = _actualResolution;
            _adjustROI();
            _roiChanged = true;
        }

        /// <summary>
        /// Centra la ROI al centro dello schermo
        /// </summary>
        public void CenterROI()
        {
            Size sizeTemp = _actualROI.Size;
            // The ROI is centred on the maximum sensor area, not on the actual resolution, and its
            // size is kept. For example, max 1280x1024 with ROI 400x300 gives the location (440,
            // 362).
            _actualROI = new Rectangle(new Point(_maxResolution.Width / 2, _maxResolution.Height / 2), sizeTemp);
            _actualROI.Offset(-_actualROI.Width / 2, -_actualROI.Height / 2);
            _adjustROI();
            _roiChanged = true;
        }

        /// <summary>
        /// adatta i parametri della ROI in modo da avere coordinate pari
        /// </summary>
        private void _adjustROI()
        {
            // Odd values are rounded down by one. With C# remainder semantics, negative odd values
            // also give a nonzero result and move one further negative. For example, -3 becomes
            // -4.
            if (_actualROI.X % 2 != 0)
                _actualROI.X -= 1;

            if (_actualROI.Y % 2 != 0)
                _actualROI.Y -= 1;

            if (_actualROI.Width % 2 != 0)
                _actualROI.Width -= 1;

            if (_actualROI.Height % 2 != 0)
                _actualROI.Height -= 1;
        }
    }
}
