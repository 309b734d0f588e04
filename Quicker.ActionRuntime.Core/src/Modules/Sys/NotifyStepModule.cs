/*
 * Shows a notification through the host services: ExecuteInternal reads the message and the
 * display options from the step's inputs, passes them to UiOperations.Notify and then reports
 * success.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

public sealed class NotifyStepModule : RuntimeAttributeStepModule<NotifyStepModule.Params>
{
    public const string StepKey = "sys:notify";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // The "msg" input takes priority over "message". If neither input yields a string, the
        // notification is sent with an empty message instead of failing.
        var message = StepParamReader.ReadInputString(p.Context, p.Step, "msg")
            ?? StepParamReader.ReadInputString(p.Context, p.Step, "message")
            ?? string.Empty;
        // maxLines falls back to 0 when the input is absent. There is no try/catch here, so an
        // exception from Notify leaves the step instead of becoming a failed result.
        UiOperations.Notify(p.Context.HostServices, message, new NotifyOptions
        {
            Type = StepParamReader.ReadInputString(p.Context, p.Step, "type"),
            Style = StepParamReader.ReadInputString(p.Context, p.Step, "style"),
            MaxLines = StepParamReader.ReadInputInt32(p.Context, p.Step, "maxLines", 0),
            ClickAction = StepParamReader.ReadInputString(p.Context, p.Step, "clickAction")
        });
        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }
    }
}
