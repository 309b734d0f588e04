namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 文本正则匹配请求。
/// </summary>
public sealed class TextRegexMatchRequest
{
    /// <summary>
    /// 要匹配的文本。
    /// </summary>
    public required string Data { get; init; }
    /// <summary>
    /// 正则表达式模式。
    /// </summary>
    public required string Pattern { get; init; }
    /// <summary>
    /// 匹配选项。
    /// </summary>
    public TextRegexOptions Options { get; init; }
}
