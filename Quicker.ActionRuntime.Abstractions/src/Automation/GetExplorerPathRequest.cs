namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 获取当前资源管理器路径请求。
/// </summary>
public sealed class GetExplorerPathRequest
{
    /// <summary>
    /// 是否包含路径输出。
    /// </summary>
    public bool IncludePath { get; init; }
}
