namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 检查程序是否已启动请求。
/// </summary>
public sealed class CheckProcessExistsRequest
{
    /// <summary>
    /// 进程名称（不含 .exe 后缀）。
    /// </summary>
    public string ProcessName { get; init; }
    /// <summary>
    /// 进程 ID，优先于进程名称。
    /// </summary>
    public int ProcessId { get; init; }
    /// <summary>
    /// 是否包含存在状态输出。
    /// </summary>
    public bool IncludeIsExists { get; init; }
    /// <summary>
    /// 是否包含进程 ID 输出。
    /// </summary>
    public bool IncludeProcessId { get; init; }
}
