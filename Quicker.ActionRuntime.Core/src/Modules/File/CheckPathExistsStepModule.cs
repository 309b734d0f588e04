/*
 * Checks the expanded "path" input through the context's file reader and writes the connected
 * outputs of CheckPathOutputCatalog (isExists, isFile, isFolder, sizes, times, attributes) through
 * CheckPathOutputRuntime. Folder statistics are gathered only when fileCount or totalLength is an
 * output.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.File;
using Quicker.ActionRuntime.Core.Codegen;

namespace Quicker.ActionRuntime.Core.Modules.File;

public sealed class CheckPathExistsStepModule : RuntimeAttributeStepModule<CheckPathExistsStepModule.Params>
{
    public const string StepKey = "sys:checkPathExists";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        var result = p.Context.File.CheckPath(
            RuntimePaths.ExpandPath(StepParamReader.ReadInputString(p.Context, p.Step, "path") ?? string.Empty),
            new PathCheckOptions
            {
                IncludeDirectoryStats = p.Step.OutputParams.ContainsKey("fileCount") || p.Step.OutputParams.ContainsKey("totalLength")
            });
        CheckPathOutputRuntime.WriteConnectedOutputs(p.Context, p.Step, result);
        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context)
        {
        }
    }
}
