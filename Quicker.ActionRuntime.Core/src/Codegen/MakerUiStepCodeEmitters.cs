/*
 * Emits C# statements for user-interface steps: outputting text, stopping the action, showing a
 * notification and showing a message box. Each emitter builds an options object from the step's
 * inputs, converting them with Convert.ToString or Convert.ToInt32, and where a ?? follows, that
 * fixed value is used when the conversion yields null. The text-output and message-box emitters
 * append output assignments after the UI call when those outputs are connected. The notification
 * and stop emitters emit one statement each.
 */
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Codegen;

public sealed class OutputTextStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:outputText";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        var content = StepCodegenHelper.EmitInputExpression(step, "content");
        var method = StepCodegenHelper.EmitInputExpression(step, "method");
        // UseCopyPaste is true unless method equals "input", ignoring case. A missing method falls
        // back to "paste", so "Input" gives false and null gives true. The three delays go through
        // Convert.ToInt32 with no fallback.
        var statements = new List<string>
        {
            $"ctx.Ui.OutputText(new Quicker.ActionRuntime.Abstractions.Operations.Ui.TextOutputOptions {{ Content = Convert.ToString({content}) ?? \"\", UseCopyPaste = !string.Equals(Convert.ToString({method}) ?? \"paste\", \"input\", StringComparison.OrdinalIgnoreCase), AppendReturn = {StepCodegenHelper.EmitInputBoolean(step, "appendReturn", false)}, DelayBeforePasteMs = Convert.ToInt32({StepCodegenHelper.EmitInputExpression(step, "delayBeforePaste")}), DelayAfterPasteMs = Convert.ToInt32({StepCodegenHelper.EmitInputExpression(step, "delayAfterPaste")}), DelayBetweenCharMs = Convert.ToInt32({StepCodegenHelper.EmitInputExpression(step, "delayBetweenChar")}), HideInHistory = {StepCodegenHelper.EmitInputBoolean(step, "hideInHistory", false)} }});",
        };

        var successKey = StepCodegenHelper.EmitOutputVarKey(step, "isSuccess");
        if (!string.IsNullOrEmpty(successKey))
        {
            statements.Add(StepCodegenHelper.EmitVarSetStatement(successKey, "true"));
        }

        return statements;
    }
}

public sealed class StopActionStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:stop";

    /// <summary>
    /// EmitExitCall's text is used without a terminator, so the semicolon is appended here to form
    /// a statement.
    /// </summary>
    public IReadOnlyList<string> EmitStatements(ActionStep step) =>
        new[] { StepCodegenHelper.EmitExitCall(step) + ";" };
}

public sealed class NotifyStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:notify";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        var msg = StepCodegenHelper.EmitInputExpression(step, "msg");
        var message = StepCodegenHelper.EmitInputExpression(step, "message");
        var type = StepCodegenHelper.EmitInputExpression(step, "type");
        var style = StepCodegenHelper.EmitInputExpression(step, "style");
        var maxLines = StepCodegenHelper.EmitInputExpression(step, "maxLines");
        var clickAction = StepCodegenHelper.EmitInputExpression(step, "clickAction");

        // msg is tried before message, so the second input is used only when converting msg yields
        // null. Type and Style fall back to "Info" and "Default".
        return new[]
        {
            $"ctx.Ui.Notify(new Quicker.ActionRuntime.Abstractions.Operations.Ui.NotificationOptions {{ Message = Convert.ToString({msg}) ?? Convert.ToString({message}) ?? \"\", Type = Convert.ToString({type}) ?? \"Info\", Style = Convert.ToString({style}) ?? \"Default\", MaxLines = Convert.ToInt32({maxLines}), ClickAction = Convert.ToString({clickAction}) }});",
        };
    }
}

public sealed class MessageBoxStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:MsgBox";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        var message = StepCodegenHelper.EmitInputExpression(step, "message");
        var title = StepCodegenHelper.EmitInputExpression(step, "title");
        var buttons = StepCodegenHelper.EmitInputExpression(step, "buttons");
        var icon = StepCodegenHelper.EmitInputExpression(step, "icon");

        // The result is held in the local __msgBox so that the later output assignments can read
        // Result and OkOrYes from it. Those statements must stay after this declaration.
        var statements = new List<string>
        {
            $"var __msgBox = ctx.Ui.MessageBox(new Quicker.ActionRuntime.Abstractions.Operations.Ui.MessageBoxOptions {{ Message = Convert.ToString({message}) ?? \"\", Title = Convert.ToString({title}) ?? \"Quicker\", Buttons = Convert.ToString({buttons}) ?? \"OK\", Icon = Convert.ToString({icon}) ?? \"Information\" }});",
        };

        var resultKey = StepCodegenHelper.EmitOutputVarKey(step, "result");
        if (!string.IsNullOrEmpty(resultKey))
        {
            statements.Add(StepCodegenHelper.EmitVarSetStatement(resultKey, "__msgBox.Result"));
        }

        var okOrYesKey = StepCodegenHelper.EmitOutputVarKey(step, "okOrYes");
        if (!string.IsNullOrEmpty(okOrYesKey))
        {
            statements.Add(StepCodegenHelper.EmitVarSetStatement(okOrYesKey, "__msgBox.OkOrYes"));
        }

        return statements;
    }
}
