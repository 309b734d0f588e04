namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 当前时间请求。
/// </summary>
public sealed class TimeNowRequest
{
    /// <summary>
    /// 是否返回 UTC 时间。
    /// </summary>
    public bool UseUtc { get; init; }
}
