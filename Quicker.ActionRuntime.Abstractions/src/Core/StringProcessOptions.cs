namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 字符串处理选项。
/// </summary>
public sealed class StringProcessOptions
{
    /// <summary>
    /// 截取起始位置（从零开始）。
    /// </summary>
    public int Start { get; init; }
    /// <summary>
    /// 截取长度。
    /// </summary>
    public int Length { get; init; }
    /// <summary>
    /// 填充总宽度。
    /// </summary>
    public int TotalWidth { get; init; }
    /// <summary>
    /// 居中嵌充字符，默认为空格。
    /// </summary>
    public char PaddingChar { get; init; } = ' ';
}
