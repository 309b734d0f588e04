namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 文本分隔请求。
/// </summary>
public sealed class TextSplitRequest
{
    /// <summary>
    /// 原文本。
    /// </summary>
    public required string Text { get; init; }
    /// <summary>
    /// 分隔选项。
    /// </summary>
    public SplitOptions Options { get; init; }
}
