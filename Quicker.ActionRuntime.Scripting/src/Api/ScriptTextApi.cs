/*
 * Text helpers for scripts that delegate to the Core text, regex, JSON and string-process
 * operations. Script option objects are read through ScriptApiOptions.CreateInputs and mapped by
 * the private To*Options helpers into typed option objects, where an absent or null key reads as
 * false, 0 or null. Shorthands such as Trim and Base64Encode all route through Process with a
 * fixed action name and no options. The constructor keeps no reference to the context, so
 * instances hold no state.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Core.Operations;
using Quicker.ActionRuntime.Scripting.Internal;

namespace Quicker.ActionRuntime.Scripting.Api;

/// <summary>
/// Text helpers for script actions.
/// /// </summary>
public sealed class ScriptTextApi
{
    internal ScriptTextApi(ScriptContextFacade ctx)
    {
        // The context is discarded; nothing in this class reads it.
        _ = ctx;
    }

    /// <summary>Split text into a string array using separator。/// </summary>
    public string[] Split(string data, string separator = ",")
    {
        return TextOperations.Split(data, new SplitOptions { Separator = separator }).ToArray();
    }

    /// <summary>Join list values with separator。/// </summary>
    public string Join(object? list, string separator = ",")
    {
        // Any list-like input is flattened to strings by ScriptListHelper before joining.
        return TextOperations.Join(ScriptListHelper.ToStringList(list), separator, false);
    }

    /// <summary>Format text by index placeholders。/// </summary>
    public string Format(string format, params object?[] args)
    {
        return TextOperations.Format(format, args);
    }

    /// <summary>Replace plain text or regex text。/// </summary>
    public string Replace(string input, string oldValue, string newValue, object? options = null)
    {
        return TextReplaceOperations.ReplaceSingle(input, oldValue, newValue, ToReplaceOptions(options));
    }

    /// <summary>Match regex and return all matched values。/// </summary>
    public IList<string> RegexMatch(string? data, string pattern, object? options = null)
    {
        return TextRegexOperations.MatchValues(data, pattern, ToRegexOptions(options));
    }

    /// <summary>Extract first regex match groups。/// </summary>
    public Dictionary<string, object?> RegexGroups(string? data, string pattern, object? options = null)
    {
        // The groups of the first match are reshaped into a dictionary by BuildMatchResult.
        return TextRegexOperations.BuildMatchResult(TextRegexOperations.FirstMatchGroups(data, pattern, ToRegexOptions(options)));
    }

    /// <summary>Extract all regex matches and flatten all groups。/// </summary>
    public Dictionary<string, object?> RegexAllGroups(string? data, string pattern, object? options = null)
    {
        return TextRegexOperations.AllMatchGroups(data, pattern, ToRegexOptions(options));
    }

    /// <summary>Extract one JSON path value。/// </summary>
    public object? JsonExtract(object? data, string path)
    {
        return JsonOperations.Extract(data, path, false);
    }

    /// <summary>Extract multiple JSON paths。/// </summary>
    public Dictionary<string, object?> JsonExtractMany(object? data, params string[] paths)
    {
        // The result is copied into a dictionary with case-insensitive keys. If two keys differ
        // only in case, the copy constructor throws ArgumentException.
        return new Dictionary<string, object?>(JsonOperations.ExtractMany(data, paths, false), StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>Process text by action name。/// </summary>
    public string Process(string data, string method, object? options = null)
    {
        return StringProcessOperations.Process(data, method, ToStringProcessOptions(options));
    }

    /// <summary>Trim text。/// </summary>
    public string Trim(string data)
    {
        // Each shorthand passes options as null, so every value read in ToStringProcessOptions
        // takes its default.
        return Process(data, "trim");
    }

    /// <summary>Convert text to upper case。/// </summary>
    public string ToUpper(string data)
    {
        return Process(data, "toUpper");
    }

    /// <summary>Convert text to lower case。/// </summary>
    public string ToLower(string data)
    {
        return Process(data, "toLower");
    }

    /// <summary>Encode text to Base64。/// </summary>
    public string Base64Encode(string data)
    {
        return Process(data, "base64Encode");
    }

    /// <summary>Decode Base64 text。/// </summary>
    public string Base64Decode(string data)
    {
        return Process(data, "base64Decode");
    }

    /// <summary>Encode text with URL encoding。/// </summary>
    public string UrlEncode(string data)
    {
        return Process(data, "urlEncode");
    }

    /// <summary>Decode URL encoded text。/// </summary>
    public string UrlDecode(string data)
    {
        return Process(data, "urlDecode");
    }

    private static ReplaceOptions ToReplaceOptions(object? options)
    {
        var map = ScriptApiOptions.CreateInputs(options);
        // Each flag is false unless its key is present with a non-null value.
        return new ReplaceOptions
        {
            EscapeOld = ReadBool(map, "escapeOld"),
            ReplaceEscapes = ReadBool(map, "replaceEscapes"),
            UseRegex = ReadBool(map, "useRegex", "regex"),
            IgnoreCase = ReadBool(map, "ignoreCase"),
            SingleLine = ReadBool(map, "singleLine"),
            MultiLine = ReadBool(map, "multiLine")
        };
    }

    private static TextRegexOptions ToRegexOptions(object? options)
    {
        var map = ScriptApiOptions.CreateInputs(options);
        return new TextRegexOptions
        {
            IgnoreCase = ReadBool(map, "ignoreCase"),
            SingleLine = ReadBool(map, "singleLine"),
            MultiLine = ReadBool(map, "multiLine"),
            RightToLeft = ReadBool(map, "rightToLeft")
        };
    }

    private static StringProcessOptions ToStringProcessOptions(object? options)
    {
        var map = ScriptApiOptions.CreateInputs(options);
        // Start, Length and TotalWidth default to 0. Only the first character of paddingChar is
        // used, so "ab" gives 'a', and a missing or empty value becomes a space.
        return new StringProcessOptions
        {
            Start = ReadInt(map, "start"),
            Length = ReadInt(map, "length"),
            TotalWidth = ReadInt(map, "totalWidth"),
            PaddingChar = ReadString(map, "paddingChar") is { Length: > 0 } paddingText ? paddingText[0] : ' '
        };
    }

    private static bool ReadBool(IReadOnlyDictionary<string, object?> map, params string[] keys)
    {
        // Keys are tried in order and the first present non-null value wins. As a result, useRegex
        // takes precedence over its alias regex: { useRegex: false, regex: true } reads as false.
        foreach (var key in keys)
        {
            if (map.TryGetValue(key, out var value) && value is not null)
            {
                // Convert.ToBoolean accepts bools, numbers (non-zero is true) and the text
                // "true"/"false". Any other string throws FormatException.
                return Convert.ToBoolean(value);
            }
        }

        return false;
    }

    private static int ReadInt(IReadOnlyDictionary<string, object?> map, string key)
    {
        if (!map.TryGetValue(key, out var value) || value is null)
        {
            return 0;
        }

        // Convert.ToInt32 rounds doubles to the nearest even integer, so 2.5 becomes 2.
        // Non-numeric text throws.
        return Convert.ToInt32(value);
    }

    private static string? ReadString(IReadOnlyDictionary<string, object?> map, string key)
    {
        if (!map.TryGetValue(key, out var value)) return null;
        // A non-string value is converted with ToString. A key present with null returns null, the
        // same as an absent key.
        return value switch { string s => s, null => null, _ => value.ToString() };
    }
}
