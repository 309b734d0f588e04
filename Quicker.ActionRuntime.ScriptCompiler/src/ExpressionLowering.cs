/*
 * Rewrites action expressions, written with an optional "$=" prefix and {name} variable tokens,
 * into JavaScript expression text over ctx.vars. It also recognises repeat updates of the form
 * {var} op number. Both fuse methods strip the prefix, require at least one token and substitute
 * each token through VariableTokenPattern and ToJsIdentifier. They accept the result only if it
 * passes a character whitelist, and otherwise return false with an empty output.
 * TryParseRepeatNumericUpdate maps + and * to the host names timesAdd and timesMultiply, with an
 * invariant-culture operand literal.
 */
using System.Linq;
namespace Quicker.ActionRuntime.ScriptCompiler;

internal static class ExpressionLowering
{
    /// <summary>
    /// 将形如 $={v}+1 的表达式降级为本地 Number() 算术，避免引擎在写回 vars 时突变对象类型。
    /// </summary>
    public static bool TryFuseComputeExpression(string rawExpression, out string jsExpression)
    {
        jsExpression = string.Empty;
        if (string.IsNullOrWhiteSpace(rawExpression))
        {
            return false;
        }

        var normalized = rawExpression;
        // The prefix is optional, so "{v}+1" and "$={v}+1" lower the same way.
        if (normalized.StartsWith("$=", System.StringComparison.Ordinal))
        {
            normalized = normalized[2..].Trim();
        }

        // An expression with no {name} token has nothing to lower and is rejected.
        if (!VariableTokenPattern.IsMatch(normalized))
        {
            return false;
        }

        var converted = VariableTokenPattern.Replace(normalized, match =>
        {
            var varName = match.Groups[1].Value;
            var jsVarName = ToJsIdentifier(varName);
            // Example: "$={count}+1" becomes "Number(ctx.vars.count ?? 0)+1", so a missing
            // variable counts as 0.
            return $"Number(ctx.vars.{jsVarName} ?? 0)";
        });

        // The check runs on the converted text, so any brace left over, such as an unmatched "{",
        // causes rejection.
        if (!IsSafeNumericExpression(converted))
        {
            return false;
        }

        jsExpression = converted;
        return true;
    }

    /// <summary>
    /// 将条件分支中的 $={v} 引用降级为 ctx.vars 标量，避免 sys:if 对吸收状态变量发起写回。
    /// </summary>
    public static bool TryFuseBooleanCondition(string rawExpression, out string jsExpression)
    {
        jsExpression = string.Empty;
        if (string.IsNullOrWhiteSpace(rawExpression))
        {
            return false;
        }

        var normalized = rawExpression;
        if (normalized.StartsWith("$=", System.StringComparison.Ordinal))
        {
            normalized = normalized[2..].Trim();
        }

        if (!VariableTokenPattern.IsMatch(normalized))
        {
            return false;
        }

        var converted = VariableTokenPattern.Replace(normalized, match =>
        {
            var varName = match.Groups[1].Value;
            var jsVarName = ToJsIdentifier(varName);
            // Here tokens become plain ctx.vars references with no Number() coercion, so
            // comparisons see the stored value.
            return $"ctx.vars.{jsVarName}";
        });

        // The boolean whitelist adds !, &, |, <, > and = to the numeric one, so "{a} > 3 && !{b}"
        // can pass.
        if (!IsSafeBooleanExpression(converted))
        {
            return false;
        }

        jsExpression = converted;
        return true;
    }

    internal static bool IsSimpleVariableReference(string? rawExpression)
    {
        if (string.IsNullOrWhiteSpace(rawExpression)
            || !rawExpression.StartsWith("$=", System.StringComparison.Ordinal))
        {
            return false;
        }

        // Accepts a bare name such as "$= total_1". Anything with braces, like "$={x}", returns
        // false.
        var body = rawExpression[2..].Trim();
        if (body.Length == 0 || body.Contains('{', System.StringComparison.Ordinal)
            || body.Contains('}', System.StringComparison.Ordinal))
        {
            return false;
        }

        return body.All(ch => char.IsLetterOrDigit(ch) || ch == '_');
    }

    private static bool IsSafeBooleanExpression(string expression)
    {
        var allCharsAllowed =
            expression.All(ch =>
                char.IsLetterOrDigit(ch) || ch == ' ' || ch == '.' || ch == '_' || ch == '+'
                || ch == '-' || ch == '*' || ch == '/' || ch == '%' || ch == '('
                || ch == ')' || ch == '!' || ch == '&' || ch == '|' || ch == '<'
                || ch == '>' || ch == '=' || ch == '?' || ch == '"');

        // Braces are already outside the whitelist, so these checks restate the rule that no token
        // survives unconverted.
        return allCharsAllowed
            && !expression.Contains('{', System.StringComparison.Ordinal)
            && !expression.Contains('}', System.StringComparison.Ordinal);
    }

    private static bool IsSafeNumericExpression(string expression)
    {
        var allCharsAllowed =
            expression.All(ch =>
                char.IsLetterOrDigit(ch) || ch == ' ' || ch == '.' || ch == '_' || ch == '+'
                || ch == '-' || ch == '*' || ch == '/' || ch == '%' || ch == '(' || ch == ')'
                || ch == '?' || ch == '"');

        return allCharsAllowed
            && !expression.Contains('{', System.StringComparison.Ordinal)
            && !expression.Contains('}', System.StringComparison.Ordinal);
    }

    /// <summary>
    /// 识别 repeat 正文形如 $={var} op 常量（+ 或 *），可编译为宿主 times 原语。
    /// </summary>
    public static bool TryParseRepeatNumericUpdate(
        string rawExpression,
        string outputVar,
        out string apiMethod,
        out string operandLiteral)
    {
        apiMethod = string.Empty;
        operandLiteral = string.Empty;
        if (string.IsNullOrWhiteSpace(rawExpression) || string.IsNullOrWhiteSpace(outputVar))
        {
            return false;
        }

        var normalized = rawExpression;
        if (normalized.StartsWith("$=", System.StringComparison.Ordinal))
        {
            normalized = normalized[2..].Trim();
        }

        // The prefix match ignores case, so "{Count}" matches outputVar "count".
        var prefix = "{" + outputVar + "}";
        if (!normalized.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var rest = normalized[prefix.Length..].Trim();
        // At least an operator character and one operand character must follow the prefix.
        if (rest.Length < 2)
        {
            return false;
        }

        var op = rest[0];
        var operandText = rest[1..].Trim();
        // Float style with the invariant culture accepts forms like "2.5" or "1e3" whatever the
        // current locale.
        if (!double.TryParse(
                operandText,
                global::System.Globalization.NumberStyles.Float,
                global::System.Globalization.CultureInfo.InvariantCulture,
                out var operand))
        {
            return false;
        }

        // Example: "$={n} * 2" with outputVar "n" gives rest "* 2", so timesMultiply with literal
        // "2". Any other operator returns false.
        return op switch
        {
            '+' => SetRepeatNumericUpdate("timesAdd", operand, out apiMethod, out operandLiteral),
            '*' => SetRepeatNumericUpdate("timesMultiply", operand, out apiMethod, out operandLiteral),
            _ => false,
        };
    }

    private static bool SetRepeatNumericUpdate(
        string method,
        double operand,
        out string apiMethod,
        out string operandLiteral)
    {
        apiMethod = method;
        // The operand is re-formatted rather than copied, so "1e3" becomes the literal "1000".
        operandLiteral = operand.ToString(global::System.Globalization.CultureInfo.InvariantCulture);
        return true;
    }

    private static string ToJsIdentifier(string name)
    {
        // Every character that is not a letter, digit or underscore becomes "_", e.g. "a-b" turns
        // into "a_b".
        var sanitized = new string(name.Select(ch => char.IsLetterOrDigit(ch) || ch == '_' ? ch : '_').ToArray());
        return !string.IsNullOrWhiteSpace(sanitized)
            ? sanitized
            : "var_" + System.Guid.NewGuid().ToString("N")[..6];
    }
    /// <summary>
    /// One or more characters that are not braces or whitespace, between a pair of braces. Group 1
    /// captures the name without the braces.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex VariableTokenPattern =
        new(@"\{([^}{\s]+)\}", System.Text.RegularExpressions.RegexOptions.Compiled);
}
