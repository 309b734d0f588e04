/*
 * Turns action-level HTTP options into core request options, runs the request, and maps the
 * response back to HttpRequestResult. A registered IHttpOperations service is used when one
 * resolves. Otherwise the static HttpOperations.Execute runs after the unsupported options are
 * checked. In both paths logger.Warning is passed as the warning callback.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Network;
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Core.Operations;
using HttpRequestOptions = Quicker.ActionRuntime.Abstractions.Operations.Network.HttpRequestOptions;
using CoreHttpRequestOptions = Quicker.ActionRuntime.Abstractions.Operations.Core.HttpRequestOptions;

namespace Quicker.ActionRuntime.Core;

internal sealed class HttpReader : IHttpReader
{
    private readonly IRuntimeLogger logger;

    public HttpReader(IRuntimeLogger logger)
    {
        this.logger = logger;
    }

    public HttpRequestResult Request(HttpRequestOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        if (RuntimeServices.TryResolve<IHttpOperations>(out var httpOperations))
        {
            return FromCoreResult(httpOperations.Execute(ToCoreOptions(options), logger.Warning));
        }

        // Checks only on the fallback path. A registered service gets the request without these
        // warnings or the SSE exception.
        WarnUnsupportedRequestOptions(options);
        return FromCoreResult(HttpOperations.Execute(ToCoreOptions(options), logger.Warning));
    }

    private void WarnUnsupportedRequestOptions(HttpRequestOptions options)
    {
        // SSE is the only option here that aborts the request. The others only log a warning.
        if (options.UseSse)
        {
            throw new InvalidOperationException("SSE 流式响应在 ActionRuntime 中尚未支持。");
        }

        if (options.ForceProxy) logger.Warning("forceProxy 在 ActionRuntime 中尚未支持，将使用系统默认代理设置。");
        if (options.ShowProgress) logger.Warning("showProgress 在 ActionRuntime 中尚未支持。");
        // Image and File result types only produce a warning, and the response content is still
        // returned as text.
        if (options.ResultType.Equals("Image", StringComparison.OrdinalIgnoreCase))
        {
            logger.Warning("图片结果类型在 ActionRuntime 中尚未支持，已写入文本结果。");
        }
        else if (options.ResultType.Equals("File", StringComparison.OrdinalIgnoreCase))
        {
            logger.Warning("文件结果类型在 ActionRuntime 中尚未支持，已写入文本结果。");
        }
    }

    /// <summary>
    /// Copies only connection and body settings. UseSse, ForceProxy, ShowProgress and ResultType
    /// have no core field and are dropped here.
    /// </summary>
    private static CoreHttpRequestOptions ToCoreOptions(HttpRequestOptions options)
    {
        return new CoreHttpRequestOptions
        {
            Url = options.Url,
            Method = options.Method,
            Header = options.Header,
            Body = options.Body,
            BodyType = options.BodyType,
            ContentType = options.ContentType,
            UserAgent = options.UserAgent,
            ExpireSeconds = options.ExpireSeconds,
            NoAutoRedirect = options.NoAutoRedirect,
            SkipCertVerify = options.SkipCertVerify,
            Cookie = options.Cookie
        };
    }

    /// <summary>
    /// The response Headers and Cookies are mapped to RespHeaders and RespCookies. Status, content
    /// and success are copied as they are.
    /// </summary>
    private static HttpRequestResult FromCoreResult(HttpResponseResult result)
    {
        return new HttpRequestResult
        {
            StatusCode = result.StatusCode,
            Content = result.Content,
            RespHeaders = result.Headers,
            RespCookies = result.Cookies,
            IsSuccess = result.IsSuccess
        };
    }
}
