/*
 * Shows a file picker through the host services by way of SelectPathOperations. It shares the
 * request type and the completion path with the folder picker module.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

public sealed class SelectFileStepModule : RuntimeOperationStepModule<SelectFileStepModule.Params>
{
    public const string StepKey = "sys:selectFile";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // Without a type input the step behaves as "openFile". Only "openMultiFile", compared
        // case-insensitively (so "OPENMULTIFILE" also matches), turns on multi-select. Any other
        // value gives a single selection.
        var type = StepParamReader.ReadInputString(p.Context, p.Step, "type") ?? "openFile";
        // IsFolder is false here. The three Include flags follow the declared outputs isCancelled,
        // path and pathList, and the host services are passed along with the request.
        var result = SelectPathOperations.Execute(new SelectPathRequest
        {
            IsFolder = false,
            Title = StepParamReader.ReadInputString(p.Context, p.Step, "title"),
            InitialDirectory = StepParamReader.ReadInputString(p.Context, p.Step, "initDir"),
            Filter = StepParamReader.ReadInputString(p.Context, p.Step, "filter"),
            MultiSelect = type.Equals("openMultiFile", StringComparison.OrdinalIgnoreCase),
            IncludeCancelled = p.Step.OutputParams.ContainsKey("isCancelled"),
            IncludePath = p.Step.OutputParams.ContainsKey("path"),
            IncludePathList = p.Step.OutputParams.ContainsKey("pathList")
        }, p.Context.HostServices);
        return Complete(p, result, "选择文件失败。");
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }
    }
}
