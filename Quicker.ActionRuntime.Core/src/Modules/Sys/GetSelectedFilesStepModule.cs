/*
 * Reads the selected files for a step, taking the selection source from the "operation" input and
 * defaulting to "getSelection". A "setSelection" request is refused before any work is done. Every
 * other source is sent to GetSelectedFilesOperations with the context's host services. Writing the
 * outputs and handling failure are left to the base class's Complete.
 */
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

public sealed class GetSelectedFilesStepModule : RuntimeOperationStepModule<GetSelectedFilesStepModule.Params>
{
    public const string StepKey = "sys:getSelectedFiles";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        var operation = StepParamReader.ReadInputString(p.Context, p.Step, "operation") ?? "getSelection";
        // The comparison ignores case, so "SetSelection" is refused too; no outputs are written on
        // this path.
        if (operation.Equals("setSelection", StringComparison.OrdinalIgnoreCase))
        {
            return StepResult.Failed("setSelection 需要 Quicker 桌面 UI，ActionRuntime 不支持。");
        }
        var result = GetSelectedFilesOperations.Execute(new Abstractions.Operations.Core.GetSelectedFilesRequest
        {
            Source = operation,
            IncludeFileList = p.Step.OutputParams.ContainsKey("files") ||
                              p.Step.OutputParams.ContainsKey("firstFile") ||
                              p.Step.OutputParams.ContainsKey("fileNames") ||
                              p.Step.OutputParams.ContainsKey("firstFileName") ||
                              p.Step.OutputParams.ContainsKey("fileCount")
        }, p.Context.HostServices);
        return Complete(p, result, "获取选中文件失败。");
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, Abstractions.IRuntimeContext context) : base(step, context)
        {
        }
    }
}
