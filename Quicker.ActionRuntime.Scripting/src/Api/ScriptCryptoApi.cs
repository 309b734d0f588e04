using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Scripting.Api;

/// <summary>
/// 可用脚本对外暴露的 JS 加密 API。
/// </summary>
public sealed class ScriptCryptoApi
{
    /// <summary>
    /// 计算指定文本的哈希值。
    /// </summary>
    /// <remarks>
    /// JS 示例：
    /// ```js
    /// const hash = ctx.crypto.hash(text, "SHA256");
    /// ```
    /// </remarks>
    /// <param name="input">待计算哈希的原始文本。</param>
    /// <param name="algorithm">哈希算法名称，例如 <c>MD5</c>、<c>SHA1</c>、<c>SHA256</c>、<c>SHA512</c>。</param>
    /// <returns>十六进制字符串形式的哈希值。</returns>
    public string Hash(string input, string algorithm = "SHA256")
    {
        return EncOperations.Hash(input, algorithm).Hex;
    }

    /// <summary>
    /// 使用指定密钥计算 HMAC 摘要。
    /// </summary>
    /// <remarks>
    /// 支持的算法名：<c>HMACMD5</c>、<c>HMACSHA1</c>、<c>HMACSHA256</c>、<c>HMACSHA512</c>。
    /// </remarks>
    /// <param name="input">待签名的原始文本。</param>
    /// <param name="key">HMAC 密钥。</param>
    /// <param name="algorithm">HMAC 算法名称。</param>
    /// <returns>十六进制字符串形式的 HMAC 摘要。</returns>
    public string Hmac(string input, string key, string algorithm = "HMACSHA256")
    {
        return EncOperations.Hmac(input, key, algorithm).Hex;
    }
}
