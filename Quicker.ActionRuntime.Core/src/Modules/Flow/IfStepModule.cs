/*
 * Runs the IfSteps when the "condition" input holds, else the ElseSteps. A break, continue or stop
 * set by a child is left on the context for the enclosing loop or list to act on.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Modules.Flow;

public sealed class IfStepModule : RuntimeAttributeStepModule<IfStepModule.Params>
{
    public const string StepKey = "sys:if";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        var childSteps = StepParamReader.ReadConditionBoolean(p.Context, p.Step, "condition") ? p.Step.IfSteps : p.Step.ElseSteps;
        if (childSteps is { Count: > 0 })
        {
            p.Context.RunChildSteps(childSteps);
        }

        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context)
        {
        }
    }
}
