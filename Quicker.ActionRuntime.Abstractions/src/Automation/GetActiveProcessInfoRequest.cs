namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 获取当前活动进程信息请求。
/// </summary>
public sealed class GetActiveProcessInfoRequest
{
    /// <summary>
    /// 是否包含进程名称输出。
    /// </summary>
    public bool IncludeName { get; init; }
    /// <summary>
    /// 是否包含进程 ID 输出。
    /// </summary>
    public bool IncludeProcessId { get; init; }
    /// <summary>
    /// 是否包含可执行文件完整路径输出。
    /// </summary>
    public bool IncludePath { get; init; }
}
