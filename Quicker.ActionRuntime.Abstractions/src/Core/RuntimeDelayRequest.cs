using System;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 延时等待请求。
/// </summary>
public sealed class RuntimeDelayRequest
{
    /// <summary>
    /// 延治的毫秒数。
    /// </summary>
    public int Milliseconds { get; init; }

    /// <summary>
    /// 取消检查回调。当延时期间请求取消时返回 true。
    /// <c>null</c> 表示不可用取消。
    /// </summary>
    public Func<bool> ShouldStop { get; init; }
}
