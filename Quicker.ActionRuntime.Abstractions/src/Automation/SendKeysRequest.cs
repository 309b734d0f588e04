namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 发送按键请求。
/// </summary>
public sealed class SendKeysRequest
{
    /// <summary>
    /// 按键文本，支持修饰键如 {CTRL}、{ALT}、{SHIFT}。
    /// </summary>
    public required string Keys { get; init; }

    /// <summary>
    /// 按键间延时（毫秒）。
    /// </summary>
    public int DelayMs { get; init; }

    /// <summary>
    /// 发送模式：Combined（单次发送全部）或 Individual（逐个键发送）。
    /// </summary>
    public string Mode { get; init; }
}
