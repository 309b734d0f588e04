namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 打开 URL 请求。
/// </summary>
public sealed class OpenUrlRequest
{
    /// <summary>
    /// 要打开的 URL。
    /// </summary>
    public required string Url { get; init; }

    /// <summary>
    /// 使用的浏览器。留空时使用系统默认浏览器。
    /// 可指定浏览器可执行文件名如 "msedge.exe"，或通过 ExePath 属性指定完整路径。
    /// </summary>
    public string Browser { get; init; }

    /// <summary>
    /// 浏览器 EXE 完整路径。如果此属性不为空，则优先使用此属性指定的路径。
    /// </summary>
    public string ExePath { get; init; }

    /// <summary>
    /// 是否包含 success 输出。
    /// </summary>
    public bool IncludeSuccess { get; init; }
}
