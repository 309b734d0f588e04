/*
 * Replaces text in the "input" through the context's text reader: one old/new pair ("single") or
 * the lines of "batchReplaceData" ("batch"), as plain text or as a regular expression, and writes
 * the result to "output". Bad batch data or a bad pattern fails the step.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Text;

namespace Quicker.ActionRuntime.Core.Modules.Text;

public sealed class StringReplaceStepModule : RuntimeAttributeStepModule<StringReplaceStepModule.Params>
{
    public const string StepKey = "sys:strReplace";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        var output = p.Context.Text.Replace(StepParamReader.ReadInputString(p.Context, p.Step, "input") ?? string.Empty, new StringReplaceOptions
        {
            Mode = StepParamReader.ReadInputString(p.Context, p.Step, "type") ?? "single",
            Old = StepParamReader.ReadInputString(p.Context, p.Step, "old") ?? string.Empty,
            New = StepParamReader.ReadInputString(p.Context, p.Step, "new") ?? string.Empty,
            BatchReplaceData = StepParamReader.ReadInputString(p.Context, p.Step, "batchReplaceData"),
            EscapeOld = StepParamReader.ReadInputBoolean(p.Context, p.Step, "escapeOld"),
            ReplaceEscapes = StepParamReader.ReadInputBoolean(p.Context, p.Step, "replaceEscapes"),
            UseRegex = StepParamReader.ReadInputBoolean(p.Context, p.Step, "useRegex"),
            IgnoreCase = StepParamReader.ReadInputBoolean(p.Context, p.Step, "ignoreCase"),
            SingleLine = StepParamReader.ReadInputBoolean(p.Context, p.Step, "singleLine"),
            MultiLine = StepParamReader.ReadInputBoolean(p.Context, p.Step, "multiLine")
        });
        StepParamReader.WriteOutput(p.Context, p.Step, "output", output);
        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context)
        {
        }
    }
}
