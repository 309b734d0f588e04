/*
 * Step that only logs: it always reports success, and writes the step's note to the context logger
 * only while debugging.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Modules;

/// <summary>
/// 注释步骤模块。调试模式下把备注打印到日志。
/// </summary>
public sealed class CommentStepModule : RuntimeAttributeStepModule<CommentStepModule.Params>
{
    public const string StepKey = "sys:comment";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // A note that is null, empty or whitespace is skipped, so a blank comment step leaves no
        // log line.
        if (p.Context.IsDebugging && !string.IsNullOrWhiteSpace(p.Step.Note))
        {
            p.Context.Logger.Info("注释：" + p.Step.Note);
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
