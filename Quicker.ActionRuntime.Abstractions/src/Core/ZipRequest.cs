namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 压缩/解压请求。
/// </summary>
public sealed class ZipRequest
{
    /// <summary>
    /// 操作类型。
    /// </summary>
    public required ZipOperationKind Operation { get; init; }
    /// <summary>
    /// 调用方提供的操作实例键。
    /// </summary>
    public string OperationKey { get; init; }
    /// <summary>
    /// 源文件或文件夹路径（Zip/ZipNoBase）。
    /// </summary>
    public string SourcePath { get; init; }
    /// <summary>
    /// 目标 ZIP 文件路径（Zip/ZipNoBase）。
    /// </summary>
    public string TargetZipFile { get; init; }
    /// <summary>
    /// 源 ZIP 文件路径（Unzip/ZipSubfiles）。
    /// </summary>
    public string SourceZipFile { get; init; }
    /// <summary>
    /// 输出目录路径（Unzip）。
    /// </summary>
    public string OutputPath { get; init; }
    /// <summary>
    /// ZIP 密码。
    /// </summary>
    public string Password { get; init; }
    /// <summary>
    /// 操作文件夹时是否覆盖已存在文件。
    /// </summary>
    public bool Overwrite { get; init; } = true;
    /// <summary>
    /// ZipFolder 操作是否保留基文件夹。
    /// </summary>
    public bool KeepBaseFolder { get; init; }
    /// <summary>
    /// 是否输出结果路径。
    /// </summary>
    public bool IncludeResultPath { get; init; }
}
