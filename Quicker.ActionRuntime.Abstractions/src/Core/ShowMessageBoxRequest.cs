namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 显示消息框请求。
/// </summary>
public sealed class ShowMessageBoxRequest
{
    /// <summary>
    /// 消息框显示的消息文本。
    /// </summary>
    public required string Message { get; init; }
    /// <summary>
    /// 消息框选项。
    /// </summary>
    public UiMessageBoxOptions Options { get; init; }
}
