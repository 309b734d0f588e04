namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 粘贴文本选项。
/// </summary>
public sealed class PasteTextOptions
{
    /// <summary>
    /// 粘贴后是否自动附加换行符。
    /// </summary>
    public bool AppendReturn { get; init; }
    /// <summary>
    /// 粘贴操作的方式。clipboard（默认）通过剪贴板粘贴，sendKeysDirect 直接通过键盘发送。
    /// </summary>
    public string Method { get; init; }
    /// <summary>
    /// 逐字输入时每个字符之间的延治毫秒数。
    /// </summary>
    public int DelayBetweenCharMs { get; init; }
    /// <summary>
    /// 粘贴前等待毫秒，保证目标窗口准备好。
    /// </summary>
    public int DelayBeforePasteMs { get; init; } = 50;
    /// <summary>
    /// 粘贴后等待毫秒。
    /// </summary>
    public int DelayAfterPasteMs { get; init; } = 10;
    /// <summary>
    /// 是否从联想词联想列表中排除该历史."HideInHistory"。
    /// </summary>
    public bool HideInHistory { get; init; }
}
