namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 选中文件操作请求。
/// </summary>
public sealed class SelectFileInExplorerRequest
{
    /// <summary>
    /// 要选中的文件路径。
    /// </summary>
    public required string FilePath { get; init; }
}
