/*
 * Exposes four Xamarin.Forms commands that each take a bound parameter, cast or convert it, and
 * write it to one property of CurrentValue. When CurrentValue is null, each setter does nothing. A
 * second view model for PredictionConf adds no members of its own.
 */
using Matrix.View.Controls.IControls.PredictionCell;
using Matrix.View.Controls.IControls.Multimedia.Pictures.PicturePreview;
using Matrix.Shared.Plugins;
using Matrix.View.Controls.IControls.Multimedia.Pictures.PictureViewer;
using Matrix.Helpers;
using System;
using Xamarin.Forms;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews
{
    public class PredictionCellEditorPreviewViewModel : VMPluginContent<PredictionCellConf>
    {
        public Command SetIsImageRequestedCommand { get; set; }
        public Command SetImageFitPercentageCommand { get; set; }
        public Command SetAutoResizeFontSizeCommand { get; set; }
        public Command SetTextPositionCommand { get; set; }

        public PredictionCellEditorPreviewViewModel()
        {
            // These casts unbox the parameter directly, so it must already be a bool, double, bool
            // and string in turn. For example, a boxed int sent to the double command throws
            // InvalidCastException.
            SetIsImageRequestedCommand = new Command(arg => SetIsImageRequested((bool)arg));
            SetImageFitPercentageCommand = new Command(arg => SetImageFitPercentage((double)arg));
            SetAutoResizeFontSizeCommand = new Command(arg => SetAutoResizeFontSize((bool)arg));
            SetTextPositionCommand = new Command(arg => SetTextPosition((string)arg));
        }

        private void SetIsImageRequested(bool isImageRequested)
        {
            if (CurrentValue != null)
                CurrentValue.IsImageRequested = isImageRequested;
        }

        private void SetImageFitPercentage(double imageFitPercentage)
        {
            // Convert.ToInt32 rounds halves to even, so 42.5 becomes 42 and 43.5 becomes 44.
            int newValue = Convert.ToInt32(imageFitPercentage);
            if (CurrentValue != null)
                CurrentValue.ImageFitPercentage = newValue;
        }

        private void SetAutoResizeFontSize(bool isAutoresize)
        {
            if (CurrentValue != null)
                CurrentValue.AutoResizeFontSize = isAutoresize;
        }

        private void SetTextPosition(string textPos) 
        {
            // A null argument throws a NullReferenceException here, before CurrentValue is
            // checked.
            string position = textPos.ToString();
            if (CurrentValue != null)
                CurrentValue.TextPosition = position;
        }

        public override void Dispose() { }
    }

    /// <summary>
    /// Specializes VMPluginContent for PredictionConf with an empty Dispose and no members of its
    /// own.
    /// </summary>
    public class TextAreaEditorPreviewViewModel : VMPluginContent<PredictionConf>
    {
        public override void Dispose() { }

        public TextAreaEditorPreviewViewModel() : base() { }
    }
}
