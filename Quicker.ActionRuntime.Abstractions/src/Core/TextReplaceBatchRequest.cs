namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 多字符串批量替换请求。
/// </summary>
public sealed class TextReplaceBatchRequest
{
    /// <summary>
    /// 输入文本。
    /// </summary>
    public required string Input { get; init; }
    /// <summary>
    /// 替换规则，"旧值→新值" 格式。
    /// 分隔符由调用方约定，建议使用 "|" 或换行符分隔。
    /// </summary>
    public required string BatchReplaceData { get; init; }
    /// <summary>
    /// 替换选项。
    /// </summary>
    public ReplaceOptions Options { get; init; }
}
