namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 路径操作请求。
/// </summary>
public sealed class PathExtractionRequest
{
    /// <summary>
    /// 路径操作种类。
    /// </summary>
    public required PathExtractionKind Operation { get; init; }

    /// <summary>
    /// 调用方提供的操作实例键，用于缓存或跨调用关联。
    /// </summary>
    public string OperationKey { get; init; }

    /// <summary>
    /// 输入路径，可为绝对路径或相对路径。
    /// </summary>
    public string Path { get; init; }

    /// <summary>
    /// 第二个输入路径，PathMerge 操作使用。
    /// </summary>
    public string Path2 { get; init; }

    /// <summary>
    /// 第三个输入路径，PathMerge 操作使用。
    /// </summary>
    public string Path3 { get; init; }

    /// <summary>
    /// 第四个输入路径，PathMerge 操作使用。
    /// </summary>
    public string Path4 { get; init; }

    /// <summary>
    /// ChangeExtension 操作使用的新扩展名，或者 PathReplace 操作的替换文本。
    /// </summary>
    public string NewExtension { get; init; }

    /// <summary>
    /// PathReplace 操作使用的新文件名，或者查找文本。
    /// </summary>
    public string NewFileName { get; init; }

    /// <summary>
    /// PathReplace 操作使用的新文件名（不含扩展名）。
    /// </summary>
    public string NewFileNameWithoutExt { get; init; }

    /// <summary>
    /// PathReplace 操作使用的新目录。
    /// </summary>
    public string NewDir { get; init; }

    /// <summary>
    /// 所有操作是否包含结果路径输出。
    /// </summary>
    public bool IncludeResultPath { get; init; }

    /// <summary>
    /// PathBreak 操作是否包含 name 输出。
    /// </summary>
    public bool IncludeName { get; init; }

    /// <summary>
    /// PathBreak 操作是否包含 nameNoExt 输出。
    /// </summary>
    public bool IncludeNameNoExt { get; init; }

    /// <summary>
    /// PathBreak 操作是否包含 directory 输出。
    /// </summary>
    public bool IncludeDirectory { get; init; }

    /// <summary>
    /// PathBreak 操作是否包含 extension 输出。
    /// </summary>
    public bool IncludeExtension { get; init; }
}
