/*
 * Emits C# statements for the text steps that split, replace, join and format strings, each
 * calling the matching ctx.Text method and storing its result in the step's output variable. Every
 * emitter here resolves the output key first and returns no statements when it is empty, so an
 * unconnected step does no work at run time. Inputs are spliced in as expressions and wrapped in
 * Convert.ToString, and where a ?? follows, that value is used when the conversion yields null.
 */
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Codegen;

public sealed class SplitStringStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:splitString";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        var output = StepCodegenHelper.EmitOutputVarKey(step, "output");
        if (string.IsNullOrEmpty(output))
        {
            return Array.Empty<string>();
        }

        var data = StepCodegenHelper.EmitInputExpression(step, "data");
        // The separator falls back to a comma, and RemoveEmpty is the only flag here whose default
        // is true.
        var separator = StepCodegenHelper.EmitInputExpression(step, "separator");
        // Doubled braces in the interpolated string come out as single braces, forming the object
        // initializer in the generated code.
        return new[]
        {
            StepCodegenHelper.EmitVarSetStatement(
                output,
                $"ctx.Text.Split(Convert.ToString({data}) ?? \"\", new Quicker.ActionRuntime.Abstractions.Operations.Text.SplitStringOptions {{ Separator = Convert.ToString({separator}) ?? \",\", EscapeSeparator = {StepCodegenHelper.EmitInputBoolean(step, "escapeSeparator", false)}, MultiSeparator = {StepCodegenHelper.EmitInputBoolean(step, "multiSeparator", false)}, RemoveEmpty = {StepCodegenHelper.EmitInputBoolean(step, "removeEmpty", true)} }})"),
        };
    }
}

public sealed class StringReplaceStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:strReplace";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        var output = StepCodegenHelper.EmitOutputVarKey(step, "output");
        if (string.IsNullOrEmpty(output))
        {
            return Array.Empty<string>();
        }

        // Mode falls back to "single". BatchReplaceData has no fallback, so the options receive
        // whatever Convert.ToString returns, null included. The five flags all default to false.
        var input = StepCodegenHelper.EmitInputExpression(step, "input");
        return new[]
        {
            StepCodegenHelper.EmitVarSetStatement(
                output,
                $"ctx.Text.Replace(Convert.ToString({input}) ?? \"\", new Quicker.ActionRuntime.Abstractions.Operations.Text.StringReplaceOptions {{ Mode = Convert.ToString({StepCodegenHelper.EmitInputExpression(step, "type")}) ?? \"single\", Old = Convert.ToString({StepCodegenHelper.EmitInputExpression(step, "old")}) ?? \"\", New = Convert.ToString({StepCodegenHelper.EmitInputExpression(step, "new")}) ?? \"\", BatchReplaceData = Convert.ToString({StepCodegenHelper.EmitInputExpression(step, "batchReplaceData")}), EscapeOld = {StepCodegenHelper.EmitInputBoolean(step, "escapeOld", false)}, ReplaceEscapes = {StepCodegenHelper.EmitInputBoolean(step, "replaceEscapes", false)}, UseRegex = {StepCodegenHelper.EmitInputBoolean(step, "useRegex", false)}, IgnoreCase = {StepCodegenHelper.EmitInputBoolean(step, "ignoreCase", false)}, SingleLine = {StepCodegenHelper.EmitInputBoolean(step, "singleLine", false)}, MultiLine = {StepCodegenHelper.EmitInputBoolean(step, "multiLine", false)} }})"),
        };
    }
}

public sealed class JoinListStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:joinList";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        var output = StepCodegenHelper.EmitOutputVarKey(step, "output");
        if (string.IsNullOrEmpty(output))
        {
            return Array.Empty<string>();
        }

        // The list expression is passed as it is, with no conversion, so ctx.Text.Join receives
        // the raw input value. The separator falls back to an empty string.
        var list = StepCodegenHelper.EmitInputExpression(step, "list");
        var separator = StepCodegenHelper.EmitInputExpression(step, "separator");
        var escapeSeparator = StepCodegenHelper.EmitInputBoolean(step, "escapeSeparator", false);
        return new[]
        {
            StepCodegenHelper.EmitVarSetStatement(output, $"ctx.Text.Join({list}, Convert.ToString({separator}) ?? \"\", {escapeSeparator})"),
        };
    }
}

public sealed class FormatStringStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:formatString";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        var output = StepCodegenHelper.EmitOutputVarKey(step, "output");
        if (string.IsNullOrEmpty(output))
        {
            return Array.Empty<string>();
        }

        var formatString = StepCodegenHelper.EmitInputExpression(step, "formatString");
        // This always passes five arguments, p0 through p4, even when some inputs are unset, so
        // placeholders {0} to {4} each have an array slot.
        var arguments = string.Join(", ", Enumerable.Range(0, 5)
            .Select(index => StepCodegenHelper.EmitInputExpression(step, $"p{index}")));

        return new[]
        {
            StepCodegenHelper.EmitVarSetStatement(
                output,
                $"ctx.Text.Format(Convert.ToString({formatString}) ?? \"{{0}}\", new object?[] {{ {arguments} }})"),
        };
    }
}
