/*
 * Hashes UTF-8 text, either plainly or with a key, and returns the digest as lowercase hex and as
 * Base64. The string overloads only wrap their arguments in request objects. A null input or key
 * is treated as empty, algorithm names are matched case-insensitively, and an unknown name throws
 * InvalidOperationException to the caller.
 */
using System.Security.Cryptography;
using System.Text;
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

public static class EncOperations
{
    public static EncResult Hash(string input, string hashType = "SHA256")
    {
        return Hash(new EncHashRequest
        {
            Input = input,
            HashType = hashType
        });
    }

    public static EncResult Hash(EncHashRequest request)
    {
        var data = Encoding.UTF8.GetBytes(request.Input ?? string.Empty);
        var hash = ComputeHash(data, request.HashType);
        return ToResult(hash);
    }

    public static EncResult Hmac(string input, string key, string hmacType = "HMACSHA256")
    {
        return Hmac(new EncHmacRequest
        {
            Input = input,
            Key = key,
            HmacType = hmacType
        });
    }

    public static EncResult Hmac(EncHmacRequest request)
    {
        var data = Encoding.UTF8.GetBytes(request.Input ?? string.Empty);
        var hmac = ComputeHmac(data, request.Key ?? string.Empty, request.HmacType);
        return ToResult(hmac);
    }

    /// <summary>
    /// For example, the bytes AB 01 give Hex "ab01" and Base64 "qwE=".
    /// </summary>
    private static EncResult ToResult(byte[] bytes)
    {
        var hex = Convert.ToHexString(bytes).ToLowerInvariant();
        var base64 = Convert.ToBase64String(bytes);
        return new EncResult
        {
            Hex = hex,
            Base64 = base64
        };
    }

    private static byte[] ComputeHash(byte[] input, string hashType)
    {
        // "sha256" and "SHA256" both select SHA-256; the local helper disposes each algorithm
        // instance once its single hash is computed.
        return hashType.ToUpperInvariant() switch
        {
            "MD5" => ComputeHashCore(MD5.Create(), input),
            "SHA1" => ComputeHashCore(SHA1.Create(), input),
            "SHA256" => ComputeHashCore(SHA256.Create(), input),
            "SHA384" => ComputeHashCore(SHA384.Create(), input),
            "SHA512" => ComputeHashCore(SHA512.Create(), input),
            _ => throw new InvalidOperationException($"Unsupported hash algorithm: {hashType}")
        };

        static byte[] ComputeHashCore(HashAlgorithm algorithm, byte[] data)
        {
            using var _ = algorithm;
            return algorithm.ComputeHash(data);
        }
    }

    private static byte[] ComputeHmac(byte[] input, string key, string hmacType)
    {
        // The key is the UTF-8 bytes of the key text, so an empty key still yields a digest. Names
        // need the HMAC prefix here, so "SHA256" throws.
        return hmacType.ToUpperInvariant() switch
        {
            "HMACMD5" => ComputeHmacCore(new HMACMD5(Encoding.UTF8.GetBytes(key)), input),
            "HMACSHA1" => ComputeHmacCore(new HMACSHA1(Encoding.UTF8.GetBytes(key)), input),
            "HMACSHA256" => ComputeHmacCore(new HMACSHA256(Encoding.UTF8.GetBytes(key)), input),
            "HMACSHA384" => ComputeHmacCore(new HMACSHA384(Encoding.UTF8.GetBytes(key)), input),
            "HMACSHA512" => ComputeHmacCore(new HMACSHA512(Encoding.UTF8.GetBytes(key)), input),
            _ => throw new InvalidOperationException($"Unsupported HMAC algorithm: {hmacType}")
        };

        static byte[] ComputeHmacCore(HMAC hmacAlgorithm, byte[] data)
        {
            using var _ = hmacAlgorithm;
            return hmacAlgorithm.ComputeHash(data);
        }
    }
}
