namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 解析时间请求。
/// </summary>
public sealed class TimeParseRequest
{
    /// <summary>
    /// 原始时间字符串。
    /// </summary>
    public required string Text { get; init; }
    /// <summary>
    /// 解析选项。
    /// </summary>
    public TimeParseOptions Options { get; init; }
}
