/*
 * Base class for attribute-driven step modules whose work produces an OperationResultBase. It
 * gives them one helper that turns that result into the step's outcome.
 */
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations;

namespace Quicker.ActionRuntime.Core;

public abstract class RuntimeOperationStepModule<TParams> : RuntimeAttributeStepModule<TParams>
    where TParams : RuntimeStepParams
{
    /// <summary>
    /// Takes the step and context from the params and passes them, the result and the fallback
    /// error text to OperationStepAdapter.Complete.
    /// </summary>
    protected static StepResult Complete(TParams p, OperationResultBase result, string defaultErrorMessage)
    {
        return OperationStepAdapter.Complete(p.Step, p.Context, result, defaultErrorMessage);
    }
}
