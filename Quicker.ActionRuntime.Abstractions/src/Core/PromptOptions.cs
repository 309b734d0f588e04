namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 输入框选项。
/// </summary>
public sealed class PromptOptions
{
    /// <summary>
    /// 默认值。
    /// </summary>
    public string DefaultValue { get; init; }
    /// <summary>
    /// 标题。
    /// </summary>
    public string Title { get; init; }
    /// <summary>
    /// 提示文字。
    /// </summary>
    public string Prompt { get; init; }
}
