/*
 * Recognises narrow shapes of repeat, each and if steps and writes each one as a single statement
 * or ctx.flow call instead of a general loop or branch. Each Try method emits nothing and returns
 * false when its pattern does not match, so callers can try the next lowering. On a match it emits
 * the code, and an output variable found in ExportKeys is also added as an export. A literal input
 * has no VarKey and a non-blank value that does not start with $= or $$.
 */
using System.Collections.Generic;
using System.Linq;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.ScriptCompiler;

internal static class FlowControlLowering
{
    /// <summary>
    /// Matches only a sys:assign step with a non-blank output variable and a literal input. A
    /// variable binding, a blank value or a $= / $$ prefixed value makes it return false with empty
    /// outputs.
    /// </summary>
    internal static bool TryReadLiteralAssign(ActionStep step, out string outputVar, out string literalJs)
    {
        outputVar = string.Empty;
        literalJs = string.Empty;
        if (!string.Equals(step.StepRunnerKey, "sys:assign", System.StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (!step.OutputParams.TryGetValue("output", out var output) || string.IsNullOrWhiteSpace(output))
        {
            return false;
        }

        if (!step.InputParams.TryGetValue("input", out var input))
        {
            return false;
        }

        if (!string.IsNullOrWhiteSpace(input.VarKey)
            || string.IsNullOrWhiteSpace(input.Value)
            || input.Value.StartsWith("$=", System.StringComparison.Ordinal)
            || input.Value.StartsWith("$$", System.StringComparison.Ordinal))
        {
            return false;
        }

        outputVar = output;
        literalJs = StepLoweringRegistry.ToJsLiteral(input.Value, numeric: true);
        return true;
    }

    /// <summary>
    /// Takes the literal message from msg, and from message only when msg is missing or not
    /// literal.
    /// </summary>
    internal static bool TryReadLiteralNotify(ActionStep step, out string literalJs)
    {
        literalJs = string.Empty;
        if (!string.Equals(step.StepRunnerKey, "sys:notify", System.StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        if (TryReadLiteralParam(step, "msg", out literalJs)
            || TryReadLiteralParam(step, "message", out literalJs))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// True when the body reads the loop item. That is either a variable literally named item, or
    /// the variable the each step writes its item into, compared ignoring case. For example, with
    /// output item = cur, a body reading CUR matches.
    /// </summary>
    internal static bool UsesEachItemVariable(ActionStep eachStep, string? dataVarKey)
    {
        if (string.Equals(dataVarKey, "item", System.StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return eachStep.OutputParams.TryGetValue("item", out var itemVar)
            && string.Equals(dataVarKey, itemVar, System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// An if whose then and else branches each hold exactly one literal assignment to the same
    /// variable (ignoring case) becomes one line, ctx.vars.x = cond ? thenValue : elseValue.
    /// </summary>
    internal static bool TryLowerIfAsTernaryAssign(ActionStep step, CompileContext context)
    {
        var elseSteps = step.ElseSteps ?? new List<ActionStep>();
        if (elseSteps.Count == 0)
        {
            return false;
        }

        var thenSteps = step.IfSteps ?? new List<ActionStep>();
        if (thenSteps.Count != 1 || elseSteps.Count != 1)
        {
            return false;
        }

        if (!TryReadLiteralAssign(thenSteps[0], out var thenVar, out var thenValue)
            || !TryReadLiteralAssign(elseSteps[0], out var elseVar, out var elseValue)
            || !string.Equals(thenVar, elseVar, System.StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var conditionJs = StepLoweringRegistry.EmitBooleanInputStatic(step, "condition", "false");
        context.Assign(thenVar, $"{conditionJs} ? {thenValue} : {elseValue}");
        return true;
    }

    /// <summary>
    /// An if whose then branch is a single literal assignment becomes the one line if (cond)
    /// ctx.vars.x = value;. The export is added by hand because context.Assign would write the
    /// assignment unconditionally.
    /// </summary>
    internal static bool TryLowerSimpleIfAsGuardAssign(ActionStep step, CompileContext context)
    {
        var ifSteps = step.IfSteps ?? new List<ActionStep>();
        if (ifSteps.Count != 1 || !TryReadLiteralAssign(ifSteps[0], out var outputVar, out var value))
        {
            return false;
        }

        var conditionJs = StepLoweringRegistry.EmitBooleanInputStatic(step, "condition", "false");
        var jsName = ToJsIdentifier(outputVar);
        context.Emit($"if ({conditionJs}) ctx.vars.{jsName} = {value};");
        if (context.ExportKeys.Contains(outputVar))
        {
            context.Emitter.Export($"{jsName}: ctx.vars.{jsName}");
        }

        return true;
    }

    /// <summary>
    /// The loop itself is checked first: a literal count, no stopCondition and no delay. The body
    /// patterns are then tried in order (notify, delay, literal assign, numeric compute), and the
    /// first match wins.
    /// </summary>
    internal static bool TryLowerRepeatAsNative(ActionStep step, CompileContext context, string countLiteral, string repeatDelayMs)
    {
        if (!CanLowerRepeatAsNative(step, countLiteral, repeatDelayMs))
        {
            return false;
        }

        if (TryLowerRepeatAsNativeNotify(step, context, countLiteral)
            || TryLowerRepeatAsNativeDelay(step, context, countLiteral)
            || TryLowerRepeatAsNativeAssign(step, context, countLiteral)
            || TryLowerRepeatAsNativeCompute(step, context, countLiteral))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the only step in IfSteps, looking through one sys:group that itself holds exactly
    /// one step. Any other count, in the step or in the group, gives null.
    /// </summary>
    internal static ActionStep? TryUnwrapSingleBodyStep(ActionStep step)
    {
        var ifSteps = step.IfSteps ?? new List<ActionStep>();
        if (ifSteps.Count != 1)
        {
            return null;
        }

        var body = ifSteps[0];
        if (string.Equals(body.StepRunnerKey, "sys:group", System.StringComparison.OrdinalIgnoreCase))
        {
            var grouped = body.IfSteps ?? new List<ActionStep>();
            return grouped.Count == 1 ? grouped[0] : null;
        }

        return body;
    }

    /// <summary>
    /// An assign body is tried before a string-process body, and both require the body to read the
    /// loop item.
    /// </summary>
    internal static bool TryLowerEachAsNativeFromInput(ActionStep step, CompileContext context, string inputJs)
    {
        return TryLowerEachAsNativeAssignFromInput(step, context, inputJs)
            || TryLowerEachAsNativeStringProcessFromInput(step, context, inputJs);
    }

    /// <summary>
    /// A count of -1 or null is rejected. Any stopCondition input, even an empty one, blocks native
    /// lowering. The delay must be 0 or null so that no pause between rounds is dropped.
    /// </summary>
    private static bool CanLowerRepeatAsNative(ActionStep step, string countLiteral, string repeatDelayMs)
    {
        if (countLiteral == "-1" || countLiteral == "null")
        {
            return false;
        }

        if (step.InputParams.ContainsKey("stopCondition"))
        {
            return false;
        }

        return repeatDelayMs == "0" || repeatDelayMs == "null";
    }

    private static bool TryLowerRepeatAsNativeNotify(ActionStep step, CompileContext context, string countLiteral)
    {
        var body = TryUnwrapSingleBodyStep(step);
        if (body is null || !TryReadLiteralNotify(body, out var msgLiteral))
        {
            return false;
        }

        context.Emit($"ctx.flow.timesNotify({countLiteral}, {msgLiteral});");
        WriteRepeatCountOutput(step, context, countLiteral);
        return true;
    }

    private static bool TryLowerRepeatAsNativeDelay(ActionStep step, CompileContext context, string countLiteral)
    {
        var body = TryUnwrapSingleBodyStep(step);
        if (body is null || !string.Equals(body.StepRunnerKey, "sys:delay", System.StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // A delay body without delayMs is given 100 as the default.
        var delayJs = StepLoweringRegistry.EmitInputStatic(body, "delayMs", "100", numeric: true);
        context.Emit($"ctx.flow.timesDelay({countLiteral}, {delayJs});");
        WriteRepeatCountOutput(step, context, countLiteral);
        return true;
    }

    private static bool TryLowerRepeatAsNativeAssign(ActionStep step, CompileContext context, string countLiteral)
    {
        var body = TryUnwrapSingleBodyStep(step);
        if (body is null || !TryReadLiteralAssign(body, out var outputVar, out var valueJs))
        {
            return false;
        }

        // The variable is passed by name as quoted text, so timesAssign writes it itself; for that
        // reason the export entry is added here by hand.
        context.Emit($"ctx.flow.timesAssign({countLiteral}, '{EscapeJsSingleQuoted(outputVar)}', {valueJs});");
        if (context.ExportKeys.Contains(outputVar))
        {
            context.Emitter.Export($"{ToJsIdentifier(outputVar)}: ctx.vars.{ToJsIdentifier(outputVar)}");
        }

        WriteRepeatCountOutput(step, context, countLiteral);
        return true;
    }

    private static bool TryLowerRepeatAsNativeCompute(ActionStep step, CompileContext context, string countLiteral)
    {
        var body = TryUnwrapSingleBodyStep(step);
        if (body is null
            || !string.Equals(body.StepRunnerKey, "sys:compute", System.StringComparison.OrdinalIgnoreCase)
            || !TryGetOutputVar(body, "output", out var outputVar)
            || !body.InputParams.TryGetValue("expression", out var expression)
            || !ExpressionLowering.TryParseRepeatNumericUpdate(expression.Value, outputVar, out var apiMethod, out var operand))
        {
            return false;
        }

        context.Emit($"ctx.flow.{apiMethod}({countLiteral}, '{EscapeJsSingleQuoted(outputVar)}', {operand});");
        if (context.ExportKeys.Contains(outputVar))
        {
            context.Emitter.Export($"{ToJsIdentifier(outputVar)}: ctx.vars.{ToJsIdentifier(outputVar)}");
        }

        WriteRepeatCountOutput(step, context, countLiteral);
        return true;
    }

    /// <summary>
    /// An each whose single body copies the loop item into a variable becomes eachAssignLast, which
    /// receives the target name as text. The each step's own item variable name is appended only
    /// when one is declared.
    /// </summary>
    private static bool TryLowerEachAsNativeAssignFromInput(ActionStep step, CompileContext context, string inputJs)
    {
        var body = TryUnwrapSingleBodyStep(step);
        if (body is null
            || !string.Equals(body.StepRunnerKey, "sys:assign", System.StringComparison.OrdinalIgnoreCase)
            || !TryGetOutputVar(body, "output", out var outputVar)
            || !body.InputParams.TryGetValue("input", out var innerInput)
            || string.IsNullOrWhiteSpace(innerInput.VarKey)
            || !UsesEachItemVariable(step, innerInput.VarKey))
        {
            return false;
        }

        var itemOutput = TryGetEachItemOutputVar(step, out var eachItemVar) ? $", '{EscapeJsSingleQuoted(eachItemVar)}'" : string.Empty;
        context.EmitFlowSideEffect(outputVar, $"ctx.flow.eachAssignLast({inputJs}, '{EscapeJsSingleQuoted(outputVar)}'{itemOutput});");
        return true;
    }

    /// <summary>
    /// Same shape for a sys:stringProcess body, whose data must be the loop item and whose method
    /// must be non-blank. The method text is passed to eachProcessInput as a JS literal.
    /// </summary>
    private static bool TryLowerEachAsNativeStringProcessFromInput(ActionStep step, CompileContext context, string inputJs)
    {
        var body = TryUnwrapSingleBodyStep(step);
        if (body is null
            || !string.Equals(body.StepRunnerKey, "sys:stringProcess", System.StringComparison.OrdinalIgnoreCase)
            || !TryGetOutputVar(body, "output", out var outputVar)
            || !body.InputParams.TryGetValue("data", out var dataParam)
            || string.IsNullOrWhiteSpace(dataParam.VarKey)
            || !UsesEachItemVariable(step, dataParam.VarKey)
            || !body.InputParams.TryGetValue("method", out var methodParam)
            || string.IsNullOrWhiteSpace(methodParam.Value))
        {
            return false;
        }

        var methodJs = StepLoweringRegistry.ToJsLiteral(methodParam.Value);
        var itemOutput = TryGetEachItemOutputVar(step, out var itemVar) ? $", '{EscapeJsSingleQuoted(itemVar)}'" : string.Empty;
        context.EmitFlowSideEffect(outputVar, $"ctx.flow.eachProcessInput({inputJs}, {methodJs}, '{EscapeJsSingleQuoted(outputVar)}'{itemOutput});");
        return true;
    }

    /// <summary>
    /// Applies the same literal rules as TryReadLiteralAssign, but calls ToJsLiteral without asking
    /// for numeric.
    /// </summary>
    private static bool TryReadLiteralParam(ActionStep step, string key, out string literalJs)
    {
        literalJs = string.Empty;
        if (!step.InputParams.TryGetValue(key, out var p))
        {
            return false;
        }

        if (!string.IsNullOrWhiteSpace(p.VarKey)
            || string.IsNullOrWhiteSpace(p.Value)
            || p.Value.StartsWith("$=", System.StringComparison.Ordinal)
            || p.Value.StartsWith("$$", System.StringComparison.Ordinal))
        {
            return false;
        }

        literalJs = StepLoweringRegistry.ToJsLiteral(p.Value);
        return true;
    }

    /// <summary>
    /// Writes the repeat step's count output, if it has one, as max(0, count - 1) + startIndex. For
    /// example, count 5 with startIndex 1 gives 4 + 1 = 5, and count 0 gives 0 + startIndex.
    /// </summary>
    private static void WriteRepeatCountOutput(ActionStep step, CompileContext context, string countLiteral)
    {
        if (!TryGetOutputVar(step, "count", out var countOutput))
        {
            return;
        }

        var startJs = StepLoweringRegistry.EmitInputStatic(step, "startIndex", "0", numeric: true);
        context.Assign(countOutput, $"Math.max(0, Number({countLiteral}) - 1) + Number({startJs})");
    }

    private static bool TryGetOutputVar(ActionStep step, string outputKey, out string variableName)
    {
        if (step.OutputParams.TryGetValue(outputKey, out var name) && !string.IsNullOrWhiteSpace(name))
        {
            variableName = name;
            return true;
        }

        variableName = string.Empty;
        return false;
    }

    private static bool TryGetEachItemOutputVar(ActionStep step, out string itemVar)
    {
        return TryGetOutputVar(step, "item", out itemVar);
    }

    private static string EscapeJsSingleQuoted(string value)
    {
        var builder = new System.Text.StringBuilder(value.Length);
        foreach (var ch in value)
        {
            switch (ch)
            {
                case '\\': builder.Append("\\\\"); break;
                case '\'': builder.Append("\\'"); break;
                case '\n': builder.Append("\\n"); break;
                case '\r': builder.Append("\\r"); break;
                case '\u2028': builder.Append("\\u2028"); break;
                case '\u2029': builder.Append("\\u2029"); break;
                default:
                    if (ch < ' ')
                    {
                        builder.Append("\\u").Append(((int)ch).ToString("x4", System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        builder.Append(ch);
                    }

                    break;
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Every character that is not a letter, digit or underscore becomes an underscore, so my-var.1
    /// becomes my_var_1. Only an empty name reaches the random var_ fallback, since any non-empty
    /// name leaves at least one character.
    /// </summary>
    private static string ToJsIdentifier(string name)
    {
        var sanitized = new string(name.Select(ch => char.IsLetterOrDigit(ch) || ch == '_' ? ch : '_').ToArray());
        return !string.IsNullOrWhiteSpace(sanitized)
            ? sanitized
            : "var_" + System.Guid.NewGuid().ToString("N")[..6];
    }
}
