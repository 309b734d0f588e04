/*
 * Writes a new path in the temp folder with the "ext" extension (".txt" by default) to "filePath";
 * the file itself is not created.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Modules.File;

public sealed class GenerateTempFileStepModule : RuntimeAttributeStepModule<GenerateTempFileStepModule.Params>
{
    public const string StepKey = "sys:GenTempFilePath";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        StepParamReader.WriteOutput(p.Context, p.Step, "filePath", p.Context.File.CreateTempPath(StepParamReader.ReadInputString(p.Context, p.Step, "ext")));
        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context)
        {
        }
    }
}
