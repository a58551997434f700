// Stand-in for the UWP host API (Windows.UI.Composition, Windows.UI.Xaml.Hosting): an element's visual whose offset
// animations run on a timer from key frame to key frame; a scoped batch completes when its animations end or stop.
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.UI.Composition
{
    /// <summary>
    /// Animations run as thread-pool loops that set Offset about every 16 ms, and a scoped batch
    /// awaits those loops.
    /// </summary>
    public enum AnimationStopBehavior { LeaveCurrentValue, SetToInitialValue, SetToFinalValue }
    [Flags] public enum CompositionBatchTypes { None = 0, Animation = 1, Effect = 2 }

    public class Vector3KeyFrameAnimation
    {
        internal readonly SortedList<float, Vector3> KeyFrames = new SortedList<float, Vector3>();
        public TimeSpan Duration { get; set; } = TimeSpan.FromMilliseconds(250);
        /// <summary>
        /// This is never read: a stop always leaves the current value, while Windows defaults to
        /// the final one.
        /// </summary>
        public AnimationStopBehavior StopBehavior { get; set; }
        public void InsertKeyFrame(float normalizedProgressKey, Vector3 value) => KeyFrames[normalizedProgressKey] = value;

        internal Vector3 At(float progress)
        {
            for (int i = 1; i < KeyFrames.Count; i++)
                if (progress <= KeyFrames.Keys[i])
                {
                    float from = KeyFrames.Keys[i - 1], to = KeyFrames.Keys[i];
                    return Vector3.Lerp(KeyFrames.Values[i - 1], KeyFrames.Values[i], to > from ? (progress - from) / (to - from) : 1);
                }
            return KeyFrames.Values[KeyFrames.Count - 1];
        }
    }

    public sealed class CompositionBatchCompletedEventArgs { }

    public sealed class CompositionScopedBatch
    {
        internal readonly List<Task> Animations = new List<Task>();
        internal bool Open { get; private set; } = true;
        public event TypedEventHandler<object, CompositionBatchCompletedEventArgs> Completed;

        public void End()
        {
            Open = false;
            Task.WhenAll(Animations).ContinueWith(_ => Completed?.Invoke(this, new CompositionBatchCompletedEventArgs()));
        }
    }

    public sealed class Compositor
    {
        internal CompositionScopedBatch Batch;
        public Vector3KeyFrameAnimation CreateVector3KeyFrameAnimation() => new Vector3KeyFrameAnimation();
        public CompositionScopedBatch CreateScopedBatch(CompositionBatchTypes batchType) => Batch = new CompositionScopedBatch();
    }

    public sealed class Visual
    {
        readonly Dictionary<string, CancellationTokenSource> running = new Dictionary<string, CancellationTokenSource>();

        /// <summary>
        /// Unlike Windows, each visual here has its own compositor, so a batch sees only that
        /// visual's animations.
        /// </summary>
        public Compositor Compositor { get; } = new Compositor();
        public Vector3 Offset { get; set; }

        /// <summary>
        /// propertyName only names the loop to stop; whatever the name, the loop animates Offset.
        /// </summary>
        public void StartAnimation(string propertyName, Vector3KeyFrameAnimation animation)
        {
            StopAnimation(propertyName);
            var stop = running[propertyName] = new CancellationTokenSource();
            var run = Task.Run(async () =>
            {
                var started = DateTime.UtcNow;
                while (!stop.IsCancellationRequested)
                {
                    var progress = animation.Duration <= TimeSpan.Zero ? 1 : (float)Math.Min(1, (DateTime.UtcNow - started).TotalMilliseconds / animation.Duration.TotalMilliseconds);
                    Offset = animation.At(progress);
                    if (progress >= 1) break;
                    await Task.Delay(16);
                }
            });
            if (Compositor.Batch?.Open == true) Compositor.Batch.Animations.Add(run);
        }

        public void StopAnimation(string propertyName)
        {
            if (running.TryGetValue(propertyName, out var stop)) stop.Cancel();
            running.Remove(propertyName);
        }
    }
}

namespace Windows.UI.Xaml.Hosting
{
    public static class ElementCompositionPreview
    {
        static readonly ConditionalWeakTable<UIElement, Composition.Visual> Visuals = new ConditionalWeakTable<UIElement, Composition.Visual>();
        public static Composition.Visual GetElementVisual(UIElement element) => Visuals.GetValue(element, _ => new Composition.Visual());
    }
}
