namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 依赖检查请求。
/// </summary>
public sealed class DependencyCheckRequest
{
    /// <summary>
    /// 依赖包 ID 或命令名。
    /// </summary>
    public string PackageId { get; init; }

    /// <summary>
    /// 请求的最小版本；为空时表示任意版本满足需求。
    /// </summary>
    public string MinVersion { get; init; }

    /// <summary>
    /// 是否包含安装状态。
    /// </summary>
    public bool IncludeIsInstalled { get; init; }

    /// <summary>
    /// 是否包含已安装版本。
    /// </summary>
    public bool IncludeVersion { get; init; }

    /// <summary>
    /// 是否包含已安装路径。
    /// </summary>
    public bool IncludePackagePath { get; init; }
}
