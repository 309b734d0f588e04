/*
 * One step of an action program: the key of the step module that runs it, its input and output
 * wiring, and the nested step lists of branching and looping steps (loop bodies also sit in
 * IfSteps). Both wiring maps ignore the case of their keys. The type round-trips through
 * Newtonsoft.Json, whose names are the members' names in any case.
 */
namespace Quicker.ActionRuntime.Abstractions.Models;

/// <summary>
/// A single action step, dispatched by <see cref="StepRunnerKey"/>.
/// </summary>
public sealed class ActionStep
{
    /// <summary>Key of the step module that runs this step, e.g. <c>sys:assign</c>.</summary>
    public string StepRunnerKey { get; set; } = "";

    /// <summary>Input parameter name to its binding (a variable or a literal/expression value).</summary>
    public IDictionary<string, ActionStepParam> InputParams { get; set; } =
        new Dictionary<string, ActionStepParam>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Output parameter name to the name of the variable that receives it.</summary>
    public IDictionary<string, string> OutputParams { get; set; } =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Then-branch of an if step, or the body of a loop or group step; null when absent.</summary>
    public IList<ActionStep>? IfSteps { get; set; }

    /// <summary>Else-branch of an if step; null when absent.</summary>
    public IList<ActionStep>? ElseSteps { get; set; }

    public string? Note { get; set; }

    /// <summary>A disabled step is skipped.</summary>
    public bool Disabled { get; set; }

    /// <summary>Editor state only; it does not change how the step runs.</summary>
    public bool Collapsed { get; set; }

    /// <summary>Milliseconds to wait after the step ran; 0 means no wait.</summary>
    public int DelayMs { get; set; }

    public string? StepId { get; set; }
}
