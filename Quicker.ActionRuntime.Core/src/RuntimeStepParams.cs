/*
 * Base class for the typed parameters of a step. It holds the step and runtime context and reads
 * and writes standard inputs and outputs through StepParamReader. Subclasses are built by
 * RuntimeStepParamsFactory from the same two arguments.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core;

public abstract class RuntimeStepParams
{
    protected RuntimeStepParams(ActionStep step, IRuntimeContext context)
    {
        Step = step ?? throw new ArgumentNullException(nameof(step));
        Context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public ActionStep Step { get; }

    public IRuntimeContext Context { get; }

    /// <summary>
    /// Read from the step each time it is accessed, and defaults to true when the input is absent.
    /// </summary>
    public bool StopIfFail => StepParamReader.ReadInputBoolean(Context, Step, "stopIfFail", true);

    /// <summary>
    /// An output is written only when the step declares it. errorMessage is set only on failure,
    /// with a null message written as empty, so it is left untouched on success.
    /// </summary>
    public virtual void ApplyStandardOutputs(StepResult result)
    {
        if (Step.OutputParams.ContainsKey("isSuccess"))
        {
            StepParamReader.WriteOutput(Context, Step, "isSuccess", result.IsSuccess);
        }

        if (Step.OutputParams.ContainsKey("errorMessage") && !result.IsSuccess)
        {
            StepParamReader.WriteOutput(Context, Step, "errorMessage", result.Message ?? string.Empty);
        }
    }
}
