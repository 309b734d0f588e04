/*
 * Text helpers shared by the step readers: escape decoding for separators and replacement text,
 * ordinal case-insensitive replacement, and conversion of a list-like value into a list of
 * strings.
 */
using Quicker.ActionRuntime.Core;
namespace Quicker.ActionRuntime.Core;

internal static class RuntimeStringHelper
{
    /// <summary>
    /// Decodes only \r, \n, \t and \\; any other backslash pair, such as \q, is kept as written.
    /// Null or empty input is returned unchanged.
    /// </summary>
    internal static string UnescapeString(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        // One pass from left to right, so an escaped backslash is never read again as the start of
        // another escape.
        return System.Text.RegularExpressions.Regex.Replace(value, @"\\([rnt\\])", match => match.Groups[1].Value switch
        {
            "r" => "\r",
            "n" => "\n",
            "t" => "\t",
            _ => "\\",
        });
    }

    internal static string ReplaceIgnoreCase(string input, string oldValue, string newValue)
    {
        if (input == null)
        {
            throw new ArgumentNullException(nameof(input));
        }

        if (oldValue == null)
        {
            throw new ArgumentNullException(nameof(oldValue));
        }

        if (oldValue.Length == 0)
        {
            throw new ArgumentException("String cannot be of zero length.", nameof(oldValue));
        }

        var builder = new System.Text.StringBuilder(input.Length);
        var start = 0;
        int index;
        // Scans left to right without re-reading inserted text, so "aXbx" with "x" replaced by "-"
        // gives "a-b-". A null or empty newValue deletes each match.
        while ((index = input.IndexOf(oldValue, start, StringComparison.OrdinalIgnoreCase)) >= 0)
        {
            builder.Append(input, start, index - start);
            if (!string.IsNullOrEmpty(newValue))
            {
                builder.Append(newValue);
            }

            start = index + oldValue.Length;
            // Stops once a match ends the input, so no search starts past the last character.
            if (start == input.Length)
            {
                return builder.ToString();
            }
        }

        builder.Append(input, start, input.Length - start);
        return builder.ToString();
    }

    internal static IList<string> ToStringList(object? value)
    {
        if (value is IList<string> typedStringList)
        {
            return typedStringList;
        }

        if (value is IEnumerable<object?> typedObjectList)
        {
            return typedObjectList.Select(item => item?.ToString() ?? string.Empty).ToList();
        }

        // A List<int> is not an IEnumerable<object?>, since variance does not apply to value
        // types, so it lands here. A string is excluded and throws.
        if (value is System.Collections.IEnumerable enumerable and not string)
        {
            var result = new List<string>();
            foreach (var item in enumerable)
            {
                result.Add(item?.ToString() ?? string.Empty);
            }

            return result;
        }

        throw new System.IO.InvalidDataException("输入的数据不是列表。");
    }
}
