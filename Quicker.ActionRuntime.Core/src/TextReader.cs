/*
 * Implements the text operations of steps: splitting, single and batch find-and-replace, joining,
 * formatting, regex extraction and JSON path extraction. Escape decoding and case-insensitive
 * replacement come from RuntimeStringHelper, and both batch and single replace funnel into
 * DoSingleReplace. Regex calls carry match timeouts of one to three seconds, so an overlong match
 * raises RegexMatchTimeoutException. Regex results are padded to five scalar slots or five group
 * columns, so callers can map fixed outputs.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quicker.ActionRuntime.Abstractions.Operations.Text;
namespace Quicker.ActionRuntime.Core;

internal sealed class TextReader : ITextReader
{
    public IList<string> Split(string? data, SplitStringOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        data ??= string.Empty;
        // Empty or null data gives an empty list even when empty entries are kept.
        if (string.IsNullOrEmpty(data))
        {
            return new List<string>();
        }

        var separator = options.Separator;
        var stringSplitOptions = options.RemoveEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None;
        if (options.MultiSeparator)
        {
            // Each line of the separator text is its own separator, decoded one by one when
            // escaping is on. A separator text with the two lines "," and ";" splits on either.
            var separators = separator.Split(["\r\n", "\r", "\n"], StringSplitOptions.RemoveEmptyEntries)
                .Select(item => options.EscapeSeparator ? RuntimeStringHelper.UnescapeString(item) : item)
                .ToArray();
            return data.Split(separators, stringSplitOptions).ToList();
        }

        if (options.EscapeSeparator)
        {
            separator = RuntimeStringHelper.UnescapeString(separator);
        }

        return data.Split([separator], stringSplitOptions).ToList();
    }

    public string Replace(string? input, StringReplaceOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        input ??= string.Empty;
        if (string.IsNullOrEmpty(input))
        {
            return string.Empty;
        }

        if (string.Equals(options.Mode, "batch", StringComparison.OrdinalIgnoreCase))
        {
            var batchData = options.BatchReplaceData;
            if (string.IsNullOrEmpty(batchData))
            {
                throw new InvalidOperationException("查找和替换数据为空");
            }

            var result = input;
            // Blank lines are dropped, and the replacements run in line order, each on the
            // previous result.
            var lines = batchData.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
            var delimiter = "|";
            for (var i = 0; i < lines.Length; i++)
            {
                var line = lines[i];
                // Only the first line can set a delimiter; "|=::" makes later lines read as
                // "find::replace".
                if (i == 0 && line.StartsWith("|=", StringComparison.Ordinal))
                {
                    delimiter = line[2..];
                    if (string.IsNullOrEmpty(delimiter))
                    {
                        throw new InvalidOperationException("未正确指定分隔符");
                    }
                    continue;
                }

                // With the default delimiter, a line holding "|||" splits on that instead, so
                // single pipes can appear in the text: "a|||b|c" replaces "a" with "b|c".
                var separatorForLine = delimiter == "|" && line.Contains("|||", StringComparison.Ordinal)
                    ? "|||"
                    : delimiter;
                var parts = line.Split([separatorForLine], StringSplitOptions.None);
                // Each line must split into exactly two parts, so "a|b|c" throws.
                if (parts.Length != 2)
                {
                    throw new InvalidOperationException($"查找和替换数据格式不正确。需要每行有且只有一个|作为分隔符。\r\n错误行：{line}");
                }

                result = DoSingleReplace(result, parts[0], parts[1], options);
            }

            return result;
        }

        return DoSingleReplace(input, options.Old, options.New, options);
    }

    public string Join(object? list, string separator, bool escapeSeparator = false)
    {
        var values = RuntimeStringHelper.ToStringList(list);
        // Escape decoding applies to the separator only, not to the joined items. A non-list input
        // throws InvalidDataException.
        if (escapeSeparator)
        {
            separator = RuntimeStringHelper.UnescapeString(separator);
        }

        return string.Join(separator, values);
    }

    public string Format(string template, IReadOnlyList<object?> arguments)
    {
        // Only the first five arguments are passed, so {0} to {4} are usable. Missing ones format
        // as empty, and {5} throws FormatException.
        template ??= "{0}";
        arguments ??= Array.Empty<object?>();
        var culture = CultureInfo.CurrentCulture;
#pragma warning disable CA1863
        return string.Format(culture, template, arguments.Count > 0 ? arguments[0] : null, arguments.Count > 1 ? arguments[1] : null, arguments.Count > 2 ? arguments[2] : null, arguments.Count > 3 ? arguments[3] : null, arguments.Count > 4 ? arguments[4] : null);
#pragma warning restore CA1863
    }

    public RegexExtractResult ExtractRegex(string? data, RegexExtractOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        data ??= string.Empty;
        if (string.IsNullOrEmpty(options.Pattern))
        {
            throw new InvalidOperationException("正则表达式为空。");
        }

        var regexOptions = BuildRegexOptions(options);
        // Any operation other than the two group modes returns whole match values.
        return options.Operation switch
        {
            RegexExtractOperation.FirstMatchGroups => ExtractFirstMatchGroups(data, options.Pattern, regexOptions),
            RegexExtractOperation.AllMatchGroups => ExtractAllMatchGroups(data, options.Pattern, regexOptions),
            _ => ExtractMatchValues(data, options.Pattern, regexOptions),
        };
    }

    public JsonExtractResult JsonExtract(object? data, JsonExtractOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        if (data == null)
        {
            throw new InvalidOperationException("输入内容为空");
        }

        var root = ParseJsonRoot(data, options.DateAsString);
        var values = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        for (var i = 0; i < options.Paths.Count; i++)
        {
            var jsonPath = options.Paths[i];
            if (string.IsNullOrEmpty(jsonPath))
            {
                continue;
            }

            // Keys follow the path's index, so skipped empty paths leave gaps: the paths "" and
            // "$.a" give only "v1".
            var key = $"v{i}";
            try
            {
                // A "list:" path throws on purpose to reach the catch, which gathers every token
                // matching the stripped path into a list.
                if (jsonPath.StartsWith("list:", StringComparison.OrdinalIgnoreCase))
                {
                    jsonPath = jsonPath.Substring("list:".Length);
                    throw new System.IO.InvalidDataException("Use group extraction.");
                }

                // Json.NET's SelectToken throws when a path matches more than one token, which
                // also lands in the catch. A path matching nothing gives an empty string.
                var token = root.SelectToken(jsonPath);
                values[key] = token == null ? string.Empty : RuntimeJsonHelper.ConvertToken(token);
            }
            catch (Exception)
            {
                values[key] = root.SelectTokens(jsonPath).Select(RuntimeJsonHelper.ConvertToken).ToList();
            }
        }

        return new JsonExtractResult
        {
            RootToken = RuntimeJsonHelper.ConvertToken(root),
            Values = values
        };
    }

    private static string DoSingleReplace(string input, string oldValue, string newValue, StringReplaceOptions options)
    {
        if (options.ReplaceEscapes)
        {
            newValue = RuntimeStringHelper.UnescapeString(newValue);
        }

        if (options.EscapeOld)
        {
            oldValue = RuntimeStringHelper.UnescapeString(oldValue);
        }

        if (!options.UseRegex)
        {
            // Without regex, matching is ordinal: case-sensitive through string.Replace, or
            // case-insensitive through ReplaceIgnoreCase. An empty oldValue throws in both.
            return options.IgnoreCase
                ? RuntimeStringHelper.ReplaceIgnoreCase(input, oldValue, newValue)
                : input.Replace(oldValue, newValue);
        }

        var regexOptions = RegexOptions.None;
        if (options.IgnoreCase) regexOptions |= RegexOptions.IgnoreCase;
        if (options.SingleLine) regexOptions |= RegexOptions.Singleline;
        if (options.MultiLine) regexOptions |= RegexOptions.Multiline;
        // In regex mode newValue is a replacement pattern, so "$1" inserts the first group.
        // Matching times out after two seconds.
        return Regex.Replace(input, oldValue, newValue, regexOptions, TimeSpan.FromSeconds(2));
    }

    private static JToken ParseJsonRoot(object rawData, bool dateAsString)
    {
        if (rawData is JToken token)
        {
            // A token input is used as the same instance and is not parsed again.
            return token;
        }

        var json = rawData.ToString() ?? string.Empty;
        if (string.IsNullOrEmpty(json))
        {
            throw new System.IO.InvalidDataException("JSON输入内容为空。");
        }

        // Turning off date parsing keeps ISO-like date strings as strings. The JSON text null
        // deserializes to null there and becomes a null JValue.
        return dateAsString
            ? JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })
                ?? JValue.CreateNull()
            : JToken.Parse(json);
    }

    private static RegexOptions BuildRegexOptions(RegexExtractOptions options)
    {
        var result = RegexOptions.None;
        if (options.IgnoreCase) result |= RegexOptions.IgnoreCase;
        if (options.SingleLine) result |= RegexOptions.Singleline;
        if (options.MultiLine) result |= RegexOptions.Multiline;
        if (options.RightToLeft) result |= RegexOptions.RightToLeft;
        return result;
    }

    private static RegexExtractResult ExtractMatchValues(string data, string pattern, RegexOptions regexOptions)
    {
        var matches = Regex.Matches(data, pattern, regexOptions, TimeSpan.FromSeconds(3));
        if (matches.Count == 0)
        {
            return new RegexExtractResult { IsSuccess = false };
        }

        var values = matches.Select(match => match.Value).ToList();
        return new RegexExtractResult
        {
            IsSuccess = true,
            Matches = values,
            ScalarMatches = BuildScalarSlots(values)
        };
    }

    private static RegexExtractResult ExtractFirstMatchGroups(string data, string pattern, RegexOptions regexOptions)
    {
        var match = Regex.Match(data, pattern, regexOptions, TimeSpan.FromSeconds(1));
        if (!match.Success)
        {
            return new RegexExtractResult { IsSuccess = false };
        }

        // Group 0, the whole match, is left out. A pattern without groups succeeds with an empty
        // list and five empty scalar slots.
        var values = Enumerable.Range(1, match.Groups.Count - 1)
            .Select(index => match.Groups[index].Value)
            .ToList();
        return new RegexExtractResult
        {
            IsSuccess = true,
            Matches = values,
            ScalarMatches = BuildScalarSlots(values)
        };
    }

    private static RegexExtractResult ExtractAllMatchGroups(string data, string pattern, RegexOptions regexOptions)
    {
        var matches = Regex.Matches(data, pattern, regexOptions, TimeSpan.FromSeconds(3));
        if (matches.Count == 0)
        {
            return new RegexExtractResult { IsSuccess = false };
        }

        var groupColumns = new Dictionary<string, IList<string>>(StringComparer.OrdinalIgnoreCase);
        // There are always five columns, match1 to match5, each with one entry per match and ""
        // where a group is absent; groups past the fifth are dropped. (\d)-(\d) on "1-2 3-4" gives
        // match1 ["1","3"], match2 ["2","4"] and match3 to match5 ["",""].
        for (var groupIndex = 1; groupIndex <= 5; groupIndex++)
        {
            var values = new List<string>();
            foreach (Match match in matches)
            {
                values.Add(match.Groups.Count > groupIndex ? match.Groups[groupIndex].Value : string.Empty);
            }

            groupColumns[$"match{groupIndex}"] = values;
        }

        return new RegexExtractResult
        {
            IsSuccess = true,
            Matches = matches.Select(item => item.Value).ToList(),
            GroupColumns = groupColumns
        };
    }

    private static IReadOnlyList<string> BuildScalarSlots(IList<string> values)
    {
        // There are exactly five slots: shorter lists are padded with "", and values past the
        // fifth are left out of the slots though they stay in Matches.
        var result = new string[5];
        for (var i = 0; i < result.Length; i++)
        {
            result[i] = values.Count > i ? values[i] : string.Empty;
        }

        return result;
    }
}
