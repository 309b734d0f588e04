namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 字符串处理请求。
/// </summary>
public sealed class StringProcessRequest
{
    /// <summary>
    /// 处理方法：Left/Right/Mid/PadLeft/PadRight/PadCenter/ToBase64/FromBase64。
    /// </summary>
    public required string Method { get; init; }
    /// <summary>
    /// 输入字符串。
    /// </summary>
    public string Data { get; init; } = string.Empty;
    /// <summary>
    /// 方法相关的额外参数。
    /// </summary>
    public StringProcessOptions Options { get; init; }
}
