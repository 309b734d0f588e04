namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 泡泡通知请求。
/// </summary>
public sealed class NotifyRequest
{
    /// <summary>
    /// 通知消息文本。
    /// </summary>
    public required string Message { get; init; }
    /// <summary>
    /// 泡泡通知选项。
    /// </summary>
    public NotifyOptions Options { get; init; }
}
