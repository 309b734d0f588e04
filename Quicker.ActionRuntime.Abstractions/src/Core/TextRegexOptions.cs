namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 正则表达式匹配选项。
/// </summary>
public sealed class TextRegexOptions
{
    /// <summary>
    /// 是否忽略字母大小写。
    /// </summary>
    public bool IgnoreCase { get; init; }
    /// <summary>
    /// 是否单行模式。
    /// </summary>
    public bool SingleLine { get; init; }
    /// <summary>
    /// 是否多行模式。
    /// </summary>
    public bool MultiLine { get; init; }
    /// <summary>
    /// 是否从右向左匹配。
    /// </summary>
    public bool RightToLeft { get; init; }
}
