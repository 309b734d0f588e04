using System;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 时间差计算请求。
/// </summary>
public sealed class TimeDiffRequest
{
    /// <summary>
    /// 起始时间。
    /// </summary>
    public required DateTime Start { get; init; }
    /// <summary>
    /// 结束时间。
    /// </summary>
    public required DateTime End { get; init; }
}
