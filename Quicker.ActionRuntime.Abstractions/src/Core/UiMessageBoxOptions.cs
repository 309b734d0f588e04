namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 消息框选项。
/// </summary>
public sealed class UiMessageBoxOptions
{
    /// <summary>
    /// 消息框标题。为空时使用 "Quicker"。
    /// </summary>
    public string Title { get; init; }
    /// <summary>
    /// 按钮组合，如 "OK"、"OKCancel"、"YesNo"、"YesNoCancel"、"RetryCancel"。
    /// </summary>
    public string Buttons { get; init; }
    /// <summary>
    /// 图标类型，如 "Information"、"Warning"、"Error"、"Question"。
    /// </summary>
    public string Icon { get; init; }
    /// <summary>
    /// 操作类型，决定输出格式。
    /// </summary>
    public string Operation { get; init; }
}
