/*
 * Describes one benchmark scenario: the program run in both modes and the output variable names
 * whose values must agree between modes.
 */
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Benchmarks;

public sealed class BenchmarkScenarioDefinition
{
    public required string Id { get; init; }
    public required string Name { get; init; }
    public required string Category { get; init; }
    public required string Description { get; init; }
    public required XAction Program { get; init; }
    public required IReadOnlyList<string> EquivalenceKeys { get; init; }
}
