namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 文本合并请求。
/// </summary>
public sealed class TextJoinRequest
{
    /// <summary>
    /// 要合并的列表（string[]、IEnumerable&lt;string&gt; 或 JArray）。
    /// </summary>
    public object List { get; init; }
    /// <summary>
    /// 分隔符。
    /// </summary>
    public string Separator { get; init; } = string.Empty;
    /// <summary>
    /// 分隔符是否转义。
    /// </summary>
    public bool EscapeSeparator { get; init; }
}
