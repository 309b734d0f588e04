namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 选择路径对话框请求。
/// </summary>
public sealed class SelectPathRequest
{
    /// <summary>
    /// 是否选择文件夹（true 为文件夹对话框，false 为文件对话框）。
    /// </summary>
    public required bool IsFolder { get; init; }

    /// <summary>
    /// 对话框标题。
    /// </summary>
    public string Title { get; init; }

    /// <summary>
    /// 初始目录。
    /// </summary>
    public string InitialDirectory { get; init; }

    /// <summary>
    /// 文件过滤器，如 "图片文件(*.jpg;*.png)|*.jpg;*.png"。仅 IsFolder=false 时有效。
    /// </summary>
    public string Filter { get; init; }

    /// <summary>
    /// 是否多选。
    /// </summary>
    public bool MultiSelect { get; init; }

    /// <summary>
    /// 是否额外包含取消状态输出。
    /// </summary>
    public bool IncludeCancelled { get; init; }

    /// <summary>
    /// 是否额外包含单路径输出。
    /// </summary>
    public bool IncludePath { get; init; }

    /// <summary>
    /// 是否额外包含路径列表输出。
    /// </summary>
    public bool IncludePathList { get; init; }
}
