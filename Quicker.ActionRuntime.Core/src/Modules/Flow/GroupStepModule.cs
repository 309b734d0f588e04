/*
 * Runs the child steps as one block and reports through isSuccess whether the context's stop flag
 * stayed Normal. When skipErr is set and the block ended with an Error, Exception or End stop, the
 * stop reason is stored in errorMessage and a warning is logged. The stop is then reset, so the
 * steps after the group go on running. The step itself always returns Success.
 */
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core;

namespace Quicker.ActionRuntime.Core.Modules.Flow;

public sealed class GroupStepModule : RuntimeAttributeStepModule<GroupStepModule.Params>
{
    public const string StepKey = "sys:group";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        if (p.UseMultiThread)
        {
            p.Context.Logger.Warning("多线程模式在 ActionRuntime 中尚未支持，将按单线程执行。");
        }
        if (p.ChildSteps.Count > 0)
        {
            p.Context.RunChildSteps(p.ChildSteps);
        }

        // isSuccess is computed before any reset below, so it reflects how the children ended.
        p.SetIsSuccess(p.Context.StopFlag == ActionStopFlag.Normal);
        // Only these three flags can be skipped; any other non-Normal flag stays set even with
        // skipErr.
        var skipRemainingStop = p.SkipError &&
                               p.Context.StopFlag is ActionStopFlag.Error or ActionStopFlag.Exception or ActionStopFlag.End;
        if (skipRemainingStop)
        {
            // The stop reason is captured before ResetStop is called.
            p.SetErrorMessage(p.Context.AsRuntime().StopReason);
            p.Context.Logger.Warning($"忽略停止({p.Context.StopFlag})");
            p.Context.AsRuntime().ResetStop();
        }

        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, Abstractions.IRuntimeContext context) : base(step, context)
        {
        }

        // The step writes isSuccess itself; the standard outputs only report a failed step.
        public override void ApplyStandardOutputs(StepResult result)
        {
            if (!result.IsSuccess) base.ApplyStandardOutputs(result);
        }

        public bool SkipError => StepParamReader.ReadInputBoolean(Context, Step, "skipErr");
        public bool UseMultiThread => StepParamReader.ReadInputBoolean(Context, Step, "useMultiThread");
        public IList<ActionStep> ChildSteps => Step.IfSteps ?? new List<ActionStep>();
        public void SetIsSuccess(bool value) => StepParamReader.WriteOutput(Context, Step, "isSuccess", value);
        public void SetErrorMessage(string? value) => StepParamReader.WriteOutput(Context, Step, "errorMessage", value);
    }
}
