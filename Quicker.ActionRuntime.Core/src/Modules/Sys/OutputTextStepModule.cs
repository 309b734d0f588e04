/*
 * Sends the "content" text to the foreground window through the context's UI reader, by pasting
 * unless "method" is "input", with the delays, trailing return and history options the inputs give.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Ui;

namespace Quicker.ActionRuntime.Core.Modules.Sys;

public sealed class OutputTextStepModule : RuntimeAttributeStepModule<OutputTextStepModule.Params>
{
    public const string StepKey = "sys:outputText";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // Absent content becomes an empty string; typing is used only when method is "input" in
        // any letter case, while an absent method defaults to "paste" and any other value also
        // keeps copy-paste. The delays are passed as read.
        p.Context.Ui.OutputText(new TextOutputOptions
        {
            Content = StepParamReader.ReadInputString(p.Context, p.Step, "content") ?? string.Empty,
            UseCopyPaste = !string.Equals(StepParamReader.ReadInputString(p.Context, p.Step, "method") ?? "paste", "input", StringComparison.OrdinalIgnoreCase),
            AppendReturn = StepParamReader.ReadInputBoolean(p.Context, p.Step, "appendReturn"),
            DelayBeforePasteMs = StepParamReader.ReadInputInt32(p.Context, p.Step, "delayBeforePaste"),
            DelayAfterPasteMs = StepParamReader.ReadInputInt32(p.Context, p.Step, "delayAfterPaste"),
            DelayBetweenCharMs = StepParamReader.ReadInputInt32(p.Context, p.Step, "delayBetweenChar"),
            HideInHistory = StepParamReader.ReadInputBoolean(p.Context, p.Step, "hideInHistory")
        });
        // The step succeeds whenever OutputText returns; it reports no result of its own.
        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        /// <summary>
        /// No typed inputs; ExecuteInternal reads each value from the step directly.
        /// </summary>
        public Params(ActionStep step, IRuntimeContext context) : base(step, context) { }
    }
}
