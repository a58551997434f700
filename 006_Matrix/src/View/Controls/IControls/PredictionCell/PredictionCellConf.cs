/*
 * Settings for a prediction cell: an id, whether a symbol image is wanted, an image fit
 * percentage, font auto-resize and text position. Each setter raises OnPropertyChanged with the
 * previous value, and only when the value really changes.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Utility.IControls;

namespace Matrix.View.Controls.IControls.PredictionCell
{
    public class PredictionCellConf : BlockableIControlConfiguration
    {
        #region public properties
        private int _predictionCellId;
        #endregion

        #region public 

        #region autogotiate property
        /// <summary>
        /// PredictionCellViewModel.PushText(int) fires only when this equals the given id, and an
        /// id of 0 never matches.
        /// </summary>
        public int PredictionCellId
        {
            get
            {
                return _predictionCellId;
            }
            set
            {
                // Compared before assigning, because after the assignment old and new would always
                // be equal.
                bool fire = _predictionCellId != value;
                int old = _predictionCellId;
                _predictionCellId = value;
                if (fire)
                    OnPropertyChanged(old);
            }
        }
        #endregion
        #region NotifyProperty
        bool isImageRequested;
        /// <summary>
        /// When false, PredictionCellViewModel still searches for images but never updates
        /// ImageToDisplay.
        /// </summary>
        public bool IsImageRequested
        {
            get => isImageRequested;
            set
            {
                // Reads through the getter, which returns the same field, so equal values return
                // early without notification.
                if (IsImageRequested == value)
                    return;
                bool old = isImageRequested;
                isImageRequested = value;
                OnPropertyChanged(old);
            }
        }
        /// <summary>
        /// Defaults to 50. No range check is done, so values below 0 or above 100 are stored as
        /// given.
        /// </summary>
        int imageFitPercentage = 50;
        public int ImageFitPercentage
        {
            get => imageFitPercentage;
            set
            {
                if (imageFitPercentage == value)
                    return;
                int old = imageFitPercentage;
                imageFitPercentage = value;
                OnPropertyChanged(old);
            }
        }
        bool autoResizeFontSize = true;
        public bool AutoResizeFontSize
        {
            get => autoResizeFontSize;
            set
            {
                if (autoResizeFontSize == value)
                    return;
                bool old = autoResizeFontSize;
                autoResizeFontSize = value;
                OnPropertyChanged(old);
            }
        }
        /// <summary>
        /// Defaults to "Bottom". Any string is accepted, including null.
        /// </summary>
        string textPosition = "Bottom";
        public string TextPosition
        {
            get => textPosition;
            set
            {
                if (textPosition == value)
                    return;
                string old = textPosition;
                textPosition = value;
                OnPropertyChanged(old);
            }
        }
        #endregion
        #endregion
    }
}
