using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Flow;

/// <summary>
/// Pauses the step for delayMs milliseconds, defaulting to 100, through RuntimeOperations.Delay,
/// then returns Success.
/// </summary>
public sealed class WaitTimeStepModule : RuntimeAttributeStepModule<WaitTimeStepModule.Params>
{
    public const string StepKey = "sys:delay";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // IsShouldStopAction is passed as a delegate rather than as its current value, so Delay
        // can keep checking it while it waits.
        RuntimeOperations.Delay(p.DelayMs, p.Context.IsShouldStopAction);
        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, Abstractions.IRuntimeContext context) : base(step, context)
        {
        }

        public int DelayMs => StepParamReader.ReadInputInt32(Context, Step, "delayMs", 100);
    }
}
