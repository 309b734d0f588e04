/*
 * Step that formats the formatString input with up to five positional arguments, p0 to p4, writes
 * the text to output, and returns success whenever formatting does not throw.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Modules.Text;

public sealed class FormatStringStepModule : RuntimeAttributeStepModule<FormatStringStepModule.Params>
{
    public const string StepKey = "sys:formatString";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // A missing format string falls back to "{0}", which refers only to the first argument.
        string formatString = StepParamReader.ReadInputString(p.Context, p.Step, "formatString") ?? "{0}";
        object p0 = StepParamReader.ReadInput(p.Context, p.Step, "p0");
        object p1 = StepParamReader.ReadInput(p.Context, p.Step, "p1");
        object p2 = StepParamReader.ReadInput(p.Context, p.Step, "p2");
        object p3 = StepParamReader.ReadInput(p.Context, p.Step, "p3");
        object p4 = StepParamReader.ReadInput(p.Context, p.Step, "p4");

        // All five slots are always passed, unset ones included, so placeholders up to {4} have an
        // argument; any exception from Format is not caught here.
        string output = Operations.TextOperations.Format(formatString, new[] { p0, p1, p2, p3, p4 });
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
