/*
 * Runs the zip operation named by the type input. ZipOperations.ParseOperation maps the type text,
 * and ZipOperations.Execute receives a single request holding every path and option the step can
 * supply, whichever of them the chosen operation needs. The result then goes to Complete with a
 * fixed failure message.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

public sealed class ZipStepModule : RuntimeOperationStepModule<ZipStepModule.Params>
{
    public const string StepKey = "sys:zip";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        var type = StepParamReader.ReadInputString(p.Context, p.Step, "type");
        // The parsed operation and the original type text are both sent in the request.
        var operation = ZipOperations.ParseOperation(type);
        // Both the source and target fields are read on every run. keepBaseFolder defaults to
        // false and overwrite defaults to true when absent, and password may be null.
        // IncludeResultPath is true only when "resultPath" is a declared output.
        var result = ZipOperations.Execute(new ZipRequest
        {
            Operation = operation,
            OperationKey = type,
            SourcePath = StepParamReader.ReadInputString(p.Context, p.Step, "sourcePath"),
            TargetZipFile = StepParamReader.ReadInputString(p.Context, p.Step, "targetZipFile"),
            SourceZipFile = StepParamReader.ReadInputString(p.Context, p.Step, "sourceZipFile"),
            OutputPath = StepParamReader.ReadInputString(p.Context, p.Step, "outputPath"),
            Password = StepParamReader.ReadInputString(p.Context, p.Step, "password"),
            KeepBaseFolder = StepParamReader.ReadInputBoolean(p.Context, p.Step, "keepBaseFolder", false),
            Overwrite = StepParamReader.ReadInputBoolean(p.Context, p.Step, "overwrite", true),
            IncludeResultPath = p.Step.OutputParams.ContainsKey("resultPath")
        });
        return Complete(p, result, "Zip 操作失败。");
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }
    }
}
