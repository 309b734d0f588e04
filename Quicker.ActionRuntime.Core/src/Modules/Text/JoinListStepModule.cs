/*
 * Step that joins the list input into one string using the separator input, optionally escaping
 * separators, and writes the string to output.
 */
using System.IO;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Modules.Text;

public sealed class JoinListStepModule : RuntimeAttributeStepModule<JoinListStepModule.Params>
{
    public const string StepKey = "sys:joinList";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // The list is read outside the try block, so a failure while reading it does not become a
        // failed step result.
        object list = StepParamReader.ReadInput(p.Context, p.Step, "list");
        try
        {
            string separator = StepParamReader.ReadInputString(p.Context, p.Step, "separator") ?? string.Empty;
            bool escapeSeparator = StepParamReader.ReadInputBoolean(p.Context, p.Step, "escapeSeparator", false);
            string value = Operations.TextOperations.Join(list, separator, escapeSeparator);
            StepParamReader.WriteOutput(p.Context, p.Step, "output", value);
            return StepResult.Success;
        }
        catch (InvalidDataException ex)
        {
            return StepResult.Failed(ex.Message);
        }
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context)
        {
        }
    }
}
