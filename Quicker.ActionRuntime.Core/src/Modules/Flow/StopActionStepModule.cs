/*
 * Ends the action the way the compiled path's ctx.Exit call does: the return value, the error
 * flag, an optional message for the host and the stop method ("default" or "forcestop") are read
 * from the inputs and handed to the context's Exit.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Flow;

namespace Quicker.ActionRuntime.Core.Modules.Flow;

public sealed class StopActionStepModule : RuntimeAttributeStepModule<StopActionStepModule.Params>
{
    public const string StepKey = "sys:stop";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        p.Context.Exit(new StopActionOptions
        {
            ReturnValue = StepParamReader.ReadInputString(p.Context, p.Step, "return") ?? string.Empty,
            ReturnError = StepParamReader.ReadInputBoolean(p.Context, p.Step, "isError"),
            ShowMessage = StepParamReader.ReadInputString(p.Context, p.Step, "showMessage"),
            Method = StepParamReader.ReadInputString(p.Context, p.Step, "method") ?? "default"
        });
        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context)
        {
        }
    }
}
