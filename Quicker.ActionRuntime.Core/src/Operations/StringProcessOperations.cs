/*
 * Applies one named text transformation to a string. The string overload only packs its arguments
 * into a StringProcessRequest. The request overload picks the transformation from the upper-cased
 * method name, treats null data as empty and uses default options when none are given.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

/// <summary>
/// 字符串处理原子能力。
/// </summary>
public static class StringProcessOperations
{
    /// <summary>
    /// 执行字符串处理能力。
    /// </summary>
    /// <param name="data">输入文本。</param>
    /// <param name="method">处理方法。</param>
    /// <param name="options">处理选项。</param>
    /// <returns>处理后的文本。</returns>
    public static string Process(string? data, string method, StringProcessOptions? options = null)
    {
        return Process(new StringProcessRequest
        {
            Data = data,
            Method = method,
            Options = options
        });
    }

    /// <summary>
    /// 执行字符串处理能力。
    /// </summary>
    /// <param name="request">字符串处理请求。</param>
    /// <returns>处理后的文本。</returns>
    /// <exception cref="InvalidOperationException">方法名非法时抛出。</exception>
    /// <remarks>字符串方法名内部按大写匹配；Start/Length 仅截取主题返回的部分。</remarks>
    public static string Process(StringProcessRequest request)
    {
        var opts = request.Options ?? new StringProcessOptions();
        var data = request.Data ?? string.Empty;
        // Method names match without regard to case, so "toUpper" selects TOUPPER; an unknown name
        // throws InvalidOperationException. For SUBSTRING, a Length of zero or less means "to the
        // end": "abcdef" with Start 2 and Length 0 gives length 4 and "cdef". Library calls can
        // still throw, for example Substring when Start is past the end, or Base64 decoding of
        // invalid input.
        return request.Method.ToUpperInvariant() switch
        {
            "TOUPPER" => data.ToUpperInvariant(),
            "TOLOWER" => data.ToLowerInvariant(),
            "TRIM" => data.Trim(),
            "TRIMSTART" => data.TrimStart(),
            "TRIMEND" => data.TrimEnd(),
            "REVERSE" => new string(data.Reverse().ToArray()),
            "SUBSTRING" => data.Substring(opts.Start, System.Math.Max(0, opts.Length > 0 ? opts.Length : data.Length - opts.Start)),
            "URLENCODE" => Uri.EscapeDataString(data),
            "URLDECODE" => Uri.UnescapeDataString(data),
            "HTMLENCODE" => WebUtility.HtmlEncode(data),
            "HTMLDECODE" => WebUtility.HtmlDecode(data),
            "BASE64ENCODE" => Convert.ToBase64String(Encoding.UTF8.GetBytes(data)),
            "BASE64DECODE" => Encoding.UTF8.GetString(Convert.FromBase64String(data)),
            "PADLEFT" => data.PadLeft(opts.TotalWidth, opts.PaddingChar),
            "PADRIGHT" => data.PadRight(opts.TotalWidth, opts.PaddingChar),
            "REMOVEEMPTYLINE" => RemoveEmptyLines(data),
            _ => throw new InvalidOperationException("Unsupported string process method: " + request.Method)
        };
    }

    private static string RemoveEmptyLines(string data)
    {
        // Splitting on both \r and \n turns each CRLF into an empty piece, which the filter drops
        // along with real blank lines. For example, "a\r\n\r\nb" becomes "a\nb", so line endings
        // in the output are always \n.
        return string.Join('\n', data.Split(['\r', '\n']).Where(line => line.Length > 0));
    }
}
