using System;
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// HTTP 响应结果。
/// </summary>
public sealed class HttpResponseResult
{
    /// <summary>
    /// HTTP 状态码。失败时为 0。
    /// </summary>
    public int StatusCode { get; init; }

    /// <summary>
    /// 是否成功。
    /// </summary>
    public bool IsSuccess { get; init; }

    /// <summary>
    /// 响应文本内容。
    /// </summary>
    public string Content { get; init; } = "";

    /// <summary>
    /// 响应头。
    /// </summary>
    public Dictionary<string, object> Headers { get; init; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// 响应中的 Cookie。
    /// </summary>
    public Dictionary<string, object> Cookies { get; init; } = new(StringComparer.OrdinalIgnoreCase);
}
