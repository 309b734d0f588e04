/*
 * Shows a folder picker by sending SelectPathOperations a request with IsFolder set, reusing the
 * request and result handling of the file picker.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

public sealed class SelectFolderStepModule : RuntimeOperationStepModule<SelectFolderStepModule.Params>
{
    public const string StepKey = "sys:selectFolder";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // Filter and MultiSelect are not set, so they keep the request's defaults. Title and
        // initDir may be null. isCancelled, path and pathList are requested only when the step
        // declares them.
        var result = SelectPathOperations.Execute(new SelectPathRequest
        {
            IsFolder = true,
            Title = StepParamReader.ReadInputString(p.Context, p.Step, "title"),
            InitialDirectory = StepParamReader.ReadInputString(p.Context, p.Step, "initDir"),
            IncludeCancelled = p.Step.OutputParams.ContainsKey("isCancelled"),
            IncludePath = p.Step.OutputParams.ContainsKey("path"),
            IncludePathList = p.Step.OutputParams.ContainsKey("pathList")
        }, p.Context.HostServices);
        return Complete(p, result, "选择文件夹失败。");
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }
    }
}
