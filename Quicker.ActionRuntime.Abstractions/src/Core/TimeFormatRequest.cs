using System;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 格式化时间请求。
/// </summary>
public sealed class TimeFormatRequest
{
    /// <summary>
    /// 要格式化的日期时间。
    /// </summary>
    public required DateTime Value { get; init; }
    /// <summary>
    /// .NET 标准格式字符串，如 "yyyy-MM-dd HH:mm:ss"。
    /// </summary>
    public string Format { get; init; }
}
