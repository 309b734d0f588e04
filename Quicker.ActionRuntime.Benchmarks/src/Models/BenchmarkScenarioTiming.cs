/*
 * Pairs one execution mode's raw timing samples in milliseconds with their summary statistics.
 */
namespace Quicker.ActionRuntime.Benchmarks.Models;

public sealed class BenchmarkScenarioTiming
{
    public required BenchmarkExecutionMode Mode { get; init; }
    public required BenchmarkStatistics Statistics { get; init; }
    public required IReadOnlyList<double> SamplesMs { get; init; }
}
