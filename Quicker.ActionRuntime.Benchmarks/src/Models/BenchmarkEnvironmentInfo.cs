/*
 * Records the machine, operating system, framework, processor count, start time and total duration
 * of a benchmark run, all required at initialization.
 */
namespace Quicker.ActionRuntime.Benchmarks.Models;

public sealed class BenchmarkEnvironmentInfo
{
    public required string MachineName { get; init; }
    public required string OsDescription { get; init; }
    public required string FrameworkDescription { get; init; }
    public required int ProcessorCount { get; init; }
    public required DateTimeOffset StartedAt { get; init; }
    public required TimeSpan TotalDuration { get; init; }
}
