/*
 * Ends a step that wraps an operation. It always writes the conditional outputs, writes isSuccess
 * only when the step declares that output, and turns a failed operation into ManualStop with the
 * operation's message or else the given default.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations;

namespace Quicker.ActionRuntime.Core;

internal static class OperationStepAdapter
{
    public static StepResult Complete(ActionStep step, IRuntimeContext context, OperationResultBase result, string defaultErrorMessage)
    {
        StepModuleOutputs.WriteConditionalOutputs(context, step, result);

        if (step.OutputParams.ContainsKey("isSuccess"))
        {
            StepParamReader.WriteOutput(context, step, "isSuccess", result.IsSuccess);
        }

        if (!result.IsSuccess)
        {
            return StepResult.Failed(result.ErrorMessage ?? defaultErrorMessage, ActionStopFlag.ManualStop);
        }

        return StepResult.Success;
    }
}
