/*
 * Replaces text for services and scripts, one pair at a time or in a batch. The work is done by
 * TextReader.Replace (ctx.Text, used by the compiled path), so both paths share one set of rules:
 * escapes, ignore-case, regex with a 2 s timeout, and batch lines "old|new", "old|||new" or a
 * first line "|=<delimiter>". Like the other facades whose Services adapter forwards without
 * ExecuteWithoutResolve, it does not ask RuntimeServices first.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Abstractions.Operations.Text;

namespace Quicker.ActionRuntime.Core.Operations;

/// <summary>
/// 文本替换门面：单个替换与批量替换。
/// </summary>
public static class TextReplaceOperations
{
    /// <summary>
    /// TextReader holds no state, so one instance serves every call.
    /// </summary>
    private static readonly TextReader Reader = new();

    /// <summary>
    /// 将文本中的 oldValue 替换为 newValue。
    /// </summary>
    /// <param name="input">输入文本。</param>
    /// <param name="oldValue">被替换的值。</param>
    /// <param name="newValue">替换后的值。</param>
    /// <param name="options">替换选项。</param>
    /// <returns>替换后的文本。</returns>
    public static string ReplaceSingle(string input, string oldValue, string newValue, ReplaceOptions? options = null)
    {
        return ReplaceSingle(new TextReplaceSingleRequest
        {
            Input = input,
            OldValue = oldValue,
            NewValue = newValue,
            Options = options
        });
    }

    /// <summary>
    /// 将文本中的 OldValue 替换为 NewValue。
    /// </summary>
    /// <param name="request">单个替换请求。</param>
    /// <returns>替换后的文本。</returns>
    public static string ReplaceSingle(TextReplaceSingleRequest request)
    {
        return Reader.Replace(request.Input, ToReaderOptions(request.Options, "single", request.OldValue, request.NewValue, null));
    }

    /// <summary>
    /// 按批量替换数据逐行替换，每行一对“旧值|新值”。
    /// </summary>
    /// <param name="request">批量替换请求。</param>
    /// <returns>替换后的文本。</returns>
    /// <exception cref="InvalidOperationException">批量数据为空或某行格式不正确时抛出。</exception>
    public static string ReplaceBatch(TextReplaceBatchRequest request)
    {
        return Reader.Replace(request.Input, ToReaderOptions(request.Options, "batch", string.Empty, string.Empty, request.BatchReplaceData));
    }

    private static StringReplaceOptions ToReaderOptions(ReplaceOptions? options, string mode, string? oldValue, string? newValue, string? batchData)
    {
        options ??= new ReplaceOptions();
        return new StringReplaceOptions
        {
            Mode = mode,
            Old = oldValue ?? string.Empty,
            New = newValue ?? string.Empty,
            BatchReplaceData = batchData,
            EscapeOld = options.EscapeOld,
            ReplaceEscapes = options.ReplaceEscapes,
            UseRegex = options.UseRegex,
            IgnoreCase = options.IgnoreCase,
            SingleLine = options.SingleLine,
            MultiLine = options.MultiLine
        };
    }
}
