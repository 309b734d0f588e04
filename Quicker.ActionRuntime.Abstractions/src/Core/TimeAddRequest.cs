using System;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 添加时间偏移请求。
/// </summary>
public sealed class TimeAddRequest
{
    /// <summary>
    /// 被偏移的时间。
    /// </summary>
    public required DateTime Time { get; init; }
    /// <summary>
    /// 添加偏移选项。
    /// </summary>
    public TimeAddOptions Options { get; init; }
}
