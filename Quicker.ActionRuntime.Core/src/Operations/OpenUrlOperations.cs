/*
 * Opens a web address or local path. A registered host service takes over completely; otherwise
 * the address is trimmed, expanded and normalized into a URI, then launched according to the
 * browser name. Errors thrown by LaunchUrl or StartBrowser are caught in Execute and returned as
 * failed results rather than propagated.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

public static class OpenUrlOperations
{
    public static OpenUrlResult Execute(OpenUrlRequest request)
    {
        // The registered service gets the request before any validation, including the null check
        // below.
        if (RuntimeServices.TryResolve<IOpenUrlOperations>(out var service))
            return service.Execute(request);

        ArgumentNullException.ThrowIfNull(request);
        var url = request.Url?.Trim() ?? string.Empty;
        // An empty or whitespace-only address becomes a failure result, not an exception.
        if (string.IsNullOrEmpty(url))
            return OpenUrlResult.Fail("要打开的网址为空。");

        // A missing browser name means "default"; an empty one also reaches the default branch in
        // LaunchUrl.
        var browser = request.Browser?.Trim() ?? "default";
        url = NormalizeUrl(RuntimePathHelper.ExpandPath(url));

        try
        {
            LaunchUrl(url, browser, request.ExePath);
        }
        catch (Exception ex)
        {
            return OpenUrlResult.Fail(ex.Message);
        }

        // With IncludeSuccess the result carries an "isSuccess" entry in a case-insensitive
        // dictionary.
        return request.IncludeSuccess
            ? OpenUrlResult.Ok(new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
            {
                ["isSuccess"] = true
            })
            : OpenUrlResult.Ok();
    }

    /// <summary>
    /// Turns user input into something the shell can open; null or empty input comes back
    /// unchanged.
    /// </summary>
    public static string NormalizeUrl(string? url)
    {
        if (string.IsNullOrEmpty(url))
            return url!;

        var expanded = RuntimePathHelper.ExpandPath(url);
        if (File.Exists(expanded) || Directory.Exists(expanded))
            return new Uri(Path.GetFullPath(expanded)).AbsoluteUri;

        if (!url.Contains("://", StringComparison.Ordinal))
            return System.Net.IPAddress.TryParse(url, out _) ? "http://" + url : "https://" + url;

        return url;
    }

    private static void LaunchUrl(string url, string browser, string? exePath)
    {
        // Hands the address to the shell, which opens it with the handler registered for its
        // scheme or file type; "current" does the same further down.
        if (string.IsNullOrEmpty(browser) || browser.Equals("default", StringComparison.OrdinalIgnoreCase))
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            return;
        }

        if (browser.Equals("chrome", StringComparison.OrdinalIgnoreCase))
        {
            StartBrowser("chrome.exe", url, "用Chrome浏览器打开网址失败，请确保已安装chrome并加入到PATH环境变量中。");
            return;
        }

        // App modes pass the quoted address as the value of --app instead of as a plain argument.
        if (browser.Equals("chromeApp", StringComparison.OrdinalIgnoreCase))
        {
            StartBrowser("chrome.exe", $"--app=\"{url}\"", "用ChromeApp模式打开网址失败，请确保已安装chrome并加入到PATH环境变量中。");
            return;
        }

        // Private modes append the browser's own switch after the address.
        if (browser.Equals("chromeIncognito", StringComparison.OrdinalIgnoreCase))
        {
            StartBrowser("chrome.exe", url + "  -incognito", "用ChromeApp模式打开网址失败，请确保已安装chrome并加入到PATH环境变量中。");
            return;
        }

        if (browser.Equals("msedgeApp", StringComparison.OrdinalIgnoreCase))
        {
            StartBrowser("msedge.exe", $"--app=\"{url}\"", "用Edge的App模式打开网址失败，请确保已安装Chromium版本Edge浏览器。");
            return;
        }

        if (browser.Equals("msedgeIncognito", StringComparison.OrdinalIgnoreCase))
        {
            StartBrowser("msedge.exe", url + "  -inprivate", "用ChromeApp模式打开网址失败，请确保已安装chrome并加入到PATH环境变量中。");
            return;
        }

        if (browser.Equals("microsoft-edge:", StringComparison.OrdinalIgnoreCase))
        {
            // The address is prefixed with the microsoft-edge: protocol, and the shell resolves
            // that protocol.
            Process.Start(new ProcessStartInfo("microsoft-edge:" + url) { UseShellExecute = true });
            return;
        }

        if (browser.Equals("local", StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("local browser requires Quicker desktop UI and is not supported in ActionRuntime.");

        if (browser.Equals("iexplore.exe", StringComparison.OrdinalIgnoreCase))
        {
            StartBrowser("iexplore.exe", url, "用IE打开网址失败。");
            return;
        }

        if (browser.Equals("current", StringComparison.OrdinalIgnoreCase))
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            return;
        }

        if (browser.Equals("custom", StringComparison.OrdinalIgnoreCase))
        {
            if (string.IsNullOrWhiteSpace(exePath))
                throw new InvalidDataException("未指定浏览器程序路径");

            var path = exePath!;
            if (path.Contains("%URL%", StringComparison.Ordinal))
            {
                // The template is split into the program and its arguments at spaces outside double
                // quotes, environment variables in it are expanded, and the address takes the place
                // of the placeholder inside its argument; no shell reads the address.
                var startInfo = new ProcessStartInfo { UseShellExecute = false };
                foreach (Match part in Regex.Matches(path, "(?:\"[^\"]*\"|[^\\s\"])+"))
                {
                    var argument = string.Join(url, part.Value.Replace("\"", string.Empty).Split("%URL%").Select(Environment.ExpandEnvironmentVariables));
                    if (startInfo.FileName.Length == 0)
                        startInfo.FileName = argument;
                    else
                        startInfo.ArgumentList.Add(argument);
                }
                Process.Start(startInfo);
                return;
            }

            // Without a placeholder, the path is expanded by the runtime helper and then for
            // environment variables, and the address is its only argument.
            Process.Start(new ProcessStartInfo(Environment.ExpandEnvironmentVariables(RuntimePathHelper.ExpandPath(path)), url)
            {
                UseShellExecute = true
            });
            return;
        }

        // Unknown names throw, and Execute turns that into a failure result.
        throw new InvalidOperationException("不支持的浏览器类型：" + browser);
    }

    /// <summary>
    /// Wraps any start failure in InvalidOperationException. Its message is the given prefix
    /// followed by the original message, and the original is kept as the inner exception.
    /// </summary>
    private static void StartBrowser(string fileName, string arguments, string errorPrefix)
    {
        try
        {
            Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException(errorPrefix + ex.Message, ex);
        }
    }
}
