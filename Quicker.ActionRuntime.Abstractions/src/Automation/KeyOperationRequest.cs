namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 按键状态操作请求。
/// </summary>
public sealed class KeyOperationRequest
{
    /// <summary>
    /// 键盘操作种类。
    /// </summary>
    public required KeyOperationKind Operation { get; init; }

    /// <summary>
    /// 按键名称（如 "A"、"CTRL"、"F1" 等）。
    /// </summary>
    public string Key { get; init; }

    /// <summary>
    /// 修饰键组合（如 "CTRL+SHIFT"），格式：CTRL, ALT, SHIFT 用 + 连接。
    /// </summary>
    public string Modifiers { get; init; }
}
