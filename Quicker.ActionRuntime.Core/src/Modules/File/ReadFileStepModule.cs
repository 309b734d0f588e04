/*
 * Reads the text file at the expanded "path" input in the "encoding" given (UTF-8 by default)
 * through the context's file reader and writes the text to "txt". A missing file fails the step.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Modules.File;

public sealed class ReadFileStepModule : RuntimeAttributeStepModule<ReadFileStepModule.Params>
{
    public const string StepKey = "sys:readFile";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        var text = p.Context.File.ReadText(
            RuntimePaths.ExpandPath(StepParamReader.ReadInputString(p.Context, p.Step, "path") ?? string.Empty),
            StepParamReader.ReadInputString(p.Context, p.Step, "encoding"));
        StepParamReader.WriteOutput(p.Context, p.Step, "txt", text);
        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context)
        {
        }
    }
}
