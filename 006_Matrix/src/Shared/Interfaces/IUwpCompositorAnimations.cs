using System.Threading.Tasks;
using Xamarin.Forms;

namespace Matrix.Shared.Interfaces
{
    /// <summary>
    /// Moves elements using compositor animations on UWP.
    /// </summary>
    public interface IUwpCompositorAnimations
    {
        /// <summary>
        /// Translates the given VisualElement to the specified X and Y offsets over a duration.
        /// </summary>
        /// <param name="element">The Xamarin.Forms element to animate.</param>
        /// <param name="x">The X axis offset in device-independent pixels.</param>
        /// <param name="y">The Y axis offset in device-independent pixels.</param>
        /// <param name="durationMs">Translation duration in milliseconds.</param>
        /// <returns>A task that completes when the animation finishes.</returns>
        Task TranslateAsync(VisualElement element, double x, double y, int durationMs = 500);

        /// <summary>
        /// Cancels any in-flight visual animations on the element.
        /// </summary>
        void Cancel(VisualElement element);
    }
}
