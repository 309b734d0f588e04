/*
 * Number helpers for scripts. Expressions are evaluated through the context facade, and formatting
 * and rounding go through NumOperations, with an options object able to override the positional
 * arguments. Compare converts both operands to doubles and compares them numerically only when
 * both convert; otherwise it compares their text ordinally. Both paths accept the same set of
 * operator names.
 */
using System.Globalization;
using Quicker.ActionRuntime.Core.Operations;
using Quicker.ActionRuntime.Scripting.Internal;

namespace Quicker.ActionRuntime.Scripting.Api;

/// <summary>
/// Number helpers for script actions.
/// /// </summary>
public sealed class ScriptNumApi
{
    private readonly ScriptContextFacade _ctx;

    internal ScriptNumApi(ScriptContextFacade ctx)
    {
        _ctx = ctx;
    }

    /// <summary>Compute an arithmetic expression。/// </summary>
    public object? Compute(string expression, object? variables = null)
    {
        // The variables are imported into the scope before evaluation so the expression can refer
        // to them. Eval below skips this step and sees only what the scope already holds.
        _ctx.ImportScopeVariables(variables);
        return _ctx.Eval(expression, true);
    }

    /// <summary>Evaluate an arithmetic expression。/// </summary>
    public object? Eval(string expression)
    {
        return _ctx.Eval(expression, true);
    }

    /// <summary>Format a number with a format string.</summary>
    public string Format(object? number, string format = "G", object? options = null)
    {
        // options: { formatString: "N2" } overrides format
        var opt = ScriptApiOptions.CreateInputs(options);
        // formatString wins over the format argument. For example, Format(3.14159, "G", {
        // formatString: "N2" }) passes "N2" on.
        if (opt.TryGetValue("formatString", out var fsObj) && fsObj is not null)
        {
            format = fsObj.ToString() ?? format;
        }

        return NumOperations.FormatNumber(number, format);
    }

    /// <summary>Round a number.</summary>
    public object? Round(object? number, int decimals = 0, string method = "Round", object? options = null)
    {
        var opt = ScriptApiOptions.CreateInputs(options);
        // Option values override the positional arguments. Convert.ToInt32 turns "2" into 2, and
        // it throws on non-numeric text.
        if (opt.TryGetValue("decimals", out var decObj) && decObj is not null)
        {
            decimals = Convert.ToInt32(decObj);
        }

        if (opt.TryGetValue("roundingMethod", out var methodObj) && methodObj is not null)
        {
            method = methodObj.ToString() ?? method;
        }

        return NumOperations.RoundNumber(number, decimals, method);
    }

    /// <summary>Compare two values with a Quicker-style operator。/// </summary>
    public bool Compare(object? left, object? right, string op)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(op);

        // Both sides must convert. Compare("10", 9, ">") compares 10 > 9 as numbers and returns
        // true, while Compare("10", "abc", ">") falls through to text comparison.
        if (TryToDouble(left, out var l) && TryToDouble(right, out var r))
        {
            return CompareNumbers(l, r, op);
        }

        var leftText = left?.ToString() ?? string.Empty;
        var rightText = right?.ToString() ?? string.Empty;
        // Text comparison is ordinal, so "10" sorts before "9" because '1' precedes '9'. Equality
        // uses ordinal string equality rather than the sign of the compare result.
        return CompareOrdering(string.Compare(leftText, rightText, StringComparison.Ordinal), op, string.Equals(leftText, rightText, StringComparison.Ordinal));
    }

    private static bool TryToDouble(object? value, out double number)
    {
        number = 0;
        if (value is null)
        {
            return false;
        }

        switch (value)
        {
            case double d:
                number = d;
                return true;
            case float f:
                number = f;
                return true;
            case long l:
                number = l;
                return true;
            case int i:
                number = i;
                return true;
            // The remaining integral types and decimal are widened through Convert with invariant
            // culture, and decimal can lose precision as a double.
            case decimal or short or ushort or uint or ulong or byte or sbyte:
                number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
            // Strings are parsed with invariant culture and NumberStyles.Float, so "1.5" and "1e3"
            // become numbers but "1,5" does not. Booleans and other types fall to the default and
            // return false.
            case string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed):
                number = parsed;
                return true;
            default:
                return false;
        }
    }

    private static bool CompareNumbers(double left, double right, string op)
    {
        // Operator names are matched case-insensitively. Equality allows an absolute tolerance of
        // 1e-9, so 0.1 + 0.2 equals 0.3 here, whereas the ordering operators compare exactly.
        return op.ToLowerInvariant() switch
        {
            "eq" or "==" or "=" => Math.Abs(left - right) <= 1e-9,
            "ne" or "!=" or "<>" => Math.Abs(left - right) > 1e-9,
            "gt" or ">" => left > right,
            "gte" or ">=" => left >= right,
            "lt" or "<" => left < right,
            "lte" or "<=" => left <= right,
            _ => throw new ScriptHostException($"Unsupported compare operator: {op}")
        };
    }

    private static bool CompareOrdering(int comparison, string op, bool equal)
    {
        // Unknown operators throw the same ScriptHostException on the text path as on the numeric
        // path.
        return op.ToLowerInvariant() switch
        {
            "eq" or "==" or "=" => equal,
            "ne" or "!=" or "<>" => !equal,
            "gt" or ">" => comparison > 0,
            "gte" or ">=" => comparison >= 0,
            "lt" or "<" => comparison < 0,
            "lte" or "<=" => comparison <= 0,
            _ => throw new ScriptHostException($"Unsupported compare operator: {op}")
        };
    }
}
