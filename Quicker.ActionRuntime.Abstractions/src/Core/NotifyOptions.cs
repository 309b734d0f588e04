namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 泡泡通知选项。
/// </summary>
public sealed class NotifyOptions
{
    /// <summary>
    /// 通知类型：Warning / Error / Success / Info（默认）。
    /// </summary>
    public string Type { get; init; }
    /// <summary>
    /// 自定义样式 XAML 字符串。
    /// </summary>
    public string Style { get; init; }
    /// <summary>
    /// 最大显示行数。
    /// </summary>
    public int MaxLines { get; init; }
    /// <summary>
    /// 点击操作 ID。
    /// </summary>
    public string ClickAction { get; init; }
}
