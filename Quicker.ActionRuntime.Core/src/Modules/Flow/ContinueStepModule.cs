/*
 * Sets the context's continue flag and succeeds, leaving any loop around it to act on the flag the
 * next time it checks loop control.
 */
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Modules.Flow;

public sealed class ContinueStepModule : RuntimeAttributeStepModule<ContinueStepModule.Params>
{
    public const string StepKey = "sys:continue";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        p.Context.SetContinueFlag();
        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, Abstractions.IRuntimeContext context) : base(step, context)
        {
        }
    }
}
