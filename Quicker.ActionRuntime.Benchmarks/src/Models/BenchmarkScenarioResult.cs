namespace Quicker.ActionRuntime.Benchmarks.Models;

public sealed class BenchmarkScenarioResult
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required string Category { get; init; }
    public required string Description { get; init; }
    public required int StepCount { get; init; }
    public required bool EquivalenceVerified { get; init; }
    public required string EquivalenceNote { get; init; }
    public required double CompileMs { get; init; }
    public required BenchmarkScenarioTiming JsonSteps { get; init; }
    public required BenchmarkScenarioTiming CompiledScript { get; init; }

    /// <summary>JSON median / script median; above 1 means the script is faster (0 when there is no script time).</summary>
    public double SpeedupRatio => CompiledScript.Statistics.MedianMs > 0
        ? JsonSteps.Statistics.MedianMs / CompiledScript.Statistics.MedianMs
        : 0;

    /// <summary>Extra time of the JSON path over the script path, in percent of the script median.</summary>
    public double JsonOverheadPercent => CompiledScript.Statistics.MedianMs > 0
        ? (JsonSteps.Statistics.MedianMs - CompiledScript.Statistics.MedianMs) / CompiledScript.Statistics.MedianMs * 100
        : 0;
}
