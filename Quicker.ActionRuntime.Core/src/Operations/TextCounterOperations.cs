/*
 * Counts lines, characters, visible characters and Chinese characters (as defined by the range
 * table) in one pass over the text. Execute calls Count once and copies only the counts the
 * request asks for into a case-insensitive dictionary under the keys "line", "char", "visableChar"
 * and "cnChar".
 */
using System;
using System.Collections.Generic;
using System.Text;
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

/// <summary>
/// 计算文本内容字符数的原子能力。
/// </summary>
public static class TextCounterOperations
{
    /// <summary>
    /// 中文字符对应的 Unicode 范围。
    /// </summary>
    private static readonly int[,] ChineseUnicodeRanges = new[,]
    {
        {0x4E00, 0x9FA5}, {0x9FA6, 0x9FCB}, {0x3400, 0x4DB5}, {0x20000, 0x2A6D6}, {0x2A700, 0x2B734}, {0x2B740, 0x2B81D},
        {0x2F00, 0x2FD5}, {0x2E80, 0x2EF3}, {0xF900, 0xFAD9}, {0x2F800, 0x2FA1D}, {0xE815, 0xE86F}, {0xE400, 0xE5E8},
        {0xE600, 0xE6CF}, {0x31C0, 0x31E3}, {0x2FF0, 0x2FFB}, {0x3105, 0x3120}, {0x31A0, 0x31BA}, {0x3007, 0x3007}
    };

    /// <summary>
    /// 执行文本计数纯算法。
    /// </summary>
    /// <param name="request">文本计数请求。</param>
    /// <returns>行数/总字符/有效字符/中文字符统计结果。</returns>
    /// <exception cref="ArgumentNullException">request 为空时抛出。</exception>
    public static TextCounterResult Execute(TextCounterRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Null content is treated as empty, so every count is zero in that case.
        var (line, charCount, visibleCharCount, cnCnt) = Count(request.Content ?? string.Empty);
        var result = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        if (request.IncludeLine) result["line"] = line;
        if (request.IncludeChar) result["char"] = charCount;
        if (request.IncludeVisibleChar) result["visableChar"] = visibleCharCount;
        if (request.IncludeCnChar) result["cnChar"] = cnCnt;
        return TextCounterResult.Ok(result);
    }

    internal static (int Line, int Char, int VisibleChar, int CnChar) Count(string? content)
    {
        if (string.IsNullOrEmpty(content))
            return (0, 0, 0, 0);

        var line = 1;
        var charCnt = 0;
        var visibleCharCnt = 0;
        var cnCnt = 0;
        foreach (var ch in content!.EnumerateRunes())
        {
            charCnt++;
            if (ch.Value == '\n') line++;
            // 排除控制字符、空白字符与零宽字符。
            if (!Rune.IsControl(ch) && !Rune.IsWhiteSpace(ch) && !IsZeroWidthChar(ch.Value))
            {
                visibleCharCnt++;
            }

            if (IsChineseCharacter(ch.Value)) cnCnt++;
        }

        return (line, charCnt, visibleCharCnt, cnCnt);
    }

    private static bool IsChineseCharacter(int ch)
    {
        // Each row is an inclusive [start, end] pair, and the check stops at the first range that
        // contains the character.
        for (var i = 0; i < ChineseUnicodeRanges.GetLength(0); i++)
        {
            if (ch >= ChineseUnicodeRanges[i, 0] && ch <= ChineseUnicodeRanges[i, 1])
                return true;
        }

        return false;
    }

    private static bool IsZeroWidthChar(int ch)
    {
        // The ranges are inclusive; a character inside them is left out of the visible count, in
        // the same way as control and whitespace characters.
        return ch == '\u200b' || (ch >= '\u200c' && ch <= '\u200f') ||
               (ch >= '\u2028' && ch <= '\u202e') || (ch >= '\u2060' && ch <= '\u206f');
    }
}
