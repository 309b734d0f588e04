/*
 * Request and result shapes of the network steps. HttpRequestOptions and HttpRequestResult are what
 * ctx.Http.Request takes and returns, and HttpOutputCatalog names the result property each HTTP step
 * output copies. The other requests and results, of the AI, cloud, download, HTTP server, OCR,
 * SMTP, translation and WebSocket services, are only named by those services' interfaces, so they
 * carry no members of their own; the results keep outputs in OperationResultBase.
 */
using System;
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Network;

// ========== Http ==========

/// <summary>
/// HTTP 步骤的请求选项。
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
    /// 请求头，每行一个 Key:Value。
    /// </summary>
    public string Header { get; init; } = "";

    /// <summary>
    /// 请求体内容。
    /// </summary>
    public string Body { get; init; } = "";

    /// <summary>
    /// 请求体类型，JSON 或 FormData。
    /// </summary>
    public string BodyType { get; init; } = "JSON";

    /// <summary>
    /// 自定义 Content-Type。为空时根据 BodyType 生成。
    /// </summary>
    public string? ContentType { get; init; }

    /// <summary>
    /// User-Agent 字符串。
    /// </summary>
    public string? UserAgent { get; init; }

    /// <summary>
    /// 超时秒数。
    /// </summary>
    public int ExpireSeconds { get; init; } = 100;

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
    public object? Cookie { get; init; }

    /// <summary>
    /// 是否按 SSE 流式读取响应。
    /// </summary>
    public bool UseSse { get; init; }

    /// <summary>
    /// 是否强制使用代理。
    /// </summary>
    public bool ForceProxy { get; init; }

    /// <summary>
    /// 是否显示进度。
    /// </summary>
    public bool ShowProgress { get; init; }

    /// <summary>
    /// 结果类型：Text、Image 或 File。
    /// </summary>
    public string ResultType { get; init; } = "Text";
}

/// <summary>
/// HTTP 步骤的请求结果。
/// </summary>
public sealed class HttpRequestResult
{
    /// <summary>
    /// HTTP 状态码。失败时为 0。
    /// </summary>
    public int StatusCode { get; init; }

    /// <summary>
    /// 响应文本内容。
    /// </summary>
    public string Content { get; init; } = "";

    /// <summary>
    /// 响应头。
    /// </summary>
    public Dictionary<string, object> RespHeaders { get; init; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// 响应中的 Cookie。
    /// </summary>
    public Dictionary<string, object> RespCookies { get; init; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// 是否成功。
    /// </summary>
    public bool IsSuccess { get; init; }
}

public sealed class HttpOutputBinding
{
    public required string StepOutputKey { get; init; }

    public required string ResultProperty { get; init; }
}

public static class HttpOutputCatalog
{
    /// <summary>
    /// ResultProperty names are spliced into generated code as plain text, so each must match a
    /// property of HttpRequestResult.
    /// </summary>
    public static IReadOnlyList<HttpOutputBinding> All { get; } =
    [
        Bind("statusCode", nameof(HttpRequestResult.StatusCode)),
        Bind("content", nameof(HttpRequestResult.Content)),
        Bind("respHeaders", nameof(HttpRequestResult.RespHeaders)),
        Bind("respCookies", nameof(HttpRequestResult.RespCookies)),
        Bind("isSuccess", nameof(HttpRequestResult.IsSuccess)),
    ];

    private static HttpOutputBinding Bind(string stepOutputKey, string resultProperty) => new()
    {
        StepOutputKey = stepOutputKey,
        ResultProperty = resultProperty,
    };
}

public sealed class HttpServerRequest { }

public sealed class HttpServerResult : OperationResultBase { }

// ========== Ai ==========

public sealed class AiInvokeRequest { }

public sealed class AiInvokeResult : OperationResultBase { }

// ========== Cloud ==========

public sealed class CloudDataRequest { }

public sealed class CloudObjectRequest { }

public sealed class TempCloudStoreRequest { }

/// <summary>
/// 云数据、云对象与临时云存储共用的结果。
/// </summary>
public sealed class CloudResult : OperationResultBase { }

// ========== Download ==========

public sealed class DownloadRequest { }

public sealed class DownloadResult : OperationResultBase { }

// ========== Ocr ==========

public sealed class OcrRequest { }

public sealed class MathOcrRequest { }

public sealed class OcrResult : OperationResultBase { }

// ========== Smtp ==========

public sealed class SmtpRequest { }

public sealed class SmtpResult : OperationResultBase { }

// ========== Translation ==========

public sealed class TranslationRequest { }

public sealed class TranslationResult : OperationResultBase { }

// ========== WebSocket ==========

public sealed class WebSocketRequest { }

public sealed class WebSocketResult : OperationResultBase { }
