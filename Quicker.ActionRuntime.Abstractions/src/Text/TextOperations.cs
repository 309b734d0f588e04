/*
 * Text contract for split, replace, join, format, regex extraction and JSON extraction.
 * RegexExtractOperation selects match values, the groups of the first match, or the groups of
 * every match.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Text;

public enum RegexExtractOperation
{
    MatchValues,
    FirstMatchGroups,
    AllMatchGroups
}

public interface ITextReader
{
    IList<string> Split(string data, SplitStringOptions options);
    string Replace(string input, StringReplaceOptions options);
    string Join(object? list, string separator, bool escapeSeparator = false);
    string Format(string template, IReadOnlyList<object?> arguments);
    RegexExtractResult ExtractRegex(string data, RegexExtractOptions options);
    JsonExtractResult JsonExtract(object? data, JsonExtractOptions options);
}
