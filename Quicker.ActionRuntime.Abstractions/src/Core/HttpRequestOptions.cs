namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// HTTP 请求选项。
/// </summary>
public sealed class HttpRequestOptions
{
    /// <summary>
    /// URL 地址。
    /// </summary>
    public required string Url { get; init; }

    /// <summary>
    /// HTTP 方法，如 GET/POST/PUT/DELETE。
    /// </summary>
    public string Method { get; init; } = "GET";

    /// <summary>
    /// 请求头，每行一个 Key:Value，以 ; 分隔。
    /// </summary>
    public string Header { get; init; } = "";

    /// <summary>
    /// 请求体内容。
    /// </summary>
    public string Body { get; init; } = "";

    /// <summary>
    /// 请求体类型，JSON 或 FormData。默认 JSON。
    /// </summary>
    public string BodyType { get; init; } = "JSON";

    /// <summary>
    /// 自定义 Content-Type 值。为空则根据 BodyType 自动生成。
    /// </summary>
    public string ContentType { get; init; }

    /// <summary>
    /// 超时秒数。默认 100 秒。
    /// </summary>
    public int ExpireSeconds { get; init; } = 100;

    /// <summary>
    /// User-Agent 字符串。为空时使用默认实现。
    /// </summary>
    public string UserAgent { get; init; }

    /// <summary>
    /// 是否禁用自动跳转。
    /// </summary>
    public bool NoAutoRedirect { get; init; }

    /// <summary>
    /// 是否跳过证书验证。
    /// </summary>
    public bool SkipCertVerify { get; init; }

    /// <summary>
    /// Cookie，可为字符串或名称-值对。
    /// </summary>
    public object Cookie { get; init; }
}
