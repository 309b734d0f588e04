/*
 * Shows a text prompt through the host services and stores the answer in "output", with isSuccess
 * set to whether anything was entered.
 */
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

public sealed class UserInputStepModule : RuntimeAttributeStepModule<UserInputStepModule.Params>
{
    public const string StepKey = "sys:userInput";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // "message" takes priority, then "prompt", then an empty string, so Prompt is never given
        // a null message.
        var message = StepParamReader.ReadInputString(p.Context, p.Step, "message") ??
                      StepParamReader.ReadInputString(p.Context, p.Step, "prompt") ??
                      string.Empty;
        var defaultValue = StepParamReader.ReadInputString(p.Context, p.Step, "defaultValue");
        var title = StepParamReader.ReadInputString(p.Context, p.Step, "title");
        var output = UiOperations.Prompt(p.Context.HostServices, message,
            new Abstractions.Operations.Core.PromptOptions { DefaultValue = defaultValue, Title = title });
        StepParamReader.WriteOutput(p.Context, p.Step, "output", output);
        // A null or empty answer only sets isSuccess to false; the step still returns Success, so
        // the action goes on after a blank entry.
        StepParamReader.WriteOutput(p.Context, p.Step, "isSuccess", !string.IsNullOrEmpty(output));
        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, Abstractions.IRuntimeContext context) : base(step, context)
        {
        }
    }
}
