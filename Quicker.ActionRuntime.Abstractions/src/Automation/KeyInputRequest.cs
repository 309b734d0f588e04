namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 键盘输入请求。
/// </summary>
public sealed class KeyInputRequest
{
    /// <summary>
    /// 键盘输入种类。
    /// </summary>
    public required KeyInputKind Operation { get; init; }

    /// <summary>
    /// 使用剪贴板粘贴输入的文本。
    /// </summary>
    public string Text { get; init; }

    /// <summary>
    /// 按下的键盘按键，支持修饰键如 {CTRL}。
    /// </summary>
    public string Keys { get; init; }
}
