/*
 * Request and result shapes of the network steps. HttpRequestOptions and HttpRequestResult are what
 * ctx.Http.Request takes and returns, and HttpOutputCatalog names the result property each HTTP step
 * output copies. The other requests carry the inputs of the AI, cloud, download, HTTP server, OCR,
 * SMTP, translation and WebSocket services; their results keep outputs in OperationResultBase.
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

public sealed class HttpServerRequest
{
    public required HttpServerOperationKind Operation { get; init; }

    public string? OperationKey { get; init; }

    /// <summary>
    /// 监听前缀，如 http://127.0.0.1:8080/。
    /// </summary>
    public string? Prefix { get; init; }
}

public sealed class HttpServerResult : OperationResultBase
{
    public static HttpServerResult Ok(Dictionary<string, object> outputs = null) => Ok<HttpServerResult>(outputs);
    public static HttpServerResult Fail(string message) => Fail<HttpServerResult>(message);
}

// ========== Ai ==========

public sealed class AiInvokeRequest
{
    public required string Prompt { get; init; }

    public string? SystemPrompt { get; init; }

    public string? Model { get; init; }
}

public sealed class AiInvokeResult : OperationResultBase
{
    public static AiInvokeResult Ok(Dictionary<string, object> outputs = null) => Ok<AiInvokeResult>(outputs);
    public static AiInvokeResult Fail(string message) => Fail<AiInvokeResult>(message);
}

// ========== Cloud ==========

public sealed class CloudDataRequest
{
    public required CloudDataOperationKind Operation { get; init; }

    public string? OperationKey { get; init; }

    public string? Key { get; init; }

    public object? Value { get; init; }
}

public sealed class CloudObjectRequest
{
    public required CloudObjectOperationKind Operation { get; init; }

    public string? OperationKey { get; init; }

    public string? ObjectKey { get; init; }

    /// <summary>
    /// 上传的源文件或下载的目标文件。
    /// </summary>
    public string? FilePath { get; init; }
}

public sealed class TempCloudStoreRequest
{
    public required TempCloudStoreOperationKind Operation { get; init; }

    public string? OperationKey { get; init; }

    public string? Key { get; init; }

    public object? Value { get; init; }
}

/// <summary>
/// 云数据、云对象与临时云存储共用的结果。
/// </summary>
public sealed class CloudResult : OperationResultBase
{
    public static CloudResult Ok(Dictionary<string, object> outputs = null) => Ok<CloudResult>(outputs);
    public static CloudResult Fail(string message) => Fail<CloudResult>(message);
}

// ========== Download ==========

public sealed class DownloadRequest
{
    public required string Url { get; init; }

    public string? SavePath { get; init; }

    public bool Overwrite { get; init; }
}

public sealed class DownloadResult : OperationResultBase
{
    public static DownloadResult Ok(Dictionary<string, object> outputs = null) => Ok<DownloadResult>(outputs);
    public static DownloadResult Fail(string message) => Fail<DownloadResult>(message);
}

// ========== Ocr ==========

public sealed class OcrRequest
{
    /// <summary>
    /// 图片：文件路径、Base64 文本或图片对象。
    /// </summary>
    public object? Image { get; init; }

    public string? Language { get; init; }
}

public sealed class MathOcrRequest
{
    public object? Image { get; init; }
}

public sealed class OcrResult : OperationResultBase
{
    public static OcrResult Ok(Dictionary<string, object> outputs = null) => Ok<OcrResult>(outputs);
    public static OcrResult Fail(string message) => Fail<OcrResult>(message);
}

// ========== Smtp ==========

public sealed class SmtpRequest
{
    public required string Server { get; init; }

    public int Port { get; init; } = 25;

    public bool EnableSsl { get; init; }

    public string? UserName { get; init; }

    public string? Password { get; init; }

    public string? From { get; init; }

    public string? To { get; init; }

    public string? Subject { get; init; }

    public string? Body { get; init; }
}

public sealed class SmtpResult : OperationResultBase
{
    public static SmtpResult Ok(Dictionary<string, object> outputs = null) => Ok<SmtpResult>(outputs);
    public static SmtpResult Fail(string message) => Fail<SmtpResult>(message);
}

// ========== Translation ==========

public sealed class TranslationRequest
{
    public required string Text { get; init; }

    public string? From { get; init; }

    public string? To { get; init; }
}

public sealed class TranslationResult : OperationResultBase
{
    public static TranslationResult Ok(Dictionary<string, object> outputs = null) => Ok<TranslationResult>(outputs);
    public static TranslationResult Fail(string message) => Fail<TranslationResult>(message);
}

// ========== WebSocket ==========

public sealed class WebSocketRequest
{
    public required WebSocketOperationKind Operation { get; init; }

    public string? OperationKey { get; init; }

    public string? Url { get; init; }

    public string? Message { get; init; }

    public int TimeoutMs { get; init; } = 5000;
}

public sealed class WebSocketResult : OperationResultBase
{
    public static WebSocketResult Ok(Dictionary<string, object> outputs = null) => Ok<WebSocketResult>(outputs);
    public static WebSocketResult Fail(string message) => Fail<WebSocketResult>(message);
}
