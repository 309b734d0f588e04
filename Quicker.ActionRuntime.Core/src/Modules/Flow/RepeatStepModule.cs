/*
 * Runs the child steps "count" times (-1 repeats until a break or stop) through the context's
 * Flow.Repeat, which numbers the passes from "startIndex", waits "repeatDelayMs" between them and
 * ends the loop through LoopControlHelper.ShouldExitLoop after each pass. Before each pass the
 * "stopCondition" input, when given, is checked and ends the loop, and the current index is
 * written to the "count" output.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Modules.Flow;

public sealed class RepeatStepModule : RuntimeAttributeStepModule<RepeatStepModule.Params>
{
    public const string StepKey = "sys:repeat";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // As on the compiled path, a loop without children does nothing.
        if (p.ChildSteps.Count == 0)
        {
            return StepResult.Success;
        }

        foreach (var index in p.Context.Flow.Repeat(p.Count, p.StartIndex, p.RepeatDelayMs))
        {
            if (p.HasStopCondition && StepParamReader.ReadConditionBoolean(p.Context, p.Step, "stopCondition"))
            {
                break;
            }

            p.SetCount(index);
            p.Context.RunChildSteps(p.ChildSteps);
        }

        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context)
        {
        }

        public long Count => StepParamReader.ReadInputInt64(Context, Step, "count", 1);
        public long StartIndex => StepParamReader.ReadInputInt64(Context, Step, "startIndex", 0);
        public int RepeatDelayMs => StepParamReader.ReadInputInt32(Context, Step, "repeatDelayMs", 0);
        public bool HasStopCondition => Step.InputParams.ContainsKey("stopCondition");
        public IList<ActionStep> ChildSteps => Step.IfSteps ?? new List<ActionStep>();
        public void SetCount(long value) => StepParamReader.WriteOutput(Context, Step, "count", value);
    }
}
