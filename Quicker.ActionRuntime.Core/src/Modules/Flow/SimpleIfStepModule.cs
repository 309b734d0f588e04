/*
 * Runs the IfSteps when the "condition" input holds; there is no else branch. A break, continue or
 * stop set by a child is left on the context for the enclosing loop or list to act on.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Modules.Flow;

public sealed class SimpleIfStepModule : RuntimeAttributeStepModule<SimpleIfStepModule.Params>
{
    public const string StepKey = "sys:simpleIf";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        if (p.Step.IfSteps is { Count: > 0 } && StepParamReader.ReadConditionBoolean(p.Context, p.Step, "condition"))
        {
            p.Context.RunChildSteps(p.Step.IfSteps);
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
