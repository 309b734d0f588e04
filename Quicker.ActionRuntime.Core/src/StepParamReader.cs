/*
 * Reads a step's input parameters as typed values and writes its outputs to runtime variables. The
 * general and typed readers resolve through ResolveParamValue, which prefers a bound variable,
 * then handles the "$=" expression and "$$" interpolation prefixes, and otherwise returns the
 * literal text. The converters then map the resolved object to bool or long. The condition,
 * literal and expression-text readers look at the parameter themselves instead.
 */
using System.Globalization;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
namespace Quicker.ActionRuntime.Core;

internal static class StepParamReader
{
    public static object? ReadInput(IRuntimeContext context, ActionStep step, string key)
    {
        // A missing key and a null parameter both give null, which the typed readers turn into
        // their default.
        if (!step.InputParams.TryGetValue(key, out var param) || param == null)
        {
            return null;
        }

        return ResolveParamValue(context, param);
    }

    public static string ReadInputString(IRuntimeContext context, ActionStep step, string key)
    {
        return ReadInput(context, step, key)?.ToString();
    }

    /// <summary>
    /// Returns param text without resolving <c>{var}</c> / env placeholders.
    /// Callers that need env lookups (e.g. <c>$ENV$</c>) must receive resolved values via adapters, not here.
    /// </summary>
    public static string? ReadLiteralInputString(ActionStep step, string key)
    {
        if (!step.InputParams.TryGetValue(key, out var param) || param == null)
        {
            return null;
        }

        return param.Value;
    }

    /// <summary>
    /// An expression's text: the literal value, or for a variable-bound input the variable's text, as
    /// on the compiled path.
    /// </summary>
    public static string? ReadExpressionText(IRuntimeContext context, ActionStep step, string key)
    {
        // A non-blank VarKey wins over the literal, and the variable is turned into text with
        // Convert.ToString. Otherwise the raw Value is returned without placeholder resolution.
        return step.InputParams.TryGetValue(key, out var param) && !string.IsNullOrWhiteSpace(param?.VarKey)
            ? Convert.ToString(context.GetVar(param.VarKey))
            : ReadLiteralInputString(step, key);
    }

    public static bool ReadInputBoolean(IRuntimeContext context, ActionStep step, string key, bool defaultValue = false)
    {
        var value = ReadInput(context, step, key);
        if (value == null)
        {
            return defaultValue;
        }

        return ConvertToBoolean(value);
    }

    /// <summary>
    /// 条件步骤 `if` 的判定：变量引用（VarKey）按 Bool 求值；`$=` 按表达式求值；其它字面量 true/false 取其值，其余按条件表达式求值。
    /// </summary>
    public static bool ReadConditionBoolean(IRuntimeContext context, ActionStep step, string key, bool defaultValue = false)
    {
        if (!step.InputParams.TryGetValue(key, out var param) || param == null)
        {
            return defaultValue;
        }

        if (!string.IsNullOrWhiteSpace(param.VarKey))
        {
            return ConvertToBoolean(context.GetVar(param.VarKey));
        }

        // Unlike ResolveParamValue, this passes the whole text, including the "$=" prefix, to
        // EvalExpression.
        var raw = param.Value ?? string.Empty;
        if (raw.StartsWith("$=", StringComparison.Ordinal))
        {
            var evaluated = context.EvalExpression(raw, useVariables: true);
            return ConvertToBoolean(evaluated ?? false);
        }

        // Text other than true/false is a condition expression, as the compiled path reads it.
        return bool.TryParse(raw, out var literal)
            ? literal
            : ConvertToBoolean(context.EvalExpression(raw, useVariables: true) ?? false);
    }

    public static long ReadInputInt64(IRuntimeContext context, ActionStep step, string key, long defaultValue = 0)
    {
        var value = ReadInput(context, step, key);
        if (value == null)
        {
            return defaultValue;
        }

        return ConvertToInt64(value, defaultValue);
    }

    public static int ReadInputInt32(IRuntimeContext context, ActionStep step, string key, int defaultValue = 0)
    {
        // The checked cast throws OverflowException when the value lies outside the int range,
        // such as 3000000000.
        return checked((int)ReadInputInt64(context, step, key, defaultValue));
    }

    public static void WriteOutput(IRuntimeContext context, ActionStep step, string outputKey, object? value)
    {
        // A step that maps no variable to this output, or maps a blank name, is skipped silently.
        if (!step.OutputParams.TryGetValue(outputKey, out var targetVar) || string.IsNullOrWhiteSpace(targetVar))
        {
            return;
        }

        context.SetVar(targetVar, value);
    }

    public static object? ResolveParamValue(IRuntimeContext context, ActionStepParam param)
    {
        if (!string.IsNullOrWhiteSpace(param.VarKey))
        {
            return context.GetVar(param.VarKey);
        }

        var raw = param.Value ?? string.Empty;
        if (raw.StartsWith("$=", StringComparison.Ordinal))
        {
            // The prefix is dropped and the rest trimmed. "$= count " reads variable "count"
            // directly, while "$=a+1" goes to EvalExpression.
            var expression = raw.Substring(2).Trim();
            if (IsSimpleIdentifier(expression))
            {
                return context.GetVar(expression);
            }

            return context.EvalExpression(expression, useVariables: true);
        }

        if (raw.StartsWith("$$", StringComparison.Ordinal))
        {
            // The whole text, prefix included, is handed to Interpolate.
            return context.Interpolate(raw);
        }

        return raw;
    }

    public static bool ConvertToBoolean(object value)
    {
        // Cases are tried in order: the strings "true" and "false" first, then integer strings by
        // nonzero, so "0" is false. Any other value is true exactly when its ToString is
        // non-empty, so "abc" is true and "" is false.
        return value switch
        {
            bool boolValue => boolValue,
            string text when bool.TryParse(text, out var parsed) => parsed,
            string text when long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) => number != 0,
            long number => number != 0,
            int number => number != 0,
            double number => Math.Abs(number) > double.Epsilon,
            _ => !string.IsNullOrEmpty(value.ToString()),
        };
    }

    private static bool IsSimpleIdentifier(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        // The first character must be a letter or underscore, and the rest letters, digits or
        // underscores. "a.b" or "x y" fails and goes to expression evaluation.
        if (!char.IsLetter(text[0]) && text[0] != '_')
        {
            return false;
        }

        for (var i = 1; i < text.Length; i++)
        {
            var ch = text[i];
            if (!char.IsLetterOrDigit(ch) && ch != '_')
            {
                return false;
            }
        }

        return true;
    }

    public static long ConvertToInt64(object value, long defaultValue = 0)
    {
        // Doubles are truncated toward zero, so 3.9 gives 3. A string such as "3.5" does not parse
        // as an integer and yields defaultValue.
        return value switch
        {
            long longValue => longValue,
            int intValue => intValue,
            double doubleValue => (long)doubleValue,
            string text when long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed) => parsed,
            _ => defaultValue,
        };
    }
}
