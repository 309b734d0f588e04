using System.Globalization;
using System.Text.RegularExpressions;
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

/// <summary>比较操作实现。</summary>
public static class CompareOperations
{
    /// <summary>
    /// String mode has no GreaterThanOrEqual or LessThanOrEqual.
    /// </summary>
    public static CompareKind ParseStringOperation(string? operationKey) =>
        (operationKey ?? string.Empty).Trim().ToLowerInvariant() switch
        {
            "greaterthan" => CompareKind.GreaterThan,
            "equal" => CompareKind.Equal,
            "lessthan" => CompareKind.LessThan,
            "contains" => CompareKind.Contains,
            "startswith" => CompareKind.StartsWith,
            "endswith" => CompareKind.EndsWith,
            "match" => CompareKind.Match,
            "pinyinmatch" => CompareKind.PinyinMatch,
            _ => CompareKind.Unknown
        };

    /// <summary>
    /// This parser lacks the text operators. The parser is chosen separately from IsNumeric, so
    /// Contains with IsNumeric set reaches a throwing default arm, which Execute reports as a
    /// failure.
    /// </summary>
    public static CompareKind ParseNumericOperation(string? operationKey) =>
        (operationKey ?? string.Empty).Trim().ToLowerInvariant() switch
        {
            "greaterthan" => CompareKind.GreaterThan,
            "greaterthanorequal" => CompareKind.GreaterThanOrEqual,
            "equal" => CompareKind.Equal,
            "lessthan" => CompareKind.LessThan,
            "lessthanorequal" => CompareKind.LessThanOrEqual,
            _ => CompareKind.Unknown
        };

    public static CompareResult Execute(CompareRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (request.Operation == CompareKind.Unknown)
        {
            return CompareResult.Fail("不支持的操作符：" + (request.OperationKey ?? "(empty)"));
        }

        if (request.Operation == CompareKind.PinyinMatch)
        {
            return CompareResult.Fail("PinyinMatch requires Quicker desktop and is not supported in ActionRuntime.");
        }

        try
        {
            var value = request.IsNumeric
                ? EvaluateNumeric(request)
                : EvaluateString(request);

            // Evaluation runs before this check, so conversion and regex errors still fail the
            // step when no value is requested.
            if (!request.IncludeValue)
                return CompareResult.Ok(null);

            return CompareResult.Ok(new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
            {
                ["value"] = value
            });
        }
        catch (Exception ex)
        {
            // Only Match errors get a prefix, for instance from an invalid pattern such as "(".
            return CompareResult.Fail(request.Operation == CompareKind.Match ? "匹配出错：" + ex.Message : ex.Message);
        }
    }

    private static bool EvaluateNumeric(CompareRequest request)
    {
        var left = ToDouble(request.Left);
        var right = ToDouble(request.Right);
        return request.Operation switch
        {
            CompareKind.GreaterThan => left > right,
            CompareKind.GreaterThanOrEqual => left >= right,
            CompareKind.Equal => left == right,
            CompareKind.LessThan => left < right,
            CompareKind.LessThanOrEqual => left <= right,
            _ => throw new InvalidOperationException("不支持的操作符：" + (request.OperationKey ?? "(empty)"))
        };
    }

    private static bool EvaluateString(CompareRequest request)
    {
        // Null sides become empty strings, so an empty or null right side makes Contains,
        // StartsWith and EndsWith true. For Match, Right is the pattern and Left is the input.
        var left = request.Left?.ToString() ?? string.Empty;
        var right = request.Right?.ToString() ?? string.Empty;
        // Equal, StartsWith and EndsWith compare ordinally, but GreaterThan and LessThan use
        // invariant-culture ordering. For example, case-sensitive "a" vs "B" counts as less than,
        // although ordinally 'B' (66) comes before 'a' (97).
        var comparison = request.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        var compareOptions = request.CaseSensitive ? CompareOptions.None : CompareOptions.IgnoreCase;
        return request.Operation switch
        {
            CompareKind.GreaterThan => string.Compare(left, right, System.Globalization.CultureInfo.InvariantCulture,
                                       compareOptions) > 0,
            CompareKind.Equal => string.Equals(left, right, comparison),
            CompareKind.LessThan => string.Compare(left, right, System.Globalization.CultureInfo.InvariantCulture,
                                       compareOptions) < 0,
            CompareKind.Contains => request.CaseSensitive
                ? left.Contains(right, StringComparison.Ordinal)
                : left.Contains(right, StringComparison.OrdinalIgnoreCase),
            CompareKind.StartsWith => left.StartsWith(right, comparison),
            CompareKind.EndsWith => left.EndsWith(right, comparison),
            CompareKind.Match => Regex.IsMatch(left, right,
                request.CaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase),
            _ => throw new InvalidOperationException("不支持的操作符：" + (request.OperationKey ?? "(empty)"))
        };
    }

    /// <summary>
    /// Null and unlisted types count as 0. Strings parse with the invariant culture, so "1.5" works
    /// and "abc" throws. Other IFormattable values, such as decimal, are parsed from their
    /// invariant text. Equal then uses exact double equality.
    /// </summary>
    private static double ToDouble(object? value)
        => value switch
        {
            null => 0,
            double d => d,
            float f => f,
            long l => l,
            int i => i,
            string s => double.Parse(s, System.Globalization.CultureInfo.InvariantCulture),
            IFormattable f => double.Parse(f.ToString(null, System.Globalization.CultureInfo.InvariantCulture) ?? "0",
                                System.Globalization.CultureInfo.InvariantCulture),
            _ => 0
        };
}
