namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 通过剪贴板粘贴文本请求。
/// </summary>
public sealed class PasteTextRequest
{
    /// <summary>
    /// 要粘贴的文本内容。
    /// </summary>
    public required string Content { get; init; }
    /// <summary>
    /// 粘贴操作的选项。
    /// </summary>
    public PasteTextOptions Options { get; init; }
}
