namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 文本计数请求。
/// </summary>
public sealed class TextCounterRequest
{
    /// <summary>
    /// 文本内容。
    /// </summary>
    public string Content { get; init; }

    /// <summary>
    /// 是否包含行数输出。
    /// </summary>
    public bool IncludeLine { get; init; }

    /// <summary>
    /// 是否包含字符数输出。
    /// </summary>
    public bool IncludeChar { get; init; }

    /// <summary>
    /// 是否包含有效字符数（去除空格）输出。
    /// </summary>
    public bool IncludeVisibleChar { get; init; }

    /// <summary>
    /// 是否包含中文字符数输出。
    /// </summary>
    public bool IncludeCnChar { get; init; }
}
