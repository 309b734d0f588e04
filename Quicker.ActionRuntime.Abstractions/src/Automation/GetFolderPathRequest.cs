namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 获取特殊文件夹路径请求。
/// </summary>
public sealed class GetFolderPathRequest
{
    /// <summary>
    /// 文件夹类型（如 ApplicationData 等 .NET SpecialFolder 枚举值名称）。
    /// </summary>
    public required string FolderKind { get; init; }

    /// <summary>
    /// 是否包含路径输出。
    /// </summary>
    public bool IncludePath { get; init; }
}
