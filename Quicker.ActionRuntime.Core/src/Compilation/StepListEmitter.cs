/*
 * Holds the state and result types for emitting code from step lists. The state is a running group
 * counter plus the variable registry. The result holds the emitted lines and the step keys
 * reported as unsupported or as fallback.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Compilation;

internal sealed class StepEmitState
{
    public int NextGroupId;
    public CompiledVarRegistry Vars { get; init; }
}

internal sealed class StepListEmitResult
{
    public List<string> Lines { get; init; } = new();
    public List<string> UnsupportedStepKeys { get; init; } = new();
    public List<string> FallbackStepKeys { get; init; } = new();
    public bool TerminatesSiblingSteps { get; init; }
    public bool IsSuccess => true;
}
