/*
 * Sends an HTTP request built from the step inputs and writes the status code, body text, response
 * headers, cookies and a success flag to the outputs. SSE is refused, and other options the
 * runtime lacks only log warnings. The request goes to the IHttpOperations registered in the
 * context when there is one, and otherwise to HttpOperationsService, which forwards to the static
 * HttpOperations core. The step returns Success whatever the HTTP outcome, so callers must read
 * isSuccess.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Abstractions.Models;
using HttpRequestOptions = Quicker.ActionRuntime.Abstractions.Operations.Core.HttpRequestOptions;

namespace Quicker.ActionRuntime.Core.Modules.Network;

public sealed class HttpStepModule : RuntimeAttributeStepModule<HttpStepModule.Params>
{
    public const string StepKey = "sys:http";

    public override string StepRunnerKey => StepKey;

    protected override StepResult ExecuteInternal(Params p)
    {
        // SSE is the only option that fails the step, and it is checked before any request is
        // sent.
        if (p.UseSse)
        {
            return StepResult.Failed("SSE 流式响应在 ActionRuntime 中尚未支持。");
        }
        // forceProxy and showProgress only produce warnings; the request is still sent as usual.
        if (p.ForceProxy)
        {
            p.Context.Logger.Warning("forceProxy 在 ActionRuntime 中尚未支持，将使用系统默认代理设置。");
        }
        if (p.ShowProgress)
        {
            p.Context.Logger.Warning("showProgress 在 ActionRuntime 中尚未支持。");
        }

        IHttpOperations httpOperations;
        // A registered implementation wins; otherwise a new HttpOperationsService is created on
        // each run.
        if (!p.Context.Operations.TryGet<IHttpOperations>(out var resolvedHttpOperations))
        {
            httpOperations = new HttpOperationsService();
        }
        else
        {
            httpOperations = resolvedHttpOperations;
        }
        // Logger.Warning is passed in so that warnings raised during the request reach the step's
        // log.
        var result = httpOperations.Execute(new HttpRequestOptions
        {
            Url = p.Url,
            Method = p.Method,
            Header = p.Header,
            Body = p.Body,
            BodyType = p.BodyType,
            ContentType = p.ContentType,
            UserAgent = p.UserAgent,
            ExpireSeconds = p.ExpireSeconds,
            NoAutoRedirect = p.NoAutoRedirect,
            SkipCertVerify = p.SkipCertVerify,
            Cookie = p.Cookie
        }, p.Context.Logger.Warning);
        // Image and File result types, matched ignoring case, only log a warning, and the body is
        // still written as text below.
        if (p.ResultType.Equals("Image", StringComparison.OrdinalIgnoreCase))
        {
            p.Context.Logger.Warning("图片结果类型在 ActionRuntime 中尚未支持，已写入文本结果。");
        }
        else if (p.ResultType.Equals("File", StringComparison.OrdinalIgnoreCase))
        {
            p.Context.Logger.Warning("文件结果类型在 ActionRuntime 中尚未支持，已写入文本结果。");
        }
        // All five outputs are written whether or not the request succeeded.
        p.SetStatusCode(result.StatusCode);
        p.SetContent(result.Content);
        p.SetRespHeaders(result.Headers);
        p.SetRespCookies(result.Cookies);
        p.SetIsSuccess(result.IsSuccess);
        return StepResult.Success;
    }

    public sealed class Params : RuntimeStepParams
    {
        public Params(ActionStep step, Abstractions.IRuntimeContext context) : base(step, context)
        {
        }

        // The step writes isSuccess itself; the standard outputs only report a failed step.
        public override void ApplyStandardOutputs(StepResult result)
        {
            if (!result.IsSuccess) base.ApplyStandardOutputs(result);
        }

        /// <summary>
        /// Each property reads its input again on every access, with no caching; Url, Method and
        /// the rest are read once here when the options are built.
        /// </summary>
        public string Url => StepParamReader.ReadInputString(Context, Step, "url") ?? string.Empty;
        /// <summary>
        /// The method defaults to "GET" and the body type to "JSON" when those inputs are missing.
        /// </summary>
        public string Method => StepParamReader.ReadInputString(Context, Step, "method") ?? "GET";
        public string Header => StepParamReader.ReadInputString(Context, Step, "header") ?? string.Empty;
        public string Body => StepParamReader.ReadInputString(Context, Step, "body") ?? string.Empty;
        public string BodyType => StepParamReader.ReadInputString(Context, Step, "bodyType") ?? "JSON";
        public string? ContentType => StepParamReader.ReadInputString(Context, Step, "contentType");
        public string? UserAgent => StepParamReader.ReadInputString(Context, Step, "ua");
        /// <summary>
        /// Without an expireSeconds input the timeout value passed on is 100.
        /// </summary>
        public int ExpireSeconds => StepParamReader.ReadInputInt32(Context, Step, "expireSeconds", 100);
        public bool NoAutoRedirect => StepParamReader.ReadInputBoolean(Context, Step, "noAutoRedirect");
        public bool SkipCertVerify => StepParamReader.ReadInputBoolean(Context, Step, "skipCertVerify");
        public bool UseSse => StepParamReader.ReadInputBoolean(Context, Step, "useSSE");
        public bool ForceProxy => StepParamReader.ReadInputBoolean(Context, Step, "forceProxy");
        public bool ShowProgress => StepParamReader.ReadInputBoolean(Context, Step, "showProgress");
        /// <summary>
        /// The cookie is read as a raw object instead of a string, so whatever value the input
        /// holds is passed through.
        /// </summary>
        public object? Cookie => StepParamReader.ReadInput(Context, Step, "cookie");
        public string ResultType => StepParamReader.ReadInputString(Context, Step, "resultType") ?? "Text";
        public void SetStatusCode(int value) => StepParamReader.WriteOutput(Context, Step, "statusCode", value);
        public void SetContent(string value) => StepParamReader.WriteOutput(Context, Step, "content", value);
        public void SetRespHeaders(Dictionary<string, object?> value) => StepParamReader.WriteOutput(Context, Step, "respHeaders", value);
        public void SetRespCookies(Dictionary<string, object?> value) => StepParamReader.WriteOutput(Context, Step, "respCookies", value);
        public void SetIsSuccess(bool value) => StepParamReader.WriteOutput(Context, Step, "isSuccess", value);
    }
}

/// <summary>
/// Adapts the static HttpOperations methods to IHttpOperations, in both sync and async forms, so
/// the step has an implementation when the context has none registered.
/// </summary>
internal sealed class HttpOperationsService : IHttpOperations
{
    public HttpResponseResult Execute(HttpRequestOptions options, Action<string>? logWarning = null)
    {
        return Operations.HttpOperations.ExecuteCore(options, logWarning);
    }

    public Task<HttpResponseResult> ExecuteAsync(HttpRequestOptions options, Action<string>? logWarning = null)
    {
        return Operations.HttpOperations.ExecuteCoreAsync(options, logWarning);
    }
}
