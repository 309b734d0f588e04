namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 获取选中文件请求。
/// </summary>
public sealed class GetSelectedFilesRequest
{
    /// <summary>
    /// 指定文件来源。为空时自动从剪贴板或资源管理器获取。
    /// </summary>
    public string Source { get; init; }

    /// <summary>
    /// 是否包含文件路径列表输出。
    /// </summary>
    public bool IncludeFileList { get; init; }
}
