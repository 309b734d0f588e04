using System;
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// JSON 批量提取请求选项。
/// </summary>
public sealed class JsonExtractManyRequest
{
    /// <summary>
    /// JSON 字符串或 JsonNode。留空时调用方应改用共享上下文的 <c>jsonCtx</c>。
    /// </summary>
    public object Data { get; init; }

    /// <summary>
    /// JSON 路径表达式列表。
    /// </summary>
    public IReadOnlyList<string> Paths { get; init; } = Array.Empty<string>();

    /// <summary>
    /// 是否将 DateTime 类型的值转为字符串返回。
    /// </summary>
    public bool DateAsString { get; init; }
}
