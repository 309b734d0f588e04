namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 发送消息到窗口请求。
/// </summary>
public sealed class SendMessageRequest
{
    /// <summary>
    /// 目标窗口句柄。
    /// </summary>
    public nint WindowHandle { get; init; }

    /// <summary>
    /// 消息代码。
    /// </summary>
    public int Message { get; init; }

    /// <summary>
    /// WParam 参数。
    /// </summary>
    public nint WParam { get; init; }

    /// <summary>
    /// LParam 参数。
    /// </summary>
    public nint LParam { get; init; }

    /// <summary>
    /// 是否包含返回值输出。
    /// </summary>
    public bool IncludeReturnValue { get; init; }
}
