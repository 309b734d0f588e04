namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 等待按键请求。
/// </summary>
public sealed class WaitKeyboardRequest
{
    /// <summary>
    /// 要等待的按键名称。
    /// </summary>
    public required string Keys { get; init; }

    /// <summary>
    /// 等待超时时间（毫秒）。
    /// </summary>
    public int TimeoutMs { get; init; } = 5000;

    /// <summary>
    /// 是否包含当前按键状态输出。
    /// </summary>
    public bool IncludeIsPressed { get; init; }
}
