using System;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 文本格式化请求。
/// </summary>
public sealed class TextFormatRequest
{
    /// <summary>
    /// 格式字符串，使用 {0}、{1} 占位符。
    /// </summary>
    public string Format { get; init; } = "{0}";
    /// <summary>
    /// 格式参数。
    /// </summary>
    public object[] Args { get; init; } = Array.Empty<object>();
}
