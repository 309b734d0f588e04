/*
 * Splits text into lists, joins lists into text and fills format templates. Each convenience
 * overload only builds a request object and calls the request overload, which does the work.
 * Escape decoding and list conversion are handed to RuntimeStringHelper, so escape sequences in
 * separators mean whatever that helper decodes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

/// <summary>
/// 文本处理门面。
/// </summary>
/// <remarks>
/// 对齐 Quicker 0.2.4.11 <c>Quicker.Public.TextOperations</c> 的核心文本功能。
/// 当前只迁移 Core 能直接承载的方法：Split/Join/Format。
/// Core 不直接依赖 Quicker 原始 <c>StringHelper</c>，只通过 <see cref="RuntimeStringHelper"/>
/// 调用语言服务注入的字符串转换和原串解释服务。
/// </remarks>
public static class TextOperations
{
    /// <summary>
    /// 将文本按指定分隔符拆成字符串列表。
    /// </summary>
    /// <param name="text">需要拆分的文本。</param>
    /// <param name="options">拆分附带选项。</param>
    /// <returns>拆分后的字符串列表。</returns>
    public static IList<string> Split(string? text, SplitOptions? options = null)
    {
        return Split(new TextSplitRequest
        {
            Text = text,
            Options = options
        });
    }

    /// <summary>
    /// 将文本按指定分隔符拆成字符串列表。
    /// </summary>
    /// <param name="request">文本拆分请求。</param>
    /// <returns>拆分后的字符串列表。</returns>
    public static IList<string> Split(TextSplitRequest request)
    {
        var opts = request.Options ?? new SplitOptions();
        var text = request.Text;
        // A null separator falls back to a comma.
        var separator = opts.Separator ?? ",";
        // Null or empty text returns an empty list instead of a list that holds one empty string.
        if (string.IsNullOrEmpty(text))
        {
            return [];
        }

        if (opts.MultiSeparator)
        {
            // In multi-separator mode each line of the separator text is its own separator, so
            // ",\n;" splits on both comma and semicolon. Empty lines are dropped, and escapes are
            // decoded per line after splitting, so an escaped newline can itself become a
            // separator.
            var separators = separator
                .Split(["\r\n", "\r", "\n"], StringSplitOptions.RemoveEmptyEntries)
                .Select(item => opts.EscapeSeparator ? RuntimeStringHelper.UnescapeString(item) : item)
                .ToArray();
            // If every separator line was empty, the array is empty, and string.Split then splits
            // on whitespace instead.
            return text.Split(separators, opts.RemoveEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
        }

        if (opts.EscapeSeparator)
        {
            separator = RuntimeStringHelper.UnescapeString(separator);
        }

        // Wrapping the separator in an array makes a multi-character separator act as one unit, so
        // "ab" splits on "ab" and not on either letter.
        return text.Split([separator], opts.RemoveEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
    }

    /// <summary>
    /// 将字符串列表以指定字符连接起来。
    /// </summary>
    /// <param name="list">需要连接的字符串列表。</param>
    /// <param name="separator">连接的分隔文本。</param>
    /// <param name="escapeSeparator">是否解释反斜杠转义符。</param>
    /// <returns>连接后的结果文本。</returns>
    public static string Join(IList<string> list, string separator = "", bool escapeSeparator = false)
    {
        return Join(new TextJoinRequest
        {
            List = list,
            Separator = separator,
            EscapeSeparator = escapeSeparator
        });
    }

    /// <summary>
    /// 将字符串列表以指定字符连接起来。
    /// </summary>
    /// <param name="list">需要连接的字符串列表。</param>
    /// <param name="separator">连接的分隔文本。</param>
    /// <param name="escapeSeparator">是否解释反斜杠转义符。</param>
    /// <returns>连接后的结果文本。</returns>
    public static string Join(object? list, string separator = "", bool escapeSeparator = false)
    {
        return Join(new TextJoinRequest
        {
            List = list,
            Separator = separator,
            EscapeSeparator = escapeSeparator
        });
    }

    /// <summary>
    /// 将字符串列表以指定字符连接起来。
    /// </summary>
    /// <param name="request">文本拼接请求。</param>
    /// <returns>连接后的结果文本。</returns>
    public static string Join(TextJoinRequest request)
    {
        // The list may be any object that RuntimeStringHelper can convert; a null conversion
        // result throws ArgumentNullException on the next line.
        var list = RuntimeStringHelper.ToStringList(request.List);
        ArgumentNullException.ThrowIfNull(list);
        var separator = request.Separator;
        if (request.EscapeSeparator)
        {
            // Only the separator is unescaped; the list items are joined as they are.
            separator = RuntimeStringHelper.UnescapeString(separator);
        }

        return string.Join(separator, list);
    }

    /// <summary>
    /// 格式化字符串，最多支持 5 个参数。
    /// </summary>
    /// <param name="format">格式模板。</param>
    /// <param name="args">用来填充格式模板的变量。</param>
    /// <returns>格式化后的字符串。</returns>
    public static string Format(string format, params object?[] args)
    {
        return Format(new TextFormatRequest
        {
            Format = format,
            Args = args
        });
    }

    /// <summary>
    /// 格式化字符串，最多支持 5 个参数。
    /// </summary>
    /// <param name="request">文本格式化请求。</param>
    /// <returns>格式化后的字符串。</returns>
    public static string Format(TextFormatRequest request)
    {
        // A null template becomes "{0}", so the result is just the first argument.
        var format = request.Format ?? "{0}";
        var values = request.Args ?? [];
        // Arguments are copied into exactly five slots. Extra arguments are dropped and missing
        // ones stay null, which formats as empty, so Format("{0}-{1}", "a") gives "a-". A
        // placeholder of {5} or higher throws FormatException.
        object?[] slots = new object?[5];
        for (var i = 0; i < values.Length && i < slots.Length; i++)
        {
            slots[i] = values[i];
        }

        // Formatting uses the current culture, so numbers and dates follow the machine's regional
        // settings.
        return string.Format(CultureInfo.CurrentCulture, format, slots);
    }
}
