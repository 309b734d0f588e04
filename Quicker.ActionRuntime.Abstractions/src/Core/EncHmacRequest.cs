namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// HMAC 计算请求。
/// </summary>
public sealed class EncHmacRequest
{
    /// <summary>
    /// 输入字符串。
    /// </summary>
    public required string Input { get; init; }

    /// <summary>
    /// HMAC 密钥。
    /// </summary>
    public required string Key { get; init; }

    /// <summary>
    /// HMAC 算法名称。
    /// </summary>
    public string HmacType { get; init; } = "HMACSHA256";
}
