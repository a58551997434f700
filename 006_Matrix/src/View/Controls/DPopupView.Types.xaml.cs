using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using System;
using Windows.UI.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    /// <summary>
    /// Popup view.
    /// </summary>
    public partial class DPopupView : ContentView
    {
        /// <summary>
        /// Animation used when the popup opens or closes.
        /// </summary>
        public enum AnimationModeEnum : int
        {
            /// <summary>
            /// None is 0, so an unset AnimationModeEnum value means no animation; the numbers are
            /// given explicitly so reordering members keeps each one's integer.
            /// </summary>
            None = 0,
            Fade = 1,
            Scale = 2,
            SlideToLeft = 3,
            SlideToRight = 4,
            SlideToTop = 5,
            SlideToBottom = 6,
        }

        /// <summary>
        /// Opened/closed delegate.
        /// </summary>
        /// <param name="sender">The sender object.</param>
        /// <param name="e">The e event argument.</param>
        public delegate void OpenClosedDelegate(object sender, EventArgs e);

        /// <summary>
        /// Position of the popup relative to its anchor element.
        /// </summary>
        public enum RelativePositionEnum : int
        {
            /// <summary>
            /// Left is 0, so an unset RelativePositionEnum value places the popup to the left of
            /// its anchor; the explicit numbers keep each member's integer fixed if the list is
            /// reordered.
            /// </summary>
            Left = 0,
            Top = 1,
            TopLeft = 2,
            TopRight = 3,
            Right = 4,
            Bottom = 5,
            BottomInverse = 6,
            BottomLeft = 7,
            BottomRight = 8,
        }
    }
}
