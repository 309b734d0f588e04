namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 哈希计算请求。
/// </summary>
public sealed class EncHashRequest
{
    /// <summary>
    /// 输入字符串。
    /// </summary>
    public required string Input { get; init; }

    /// <summary>
    /// 哈希算法名称。
    /// </summary>
    public string HashType { get; init; } = "SHA256";
}
