namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 文件相关操作请求。
/// </summary>
public sealed class FileOperationRequest
{
    /// <summary>
    /// 文件操作种类。
    /// </summary>
    public required FileOperationKind Operation { get; init; }

    /// <summary>
    /// 调用方提供的操作实例键。
    /// </summary>
    public string OperationKey { get; init; }

    /// <summary>
    /// 源相对路径或绝对路径。
    /// </summary>
    public string SourcePath { get; init; }

    /// <summary>
    /// 目标路径。
    /// </summary>
    public string DestPath { get; init; }

    /// <summary>
    /// 文件匹配模式。
    /// </summary>
    public string Pattern { get; init; }

    /// <summary>
    /// 是否递归遍历。
    /// </summary>
    public bool Recursive { get; init; }

    /// <summary>
    /// 目标文件已存在时是否覆盖。
    /// </summary>
    public bool Overwrite { get; init; }

    /// <summary>
    /// 文件列表操作是否包含返回值列表。
    /// </summary>
    public bool IncludeFileList { get; init; }

    /// <summary>
    /// 目录列表操作是否包含返回值列表。
    /// </summary>
    public bool IncludeDirList { get; init; }

    /// <summary>
    /// 是否包含文件大小。
    /// </summary>
    public bool IncludeFileLength { get; init; }

    /// <summary>
    /// 是否包含创建时间。
    /// </summary>
    public bool IncludeCreationTime { get; init; }

    /// <summary>
    /// 是否包含最后修改时间。
    /// </summary>
    public bool IncludeLastWriteTime { get; init; }
}
