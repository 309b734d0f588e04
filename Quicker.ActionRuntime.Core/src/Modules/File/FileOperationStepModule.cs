/*
 * Runs the file operation named by the "type" input (copy, move, rename, delete, create, make a
 * folder, list files or folders) on the expanded "path" and "dstPath" through the context's file
 * reader, writes isSuccess and the listed "files" through FileOperationOutputRuntime, and fails the
 * step with the operation's message when it did not succeed.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.File;
using Quicker.ActionRuntime.Core.Codegen;

namespace Quicker.ActionRuntime.Core.Modules.File;

public sealed class FileOperationStepModule : RuntimeAttributeStepModule<FileOperationStepModule.Params>
{
    public const string StepKey = "sys:fileOperation";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        var result = p.Context.File.Operate(new FileOperationOptions
        {
            OperationType = StepParamReader.ReadInputString(p.Context, p.Step, "type") ?? string.Empty,
            Path = RuntimePaths.ExpandPath(StepParamReader.ReadInputString(p.Context, p.Step, "path") ?? string.Empty),
            DestinationPath = RuntimePaths.ExpandPath(StepParamReader.ReadInputString(p.Context, p.Step, "dstPath") ?? string.Empty),
            Overwrite = StepParamReader.ReadInputBoolean(p.Context, p.Step, "overwrite"),
            SearchPattern = StepParamReader.ReadInputString(p.Context, p.Step, "searchPattern"),
            IncludeSubdirectories = StepParamReader.ReadInputBoolean(p.Context, p.Step, "isAll")
        });
        FileOperationOutputRuntime.WriteConnectedOutputs(p.Context, p.Step, result);
        return result.IsSuccess ? StepResult.Success : StepResult.Failed(result.ErrorMessage ?? "文件操作失败。");
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context)
        {
        }
    }
}
