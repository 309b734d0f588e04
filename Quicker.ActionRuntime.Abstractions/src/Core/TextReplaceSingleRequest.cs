namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 单字符串替换请求。
/// </summary>
public sealed class TextReplaceSingleRequest
{
    /// <summary>
    /// 输入文本。
    /// </summary>
    public required string Input { get; init; }
    /// <summary>
    /// 被替换的值。
    /// </summary>
    public required string OldValue { get; init; }
    /// <summary>
    /// 替换后的值。
    /// </summary>
    public required string NewValue { get; init; }
    /// <summary>
    /// 替换选项。
    /// </summary>
    public ReplaceOptions Options { get; init; }
}
