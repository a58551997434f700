// Stand-in for MathNet.Filtering: online filters, sample by sample; a denoise filter is a running median.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MathNet.Filtering
{
    public abstract class OnlineFilter
    {
        public static OnlineFilter CreateDenoise(int order) => new Median.OnlineMedianFilter(order);

        public abstract double ProcessSample(double sample);

        public double[] ProcessSamples(double[] samples) => samples.Select(ProcessSample).ToArray();
    }
}

namespace MathNet.Filtering.Median
{
    /// <summary>Median of the last windowSize samples (fewer while the window fills).</summary>
    public class OnlineMedianFilter : OnlineFilter
    {
        private readonly int _size;
        private readonly Queue<double> _window = new Queue<double>();

        public OnlineMedianFilter(int windowSize) => _size = Math.Max(1, windowSize);

        public override double ProcessSample(double sample)
        {
            _window.Enqueue(sample);
            if (_window.Count > _size) _window.Dequeue();
            var sorted = _window.OrderBy(v => v).ToArray();
            int n = sorted.Length;
            return n % 2 == 1 ? sorted[n / 2] : (sorted[n / 2 - 1] + sorted[n / 2]) / 2;
        }
    }
}
