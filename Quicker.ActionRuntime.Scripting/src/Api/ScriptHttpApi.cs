/*
 * Gives scripts HTTP access: Get hands the URL straight to the context facade, while Request turns
 * a loose script options object into an HttpRequestOptions, runs it through HttpOperations.Execute
 * and returns the result as a dictionary. Request requires a url key, and every other key falls
 * back to a default when it is absent.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Core.Operations;
using Quicker.ActionRuntime.Scripting.Internal;

namespace Quicker.ActionRuntime.Scripting.Api;

/// <summary>
/// HTTP helpers backed by the host implementation in Core。/// </summary>
public sealed class ScriptHttpApi
{
    private readonly ScriptContextFacade _ctx;

    internal ScriptHttpApi(ScriptContextFacade ctx)
    {
        _ctx = ctx;
    }

    /// <summary>Run an HTTP GET request。/// </summary>
    public string Get(string url)
    {
        return _ctx.HttpGet(url);
    }

    /// <summary>Run an HTTP request with parameters。/// </summary>
    public Dictionary<string, object?> Request(object? options)
    {
        var raw = ScriptApiOptions.CreateInputs(options);
        // A missing "url" key and a url set to null both fail here, before any request is built.
        // An empty string still passes this check.
        if (!raw.TryGetValue("url", out var urlObj) || urlObj is null)
        {
            throw new ScriptHostException("HTTP request requires a url.");
        }

        // Defaults apply when a key is absent or null: method "GET", bodyType "JSON", empty header
        // and body, and expireSeconds 15, while contentType, ua and cookie stay null. The two
        // flags are false unless present and truthy. A non-numeric expireSeconds such as "abc"
        // makes Convert.ToInt32 throw FormatException.
        var request = new HttpRequestOptions
        {
            Url = urlObj.ToString() ?? string.Empty,
            Method = raw.TryGetValue("method", out var m) ? m?.ToString() ?? "GET" : "GET",
            Header = raw.TryGetValue("header", out var h) ? h?.ToString() ?? string.Empty : string.Empty,
            Body = raw.TryGetValue("body", out var b) ? b?.ToString() ?? string.Empty : string.Empty,
            BodyType = raw.TryGetValue("bodyType", out var bt) ? bt?.ToString() ?? "JSON" : "JSON",
            ContentType = raw.TryGetValue("contentType", out var ct) ? ct?.ToString() : null,
            UserAgent = raw.TryGetValue("ua", out var ua) ? ua?.ToString() : null,
            ExpireSeconds = raw.TryGetValue("expireSeconds", out var exp) && exp is not null ? Convert.ToInt32(exp) : 15,
            NoAutoRedirect = raw.TryGetValue("noAutoRedirect", out var noR) && Convert.ToBoolean(noR),
            SkipCertVerify = raw.TryGetValue("skipCertVerify", out var ssl) && Convert.ToBoolean(ssl),
            Cookie = raw.TryGetValue("cookie", out var cookie) ? cookie : null
        };

        var result = HttpOperations.Execute(request);
        // Keys are case-insensitive, so a script reading "StatusCode" or "statuscode" gets the
        // same entry.
        return new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
        {
            ["content"] = result.Content,
            ["statusCode"] = result.StatusCode,
            ["isSuccess"] = result.IsSuccess
        };
    }
}
