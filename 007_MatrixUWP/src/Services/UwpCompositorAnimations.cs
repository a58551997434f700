using System;
using System.Collections.Concurrent;
using System.Numerics;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.UI.Composition;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Hosting;
using Matrix.Shared.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;

[assembly: Dependency(typeof(Matrix.UWP.Services.UwpCompositorAnimations))]
namespace Matrix.UWP.Services
{
    /// <summary>
    /// Compositor-based animation service.
    ///
    /// Animations run on the COMPOSITOR thread, each on its own
    /// hardware-backed CompositionAnimation.
    /// </summary>
    public sealed class UwpCompositorAnimations : IUwpCompositorAnimations
    {
        /// <summary>
        /// Stores the base Offset captured the first time each element is translated.
        /// Key = element hash code, Value = base Offset vector.
        /// </summary>
        private static readonly ConcurrentDictionary<int, Vector3> _baseOffsets = new();

        /// <summary>
        /// Counts Cancel calls per element hash code.
        /// </summary>
        private static readonly ConcurrentDictionary<int, int> _cancelCounts = new();

        public void Cancel(VisualElement element)
        {
            // Stopping leaves the visual at its current value, since the animation sets
            // LeaveCurrentValue.
            var fe = GetNativeElement(element);
            if (fe == null) return;
            var visual = ElementCompositionPreview.GetElementVisual(fe);
            _cancelCounts.AddOrUpdate(element.GetHashCode(), 1, (_, n) => n + 1);
            visual.StopAnimation("Offset");
        }

        public async Task TranslateAsync(VisualElement element, double x, double y, int durationMs = 500)
        {
            var fe = GetNativeElement(element);
            if (fe == null) return;

            // Start translation from (0,0) instead of preserving current layout
            // This ensures the pancake always starts at the original menu-item position
            Device.BeginInvokeOnMainThread(() =>
            {
                element.TranslationX = 0;
                element.TranslationY = 0;
            });

            await RunOnUIThreadAsync(fe.Dispatcher, async () =>
            {
                // Ensure layout has completed so Offset is valid
                if (fe.ActualWidth <= 0 || fe.ActualHeight <= 0)
                    fe.UpdateLayout();

                var visual = ElementCompositionPreview.GetElementVisual(fe);
                var compositor = visual.Compositor;

                // Get or capture stable base offset
                int key = element.GetHashCode();
                // The first offset seen for an element's hash code is kept for the process
                // lifetime, so later calls measure x and y from that base rather than from
                // wherever the last movement ended. Two elements with equal hash codes would share
                // one base.
                var baseOffset = _baseOffsets.GetOrAdd(key, _ => visual.Offset);

                // target offset = base + translation delta
                var targetOffset = new Vector3(
                    (float)(baseOffset.X + x),
                    (float)(baseOffset.Y + y),
                    visual.Offset.Z);

                // Cancel any in-flight animation first
                visual.StopAnimation("Offset");

                var anim = compositor.CreateVector3KeyFrameAnimation();
                // The first key frame is the current offset, so a movement stopped midway resumes
                // from where it was left instead of jumping.
                anim.InsertKeyFrame(0f, visual.Offset);
                anim.InsertKeyFrame(1f, targetOffset);
                anim.Duration = TimeSpan.FromMilliseconds(durationMs);
                anim.StopBehavior = AnimationStopBehavior.LeaveCurrentValue;

                var cancelCount = _cancelCounts.GetOrAdd(key, 0);
                var tcs = new TaskCompletionSource<bool>();
                var batch = compositor.CreateScopedBatch(CompositionBatchTypes.Animation);
                // Completion fires both when the movement finishes and when StopAnimation cuts it
                // short, so the awaited task never hangs on cancellation.
                batch.Completed += (s, e) => tcs.TrySetResult(true);

                visual.StartAnimation("Offset", anim);
                // Only animations started between batch creation and End belong to the batch;
                // ending it earlier would complete at once.
                batch.End();

                await tcs.Task;

                // Write the final offset back to the visual after the animation completes,
                // unless Cancel stopped it.
                if (_cancelCounts.GetOrAdd(key, 0) == cancelCount)
                    visual.Offset = targetOffset;
            });
        }

        private static FrameworkElement? GetNativeElement(VisualElement? element)
        {
            if (element == null) return null;
            var renderer = Platform.GetRenderer(element);
            if (renderer == null)
            {
                // An element without a renderer gets one created and attached so a native element
                // can still be returned.
                renderer = Platform.CreateRenderer(element);
                Platform.SetRenderer(element, renderer);
            }
            return renderer.ContainerElement ?? renderer as FrameworkElement;
        }

        private static Task RunOnUIThreadAsync(CoreDispatcher dispatcher, Func<Task> action)
        {
            var tcs = new TaskCompletionSource<bool>();
            // The dispatcher call is not awaited because its operation completes when the lambda
            // first yields; the TaskCompletionSource instead finishes only after the whole inner
            // action, including the wait for the batch.
            _ = dispatcher.RunAsync(CoreDispatcherPriority.High, async () =>
            {
                try { await action(); tcs.TrySetResult(true); }
                catch (Exception ex) { tcs.TrySetException(ex); }
            });
            return tcs.Task;
        }
    }
}
