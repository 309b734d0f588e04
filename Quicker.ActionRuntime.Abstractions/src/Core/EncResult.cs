namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 哈希或 HMAC 计算结果。
/// </summary>
public sealed class EncResult
{
    /// <summary>
    /// 大写十六进制结果。
    /// </summary>
    public required string Hex { get; init; }

    /// <summary>
    /// Base64 结果。
    /// </summary>
    public required string Base64 { get; init; }
}
