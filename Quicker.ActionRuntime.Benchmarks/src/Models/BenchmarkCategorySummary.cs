/*
 * Summarizes one benchmark category: its scenario count and the medians of JSON-step time,
 * compiled-script time and speedup ratio.
 */
namespace Quicker.ActionRuntime.Benchmarks.Models;

public sealed class BenchmarkCategorySummary
{
    public required string Category { get; init; }
    public required int ScenarioCount { get; init; }
    public required double MedianJsonMs { get; init; }
    public required double MedianScriptMs { get; init; }
    public required double MedianSpeedupRatio { get; init; }
}
