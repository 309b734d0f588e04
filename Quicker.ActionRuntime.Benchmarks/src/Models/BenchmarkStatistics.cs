/*
 * Summary of timing samples in milliseconds, filled once by FromSamples from a sorted copy; an
 * empty set gives all zeros.
 */
namespace Quicker.ActionRuntime.Benchmarks.Models;

public sealed class BenchmarkStatistics
{
    public double MinMs { get; init; }
    public double MedianMs { get; init; }
    public double MeanMs { get; init; }
    public double P95Ms { get; init; }
    public double MaxMs { get; init; }
    public double StdDevMs { get; init; }

    /// <summary>Summarises timing samples (ms); P95 by nearest rank, population standard deviation.</summary>
    public static BenchmarkStatistics FromSamples(IReadOnlyList<double> samples)
    {
        if (samples.Count == 0)
        {
            return new BenchmarkStatistics();
        }

        var sorted = samples.OrderBy(static value => value).ToArray();
        // With an even count the median averages the two middle values, e.g. 4 samples give mid 2
        // and average sorted[1] and sorted[2]; 10 samples put P95 at index ceil(9.5) - 1 = 9, the
        // maximum.
        var mid = sorted.Length / 2;
        var mean = sorted.Average();
        return new BenchmarkStatistics
        {
            MinMs = sorted[0],
            MedianMs = sorted.Length % 2 == 1 ? sorted[mid] : (sorted[mid - 1] + sorted[mid]) / 2.0,
            MeanMs = mean,
            P95Ms = sorted[Math.Max(0, (int)Math.Ceiling(sorted.Length * 0.95) - 1)],
            MaxMs = sorted[^1],
            StdDevMs = Math.Sqrt(sorted.Average(value => (value - mean) * (value - mean))),
        };
    }
}
