/*
 * Shows a message box through the host services and publishes what the user chose. The message,
 * operation, title, buttons and icon inputs go to UiOperations.ShowMessageBox, and the dictionary
 * it returns supplies the result and okOrYes outputs. Any exception thrown while showing the box
 * or writing those outputs turns into a failed step.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

public sealed class MessageBoxStepModule : RuntimeAttributeStepModule<MessageBoxStepModule.Params>
{
    public const string StepKey = "sys:MsgBox";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        try
        {
            // A null message input becomes an empty string. The other options are passed as read
            // and may be null.
            var result = UiOperations.ShowMessageBox(p.Context.HostServices, StepParamReader.ReadInputString(p.Context, p.Step, "message") ?? string.Empty, new UiMessageBoxOptions
            {
                Operation = StepParamReader.ReadInputString(p.Context, p.Step, "operation"),
                Title = StepParamReader.ReadInputString(p.Context, p.Step, "title"),
                Buttons = StepParamReader.ReadInputString(p.Context, p.Step, "buttons"),
                Icon = StepParamReader.ReadInputString(p.Context, p.Step, "icon")
            });
            // Both outputs are written every time, without checking OutputParams.
            StepParamReader.WriteOutput(p.Context, p.Step, "result", result["result"]);
            StepParamReader.WriteOutput(p.Context, p.Step, "okOrYes", result["okOrYes"]);
            return StepResult.Success;
        }
        catch (Exception ex)
        {
            // The exception's own message becomes the failure text.
            return StepResult.Failed(ex.Message, ActionStopFlag.Fail);
        }
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }
    }
}
