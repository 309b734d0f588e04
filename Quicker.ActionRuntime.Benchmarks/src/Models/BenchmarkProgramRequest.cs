/*
 * Describes one program to benchmark: required Id, Category and XAction, plus optional name,
 * description, equivalence keys, host services and initial variables, each null when not given.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Benchmarks.Models;

public sealed class BenchmarkProgramRequest
{
    public required string Id { get; init; }
    public string? Name { get; init; }
    public required string Category { get; init; }
    public string? Description { get; init; }
    public required XAction Program { get; init; }
    public IReadOnlyList<string>? EquivalenceKeys { get; init; }
    public IHostServices? HostServices { get; init; }
    public IReadOnlyDictionary<string, object>? InitialVars { get; init; }
}
