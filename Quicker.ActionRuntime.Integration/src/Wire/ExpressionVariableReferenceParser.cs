/*
 * Finds variable names referenced in a parameter's text and adds them to a caller-supplied set.
 * Every {name} placeholder counts, and text starting with "$=" is also scanned as an expression,
 * where each identifier outside an ignore list counts.
 */
using System.Text.RegularExpressions;

namespace Quicker.ActionRuntime.Integration.Wire;

internal static class ExpressionVariableReferenceParser
{
    private static readonly Regex BraceVarRegex = new(@"\{(\w+)\}", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private static readonly Regex IdentifierRegex = new(@"\b([A-Za-z_]\w*)\b", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    /// <summary>
    /// Type keywords, literals, common helper names and logical words are skipped
    /// case-insensitively, so "Int" or "TRUE" is ignored as well.
    /// </summary>
    private static readonly System.Collections.Generic.HashSet<string> IgnoredIdentifiers = new(StringComparer.OrdinalIgnoreCase)
    {
        "int", "long", "double", "float", "bool", "byte", "short", "decimal", "string", "object", "char", "void",
        "var", "new", "true", "false", "null", "Parse", "TryParse", "Convert", "ToString", "Math", "DateTime", "Guid",
        "and", "or", "not", "if", "else",
    };

    internal static void CollectFromText(string? text, System.Collections.Generic.ISet<string> keys)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        foreach (Match match in BraceVarRegex.Matches(text))
        {
            AddKey(keys, match.Groups[1].Value);
        }

        if (!text.StartsWith("$=", StringComparison.Ordinal))
        {
            return;
        }

        var expression = text[2..];
        // For "$=count + int.Parse(x)", the matches are count, int, Parse and x, and only count
        // and x are added.
        foreach (Match match in IdentifierRegex.Matches(expression))
        {
            var identifier = match.Groups[1].Value;
            if (!IgnoredIdentifiers.Contains(identifier))
            {
                AddKey(keys, identifier);
            }
        }
    }

    private static void AddKey(System.Collections.Generic.ISet<string> keys, string? key)
    {
        if (!string.IsNullOrWhiteSpace(key))
        {
            // Keys are trimmed first, and the set's own comparer decides whether a key is a
            // duplicate.
            _ = keys.Add(key.Trim());
        }
    }
}
