/*
 * Holds the PDF reader's settings, currently just the fit mode.
 */
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using PCLStorage;
using SkiaSharp;
using Matrix.Shared.Enums;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.DPdfReader.PdfReader
{
    public class PdfReaderConfiguration : ConfigBase
    {
        private PdfFitMode _fitMode;
        public PdfFitMode FitMode
        {
            get => _fitMode;
            set
            {
                // No equality check is made, so every assignment raises the change notification,
                // even one with an unchanged value.
                var oldValue = _fitMode;
                _fitMode = value;
                OnPropertyChanged(oldValue);
            }
        }

        public PdfReaderConfiguration()
        {

        }
    }
}
