/*
 * Splits text into trimmed, non-empty items. A null or empty source gives an empty list.
 */
namespace Quicker.ActionRuntime.Core;

public static class QuickerCommonExtensions
{
    /// <summary>
    /// For example, "a, b|\r\nc" becomes ["a","b","c"]. The adjacent "|" and "\r\n" produce an
    /// empty piece, which is removed.
    /// </summary>
    private static readonly string[] DefaultSplitSeparators = { "\r\n", "\r", "\n", ",", "|" };

    public static List<string> SplitToList(this string source)
    {
        if (string.IsNullOrEmpty(source))
        {
            return new List<string>();
        }

        // Trimming can empty a piece made only of whitespace, so the Where removes what
        // RemoveEmptyEntries leaves.
        return source.Split(DefaultSplitSeparators, StringSplitOptions.RemoveEmptyEntries)
            .Select(line => line.Trim())
            .Where(line => line.Length > 0)
            .ToList();
    }

    public static List<string> SplitToList(this string source, params string[] separators)
    {
        if (string.IsNullOrEmpty(source))
        {
            return new List<string>();
        }

        // A null or empty separator array falls back to the default separators instead of
        // splitting on whitespace.
        if (separators == null || separators.Length == 0)
        {
            return source.SplitToList();
        }

        return source.Split(separators, StringSplitOptions.RemoveEmptyEntries)
            .Select(line => line.Trim())
            .Where(line => line.Length > 0)
            .ToList();
    }
}
