/*
 * Sets the context's break flag and succeeds; the each step checks this through
 * LoopControlHelper.ShouldExitLoop after each pass over its children.
 */
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Modules.Flow;

public sealed class BreakStepModule : RuntimeAttributeStepModule<BreakStepModule.Params>
{
    public const string StepKey = "sys:break";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // Only the flag is set here; what happens next is decided by the code that reads the flag.
        p.Context.SetBreakFlag();
        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, Abstractions.IRuntimeContext context) : base(step, context)
        {
        }
    }
}
