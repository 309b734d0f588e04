/*
 * Opens a URL, optionally in a named browser or a given executable. It builds an OpenUrlRequest
 * from the step inputs and hands the operation result to the base class's Complete along with a
 * fixed failure message.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

public sealed class OpenUrlStepModule : RuntimeOperationStepModule<OpenUrlStepModule.Params>
{
    public const string StepKey = "sys:openUrl";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // A missing url input becomes an empty string. IncludeSuccess is true only when the step
        // declares an "isSuccess" output.
        var result = OpenUrlOperations.Execute(new OpenUrlRequest
        {
            Url = StepParamReader.ReadInputString(p.Context, p.Step, "url") ?? string.Empty,
            Browser = StepParamReader.ReadInputString(p.Context, p.Step, "browser"),
            ExePath = StepParamReader.ReadInputString(p.Context, p.Step, "exePath"),
            IncludeSuccess = p.Step.OutputParams.ContainsKey("isSuccess")
        });
        return Complete(p, result, "打开网址失败。");
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }
    }
}
