using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 监控目录变化请求。
/// </summary>
public sealed class FileSystemWatchRequest
{
    /// <summary>
    /// 监控的目录路径。
    /// </summary>
    public required string Path { get; init; }
    /// <summary>
    /// 文件匹配过滤器（如 <c>*.txt</c>）。
    /// </summary>
    public string Filter { get; init; }
    /// <summary>
    /// 是否监控子目录。
    /// </summary>
    public bool IncludeSubdirectories { get; init; }
    /// <summary>
    /// 要监控的事件类型列表（Created/Changed/Deleted/Renamed）。默认全部。
    /// </summary>
    public IReadOnlyList<string> Events { get; init; }
    /// <summary>
    /// 等待事件的超时毫秒数。
    /// </summary>
    public int TimeoutMs { get; init; }
}
