/*
 * Sends one HTTP request described by HttpRequestOptions and returns status, body text, headers
 * and cookies. Both Execute and ExecuteAsync first use a test backend when one is set, then a
 * registered IHttpOperations service, and only then the built-in HttpClient path. The test backend
 * is a static field, so setting it redirects every caller in the process until it is cleared. The
 * built-in path builds a fresh handler and client per call, applies headers before the body so
 * that content headers carry over, and reads the whole response as UTF-8.
 */
using System.Net;
using System.Text;
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using HttpRequestOptions = Quicker.ActionRuntime.Abstractions.Operations.Core.HttpRequestOptions;

namespace Quicker.ActionRuntime.Core.Operations;

public static class HttpOperations
{
    /// <summary>
    /// Shared by all callers; null means no interception.
    /// </summary>
    private static IHttpRequestBackend? _testBackend;

    /// <summary>
    /// Sets a test backend that intercepts all HTTP operations.
    /// When set, HttpOperations.Execute and ExecuteAsync delegate to this backend.
    /// Tests should call ClearTestBackend() when done.
    /// </summary>
    public static void SetTestBackend(IHttpRequestBackend? backend)
    {
        _testBackend = backend;
    }

    /// <summary>
    /// Clears the test backend, returning to real HTTP execution.
    /// </summary>
    public static void ClearTestBackend()
    {
        _testBackend = null;
    }

    public static HttpResponseResult Execute(HttpRequestOptions options, Action<string?>? logWarning = null)
    {
        if (_testBackend is not null)
            return _testBackend.Execute(options, logWarning);

        // A registered service takes the request only when no test backend is set.
        if (RuntimeServices.TryResolve<IHttpOperations>(out var ops))
            return ops.Execute(options, logWarning);

        return ExecuteCore(options, logWarning);
    }

    public static async Task<HttpResponseResult> ExecuteAsync(HttpRequestOptions options, Action<string?>? logWarning = null)
    {
        // The backend only has a synchronous method, so the async path calls it directly and
        // returns its completed result.
        if (_testBackend is not null)
            return _testBackend.Execute(options, logWarning);

        if (RuntimeServices.TryResolve<IHttpOperations>(out var ops))
            return await ops.ExecuteAsync(options, logWarning).ConfigureAwait(false);

        return await ExecuteCoreAsync(options, logWarning).ConfigureAwait(false);
    }

    internal static HttpResponseResult ExecuteCore(HttpRequestOptions options, Action<string?>? logWarning = null)
    {
        ArgumentNullException.ThrowIfNull(options);
        // Rejects null options and a blank URL before any backend or network use.
        if (string.IsNullOrWhiteSpace(options.Url))
            throw new InvalidOperationException("网址不能为空。");

        // Checked again because ExecuteCore is internal and can be called directly.
        if (_testBackend is not null)
            return _testBackend.Execute(options, logWarning);

        // Blocks on the async core; GetResult rethrows the original exception rather than an
        // AggregateException.
        return ExecuteCoreAsync(options, logWarning).GetAwaiter().GetResult();
    }

    internal static async Task<HttpResponseResult> ExecuteCoreAsync(HttpRequestOptions options, Action<string?>? logWarning = null)
    {
        if (_testBackend is not null)
            return _testBackend.Execute(options, logWarning);

        // A null method means GET, and upper-casing makes "post" into "POST" so ApplyBody's method
        // checks match.
        var method = (options.Method ?? "GET").ToUpperInvariant();
        // Handler and client are disposed at the end of each call. The cookie container is
        // therefore new every time, and no cookies survive between requests.
        using var handler = CreateHandler(options.SkipCertVerify, options.NoAutoRedirect);
        using var client = new HttpClient(handler)
        {
            Timeout = TimeSpan.FromSeconds(Math.Max(1, options.ExpireSeconds))
        };

        if (!string.IsNullOrWhiteSpace(options.UserAgent))
            client.DefaultRequestHeaders.UserAgent.ParseAdd(options.UserAgent);

        using var request = new HttpRequestMessage(new HttpMethod(method), options.Url);
        // Headers come first so that content headers can sit on placeholder content until
        // ApplyBody replaces it. ApplyCookies builds a Uri from the URL, so the URL must be
        // absolute.
        ApplyHeaders(request, options.Header);
        ApplyCookies(handler, options.Url!, options.Cookie);
        ApplyBody(request, method, options.Body, options.BodyType, options.ContentType);

        // Returns once headers arrive; the body is then read in full into bytes.
        using var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
        var bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
        // Always decoded as UTF-8, whatever charset the response declares.
        var content = Encoding.UTF8.GetString(bytes);

        // A non-2xx status does not throw; IsSuccess is false for it.
        return new HttpResponseResult
        {
            StatusCode = (int)response.StatusCode,
            Content = content,
            IsSuccess = response.IsSuccessStatusCode,
            Headers = BuildHeaderDictionary(response.Headers, response.Content.Headers),
            Cookies = BuildCookieDictionary(handler.CookieContainer, options.Url!)
        };
    }

    private static HttpClientHandler CreateHandler(bool skipCertVerify, bool noAutoRedirect)
    {
        // The same container sends the request cookies and collects the cookies the server sets.
        var handler = new HttpClientHandler
        {
            AutomaticDecompression = DecompressionMethods.All,
            AllowAutoRedirect = !noAutoRedirect,
            CookieContainer = new CookieContainer(),
            UseCookies = true
        };

        // With skipCertVerify, any server certificate is accepted.
        if (skipCertVerify)
            handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;

        return handler;
    }

    private static void ApplyHeaders(HttpRequestMessage request, string? headerText)
    {
        if (string.IsNullOrWhiteSpace(headerText))
            return;

        // Header text holds one "Name: value" per line; blank lines are dropped.
        foreach (var line in headerText.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries))
        {
            var index = line.IndexOf(':');
            // Lines with no colon, or with a colon first, are skipped.
            if (index <= 0)
                continue;
            var name = line[..index].Trim();
            // The value is everything after the first colon, untrimmed here: "Accept: x" gives "
            // x".
            var value = line.Length > index + 1 ? line[(index + 1)..] : string.Empty;
            // Names the request headers refuse, such as Content-Type, go to content headers. An
            // empty ByteArrayContent is created to hold them if the request has no content yet.
            if (!request.Headers.TryAddWithoutValidation(name, value))
            {
                request.Content ??= new ByteArrayContent([]);
                request.Content.Headers.TryAddWithoutValidation(name, value);
            }
        }
    }

    private static void ApplyCookies(HttpClientHandler handler, string url, object? cookieValue)
    {
        if (cookieValue is null)
            return;

        var uri = new Uri(url);
        // In dictionary form, each entry becomes a cookie, and a null value becomes an empty
        // string.
        if (cookieValue is IDictionary<string, object?> dict)
        {
            foreach (var pair in dict)
                handler.CookieContainer.Add(uri, new Cookie(pair.Key, pair.Value?.ToString() ?? string.Empty));
            return;
        }

        var text = cookieValue.ToString();
        if (string.IsNullOrWhiteSpace(text))
            return;

        // In text form, "a=1; b=x=y;" loses its trailing semicolon and splits into a="1" and
        // b="x=y". Names are trimmed and values are not.
        foreach (var item in text.TrimEnd(';').Split(';'))
        {
            var parts = item.Split('=', 2);
            var name = parts[0].Trim();
            var value = parts.Length > 1 ? parts[1] : string.Empty;
            handler.CookieContainer.Add(uri, new Cookie(name, value));
        }
    }

    private static void ApplyBody(HttpRequestMessage request, string method, string? body, string? bodyType, string? contentType)
    {
        // With no body, any placeholder content from ApplyHeaders stays on the request as it is.
        if (method is "GET" or "HEAD" or "OPTIONS" || string.IsNullOrEmpty(body))
            return;

        // Content headers from the header text sit on a placeholder content until the body
        // replaces it; they are carried over and take the place of the body's own.
        var headerContent = request.Content;

        if (bodyType!.Equals("FORM", StringComparison.OrdinalIgnoreCase))
        {
            // The form body splits on CR, LF and '&'. Each key and value is URL-decoded before
            // FormUrlEncodedContent encodes them again, so "a=1%202&b" gives ("a", "1 2") and
            // ("b", "").
            var parts = body.Split(['\r', '\n', '&'], StringSplitOptions.RemoveEmptyEntries);
            var pairs = new List<KeyValuePair<string?, string?>>();
            foreach (var part in parts)
            {
                var sep = part.Split('=', 2);
                pairs.Add(new KeyValuePair<string?, string?>(Uri.UnescapeDataString(sep[0]), sep.Length > 1 ? Uri.UnescapeDataString(sep[1]) : string.Empty));
            }
            request.Content = new FormUrlEncodedContent(pairs);
            CopyContentHeaders(headerContent, request.Content);
            return;
        }

        // A JSON body defaults to application/json and any other type to text/plain. An explicit
        // contentType overrides both.
        var resolvedContentType = bodyType!.Equals("JSON", StringComparison.OrdinalIgnoreCase)
            ? contentType ?? "application/json"
            : contentType ?? "text/plain";
        request.Content = new StringContent(body, Encoding.UTF8, resolvedContentType);
        CopyContentHeaders(headerContent, request.Content);
    }

    private static void CopyContentHeaders(HttpContent? from, HttpContent to)
    {
        if (from is null)
            return;

        foreach (var header in from.Headers.NonValidated)
        {
            // Removing first lets the header-text value replace the body's own. "Content-Type:
            // application/xml" over a JSON body is sent as application/xml.
            to.Headers.Remove(header.Key);
            to.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }
    }

    private static Dictionary<string, object?> BuildHeaderDictionary(System.Net.Http.Headers.HttpResponseHeaders responseHeaders, System.Net.Http.Headers.HttpContentHeaders? contentHeaders)
    {
        // Keys are case-insensitive, and multiple values are joined with ", ". Content headers
        // come second, so they overwrite a response header of the same name.
        var dict = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        foreach (var header in responseHeaders)
            dict[header.Key] = string.Join(", ", header.Value);
        if (contentHeaders is not null)
        {
            foreach (var header in contentHeaders)
                dict[header.Key] = string.Join(", ", header.Value);
        }
        return dict;
    }

    private static Dictionary<string, object?> BuildCookieDictionary(CookieContainer container, string url)
    {
        var dict = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        // Cookies are returned from the container only when they match the request URL, covering
        // both those sent and those the server set. A later cookie with a repeated name overwrites
        // an earlier one.
        foreach (Cookie cookie in container.GetCookies(new Uri(url)))
            dict[cookie.Name] = cookie.Value;
        return dict;
    }
}
