/*
 * A step module runs the steps whose StepRunnerKey it owns; a runtime dispatches to it by that key.
 */
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Abstractions;

/// <summary>
/// Runs one kind of action step.
/// </summary>
public interface IStepModule
{
    string StepRunnerKey { get; }

    StepResult Execute(ActionStep step, IRuntimeContext context);
}
