namespace Quicker.ActionRuntime.Benchmarks.Models;

public sealed class BenchmarkConfig
{
    /// <summary>Few iterations for a single program or a quick look.</summary>
    public static BenchmarkConfig Quick { get; } = new() { WarmupIterations = 3, MeasurementIterations = 20, ForceGcBetweenModes = false };

    /// <summary>Default for the full run over the built-in scenarios.</summary>
    public static BenchmarkConfig Standard { get; } = new() { WarmupIterations = 10, MeasurementIterations = 100, ForceGcBetweenModes = true };

    public int WarmupIterations { get; init; }
    public int MeasurementIterations { get; init; }
    public bool ForceGcBetweenModes { get; init; }
}
