/*
 * Splits the "data" text through the context's text reader by the "separator" input (default ","),
 * optionally unescaping it or taking one separator per line, and writes the list to "output".
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Text;

namespace Quicker.ActionRuntime.Core.Modules.Text;

public sealed class SplitStringStepModule : RuntimeAttributeStepModule<SplitStringStepModule.Params>
{
    public const string StepKey = "sys:splitString";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        var list = p.Context.Text.Split(StepParamReader.ReadInputString(p.Context, p.Step, "data") ?? string.Empty, new SplitStringOptions
        {
            Separator = StepParamReader.ReadInputString(p.Context, p.Step, "separator") ?? ",",
            EscapeSeparator = StepParamReader.ReadInputBoolean(p.Context, p.Step, "escapeSeparator"),
            MultiSeparator = StepParamReader.ReadInputBoolean(p.Context, p.Step, "multiSeparator"),
            RemoveEmpty = StepParamReader.ReadInputBoolean(p.Context, p.Step, "removeEmpty", true)
        });
        StepParamReader.WriteOutput(p.Context, p.Step, "output", list);
        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context)
        {
        }
    }
}
