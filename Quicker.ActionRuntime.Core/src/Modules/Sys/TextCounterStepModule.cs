/*
 * Counts lines and characters in the content input through TextCounterOperations, then passes the
 * result and a fixed failure message to Complete.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

public sealed class TextCounterStepModule : RuntimeOperationStepModule<TextCounterStepModule.Params>
{
    public const string StepKey = "sys:textCounter";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // Each Include flag is true only when OutputParams contains the exact key shown, including
        // "visableChar". A step that declares only "line" therefore asks for that one statistic.
        // Content may be null and is passed on unchanged.
        var result = TextCounterOperations.Execute(new TextCounterRequest
        {
            Content = StepParamReader.ReadInputString(p.Context, p.Step, "content"),
            IncludeLine = p.Step.OutputParams.ContainsKey("line"),
            IncludeChar = p.Step.OutputParams.ContainsKey("char"),
            IncludeVisibleChar = p.Step.OutputParams.ContainsKey("visableChar"),
            IncludeCnChar = p.Step.OutputParams.ContainsKey("cnChar")
        });
        return Complete(p, result, "文本统计失败。");
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }
    }
}
