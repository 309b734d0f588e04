/*
 * Holds a run's config, environment, scenario results and category summaries, with equivalence
 * pass counts.
 */
namespace Quicker.ActionRuntime.Benchmarks.Models;

public sealed class BenchmarkReport
{
    public required BenchmarkConfig Config { get; init; }
    public required BenchmarkEnvironmentInfo Environment { get; init; }
    public required IReadOnlyList<BenchmarkScenarioResult> Scenarios { get; init; }
    public required IReadOnlyList<BenchmarkCategorySummary> CategorySummaries { get; init; }

    public int PassedScenarioCount => Scenarios.Count(static scenario => scenario.EquivalenceVerified);
    /// <summary>
    /// Passed plus failed always equals Scenarios.Count; for example, 10 scenarios with 7 verified
    /// gives 3.
    /// </summary>
    public int FailedScenarioCount => Scenarios.Count - PassedScenarioCount;
}
