/*
 * Names the two ways a scenario is run: JSON steps or compiled script.
 */
namespace Quicker.ActionRuntime.Benchmarks.Models;

public enum BenchmarkExecutionMode
{
    JsonSteps,
    CompiledScript,
}
