using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core;

public abstract class RuntimeAttributeStepModule<TParams> : IStepModule
    where TParams : RuntimeStepParams
{
    public abstract string StepRunnerKey { get; }

    public StepResult Execute(ActionStep step, IRuntimeContext context)
    {
        var p = RuntimeStepParamsFactory.Create<TParams>(step, context);

        StepResult r;
        try
        {
            r = ExecuteInternal(p);
        }
        catch (Exception ex) when (ex is not ActionStopException)
        {
            context.Logger.Error(ex.Message);
            r = StepResult.Failed(ex.Message, ActionStopFlag.ManualStop);
        }

        p.ApplyStandardOutputs(r);

        if (!r.IsSuccess && p.StopIfFail)
        {
            var fr = r.FailReason == ActionStopFlag.None
                ? ActionStopFlag.ManualStop
                : r.FailReason;
            context.Stop(fr, r.Message ?? "步骤失败");
        }

        // With stopIfFail off the failure stays in the isSuccess/errorMessage outputs, and the
        // engines, which stop on any failed result, go on with the next step.
        return r.IsSuccess || p.StopIfFail ? r : StepResult.Success;
    }

    protected abstract StepResult ExecuteInternal(TParams p);
}
