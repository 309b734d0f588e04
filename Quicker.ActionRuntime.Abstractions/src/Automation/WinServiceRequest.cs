namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// Windows 服务控制请求。
/// </summary>
public sealed class WinServiceRequest
{
    /// <summary>
    /// Windows 服务操作种类。
    /// </summary>
    public required WinServiceOperationKind Operation { get; init; }

    /// <summary>
    /// Windows 服务名称。
    /// </summary>
    public required string ServiceName { get; init; }

    /// <summary>
    /// 是否额外输出启动状态文本。
    /// </summary>
    public bool IncludeStatus { get; init; }
}
