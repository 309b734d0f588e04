namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 显示输入框并获取用户输入的请求。
/// </summary>
public sealed class PromptRequest
{
    /// <summary>
    /// 输入框提示的消息文本。
    /// </summary>
    public required string Message { get; init; }
    /// <summary>
    /// 输入框选项。
    /// </summary>
    public PromptOptions Options { get; init; }
}
