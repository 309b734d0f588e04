/*
 * Extracts regex matches from text in three forms: all whole-match values, the groups of the first
 * match, or the groups of every match lined up by group number. All three reject a null or
 * whitespace pattern, convert TextRegexOptions through ToSystemRegexOptions, apply a match timeout
 * and throw InvalidOperationException when nothing matches. BuildMatchResult and
 * BuildAllMatchResult turn the lists into dictionaries with a "matches" entry plus match1 to
 * match5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

/// <summary>
/// 文本正则匹配原子能力。
/// </summary>
public static class TextRegexOperations
{
    /// <summary>
    /// 根据正则匹配提取所有匹配结果。
    /// </summary>
    /// <param name="data">源字符串。</param>
    /// <param name="pattern">正则表达式匹配模式。</param>
    /// <param name="options">正则匹配附带选项。</param>
    /// <returns>匹配值列表。</returns>
    /// <exception cref="ArgumentException">正则模式为空时抛出。</exception>
    /// <exception cref="InvalidOperationException">没有匹配结果时抛出。</exception>
    public static IList<string> MatchValues(string? data, string pattern, TextRegexOptions? options = null)
    {
        return MatchValues(new TextRegexMatchRequest
        {
            Data = data,
            Pattern = pattern,
            Options = options
        });
    }

    /// <summary>
    /// 根据正则匹配提取所有匹配结果。
    /// </summary>
    /// <param name="request">正则匹配请求。</param>
    /// <returns>匹配值列表。</returns>
    public static IList<string> MatchValues(TextRegexMatchRequest request)
    {
        // Only the pattern is checked here; null Data reaches Regex.Matches, which throws
        // ArgumentNullException.
        ArgumentException.ThrowIfNullOrWhiteSpace(request.Pattern);
        var regexOpts = ToSystemRegexOptions(request.Options);
        // The three-second timeout limits backtracking; exceeding it throws
        // RegexMatchTimeoutException when Count first forces the lazy collection to be evaluated.
        var matches = Regex.Matches(request.Data, request.Pattern, regexOpts, TimeSpan.FromSeconds(3));
        if (matches.Count == 0)
        {
            throw new InvalidOperationException("正则匹配不成功。");
        }

        // Values are copied into a new list in left-to-right order, unless RightToLeft is set.
        return matches.Select(match => match.Value).ToList();
    }

    /// <summary>
    /// 根据正则匹配提取最先匹配的结果的所有组。
    /// </summary>
    /// <param name="data">源字符串。</param>
    /// <param name="pattern">正则表达式匹配模式。</param>
    /// <param name="options">正则匹配附带选项。</param>
    /// <returns>第一个匹配中的分组值列表。</returns>
    /// <exception cref="ArgumentException">正则模式为空时抛出。</exception>
    /// <exception cref="InvalidOperationException">没有匹配结果时抛出。</exception>
    public static IList<string> FirstMatchGroups(string? data, string pattern, TextRegexOptions? options = null)
    {
        return FirstMatchGroups(new TextRegexMatchRequest
        {
            Data = data,
            Pattern = pattern,
            Options = options
        });
    }

    /// <summary>
    /// 根据正则匹配提取最先匹配的结果的所有组。
    /// </summary>
    /// <param name="request">正则匹配请求。</param>
    /// <returns>第一个匹配中的分组值列表。</returns>
    public static IList<string> FirstMatchGroups(TextRegexMatchRequest request)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(request.Pattern);
        var regexOpts = ToSystemRegexOptions(request.Options);
        // Only the first match is searched for, with a one-second limit instead of three.
        var match = Regex.Match(request.Data, request.Pattern, regexOpts, TimeSpan.FromSeconds(1));
        if (!match.Success)
        {
            throw new InvalidOperationException("正则匹配不成功。");
        }

        // Group 0, the whole match, is skipped, so (\d+)-(\d+) on "12-34" gives ["12", "34"], and
        // a pattern without groups gives an empty list. Groups that did not take part in the match
        // contribute empty strings.
        return Enumerable.Range(1, match.Groups.Count - 1).Select(index => match.Groups[index].Value).ToList();
    }

    /// <summary>
    /// 根据正则匹配提取所有匹配项的各个分组。
    /// </summary>
    /// <param name="data">源字符串。</param>
    /// <param name="pattern">正则表达式匹配模式。</param>
    /// <param name="options">正则匹配附带选项。</param>
    /// <returns>matches 为完整匹配，match1~match5 为按组索引抽出的值。</returns>
    /// <exception cref="ArgumentException">正则模式为空时抛出。</exception>
    /// <exception cref="InvalidOperationException">没有匹配结果时抛出。</exception>
    public static Dictionary<string, object?> AllMatchGroups(string? data, string pattern, TextRegexOptions? options = null)
    {
        return AllMatchGroups(new TextRegexMatchRequest
        {
            Data = data,
            Pattern = pattern,
            Options = options
        });
    }

    /// <summary>
    /// 根据正则匹配提取所有匹配项的各个分组。
    /// </summary>
    /// <param name="request">正则匹配请求。</param>
    /// <returns>matches 为完整匹配，match1~match5 为按组索引抽出的值。</returns>
    public static Dictionary<string, object?> AllMatchGroups(TextRegexMatchRequest request)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(request.Pattern);
        var regexOpts = ToSystemRegexOptions(request.Options);
        var matches = Regex.Matches(request.Data, request.Pattern, regexOpts, TimeSpan.FromSeconds(3));
        if (matches.Count == 0)
        {
            throw new InvalidOperationException("正则匹配不成功。");
        }

        // This line is reached only when there is at least one match, so every list in the result
        // is non-empty.
        return BuildAllMatchResult(matches);
    }

    /// <summary>
    /// 构建 TextRegexOperations 模块级状态读取对应的本地结果。
    /// </summary>
    /// <param name="values">匹配值或分组值。</param>
    /// <returns>包含 matches 与 match1~match5 字段的结果字典。</returns>
    public static Dictionary<string, object?> BuildMatchResult(IList<string> values)
    {
        var result = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
        {
            ["matches"] = values
        };
        // match1 to match5 are always written, with empty strings as padding. Values ["a", "b"]
        // give match1 "a", match2 "b" and empty match3 to match5; items past the fifth appear only
        // in "matches".
        for (var index = 0; index < 5; index++)
        {
            result[$"match{index + 1}"] = values.Count > index ? values[index] : string.Empty;
        }

        return result;
    }

    /// <summary>
    /// 构建正则全量匹配结果。
    /// </summary>
    /// <param name="matches">正则匹配集合。</param>
    /// <returns>TextRegexMatch 全量匹配返回字典。</returns>
    public static Dictionary<string, object?> BuildAllMatchResult(MatchCollection matches)
    {
        var result = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
        {
            ["matches"] = matches.Select(match => match.Value).ToList()
        };
        // Builds one list for each group number from 1 to 5, with one entry per match, so index i
        // in every list belongs to the same match. Example: (\w)(\d) over "a1 b2" gives match1
        // ["a", "b"], match2 ["1", "2"], and ["", ""] for each of match3 to match5.
        for (var group = 1; group <= 5; group++)
        {
            var values = new List<string>();
            foreach (Match match in matches)
            {
                // A match with fewer groups adds an empty string, which keeps the lists aligned.
                values.Add(match.Groups.Count > group ? match.Groups[group].Value : string.Empty);
            }

            result[$"match{group}"] = values;
        }

        return result;
    }

    /// <summary>
    /// 将项目内 TextRegexOptions 转换为 .NET RegexOptions。
    /// </summary>
    /// <param name="options">文本正则选项。</param>
    /// <returns>.NET 规则匹配选项。</returns>
    public static RegexOptions ToSystemRegexOptions(TextRegexOptions? options)
    {
        options ??= new TextRegexOptions();
        var regexOpts = RegexOptions.None;
        if (options.IgnoreCase) regexOpts |= RegexOptions.IgnoreCase;
        if (options.SingleLine) regexOpts |= RegexOptions.Singleline;
        if (options.MultiLine) regexOpts |= RegexOptions.Multiline;
        if (options.RightToLeft) regexOpts |= RegexOptions.RightToLeft;
        // Only these four flags are ever set; others such as Compiled or CultureInvariant are
        // never added.
        return regexOpts;
    }
}
