namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 文本替换选项。
/// </summary>
public sealed class ReplaceOptions
{
    /// <summary>
    /// 被替换的值是否转义。
    /// </summary>
    public bool EscapeOld { get; init; }
    /// <summary>
    /// 是否替换转义字符（&#92;n → 换行；&#92;t → 缩进；&#92;r → 回车）。
    /// </summary>
    public bool ReplaceEscapes { get; init; }
    /// <summary>
    /// 是否使用正则表达式替换。
    /// </summary>
    public bool UseRegex { get; init; }
    /// <summary>
    /// 正则：忽略大小写。
    /// </summary>
    public bool IgnoreCase { get; init; }
    /// <summary>
    /// 正则：单行模式。
    /// </summary>
    public bool SingleLine { get; init; }
    /// <summary>
    /// 正则：多行模式。
    /// </summary>
    public bool MultiLine { get; init; }
}
