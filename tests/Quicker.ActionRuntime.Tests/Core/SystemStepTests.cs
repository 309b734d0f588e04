/*
 * Runs single system steps and checks their outputs: a shell command, opening a URL in a custom
 * browser, global state storage, dependency checks, color parsing, context and action-info
 * lookups, and HTTP requests. Most tests call Run from CoreTestPrograms with steps built by Step
 * and read OutputVars. Several tests end the run on purpose with a failing step, then check that
 * the error message names the bad value and that outputs written earlier are still present. The
 * HTTP tests serve one request from an HttpListener on a free loopback port and wait up to ten
 * seconds for it.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Info;
using static Quicker.ActionRuntime.Tests.Core.CoreTestPrograms;

namespace Quicker.ActionRuntime.Tests.Core;

public class SystemStepTests
{
    [Fact]
    public void RunCapturesTheOutputAndExitCodeOfACommand()
    {
        // This needs a dotnet executable on the path; its version line should start with digits, a
        // dot and digits.
        var result = Run(Step("sys:run", new() { ["path"] = "dotnet --version" }, new() { ["stdout"] = "out", ["exitCode"] = "code" }));

        Assert.True(result.IsSuccess, result.ErrorMessage);
        Assert.Equal(0, result.OutputVars!["code"]);
        Assert.Matches(@"^\d+\.\d+", (string)result.OutputVars["out"]);
    }

    [Fact]
    public void OpenUrlStartsACustomBrowserWithTheWholeAddressAsOneArgument()
    {
        // mkdir stands in for the browser; it is a program of its own only outside Windows.
        if (OperatingSystem.IsWindows())
            return;

        // The new temp directory is the parent of the tree that mkdir builds from the URL.
        var dir = Directory.CreateTempSubdirectory().FullName;
        // %URL% in exePath stands for the address. Because mkdir -p creates each slash-separated
        // part, the expected https:/example.com/a?b=1&c=2 tree exists only if the address,
        // including its ? and &, reached mkdir as one argument.
        var result = Run(Step("sys:openUrl", new() { ["url"] = "https://example.com/a?b=1&c=2", ["browser"] = "custom", ["exePath"] = $"mkdir -p \"{dir}/%URL%\"" }));

        Assert.True(result.IsSuccess, result.ErrorMessage);
        // The step can return before mkdir finishes, so the check polls for up to ten seconds.
        Assert.True(SpinWait.SpinUntil(() => Directory.Exists(Path.Combine(dir, "https:", "example.com", "a?b=1&c=2")), TimeSpan.FromSeconds(10)));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void StateStorageSavesReadsAndDeletesWithNullMarker()
    {
        // A new GUID key keeps this test's global state apart from any value saved under another
        // key.
        var key = Guid.NewGuid().ToString("N");
        // The steps save v1 and read it back, then save the *NULL* marker. The final read supplies
        // dflt as a default and also asks for isEmpty.
        var result = Run(
            Step("sys:stateStorage", new() { ["type"] = "saveGlobalState", ["key"] = key, ["value"] = "v1" }),
            Step("sys:stateStorage", new() { ["type"] = "readGlobalState", ["key"] = key }, new() { ["value"] = "saved" }),
            Step("sys:stateStorage", new() { ["type"] = "saveGlobalState", ["key"] = key, ["value"] = "*NULL*" }),
            Step("sys:stateStorage", new() { ["type"] = "readGlobalState", ["key"] = key, ["defaultValue"] = "dflt" }, new() { ["value"] = "deleted", ["isEmpty"] = "empty" }));

        Assert.True(result.IsSuccess, result.ErrorMessage);
        var vars = result.OutputVars!;
        // Expects v1, then the default dflt after the *NULL* save, and isEmpty false alongside
        // that default.
        Assert.Equal(("v1", "dflt", false), (vars["saved"], vars["deleted"], vars["empty"]));
    }

    [Fact]
    public void DependencyCheckReportsInstalledState()
    {
        // The test output directory should count as installed, and a path below it that does not
        // exist should not. The third step repeats the missing check with no output connected, and
        // the run is expected to fail on it.
        var result = Run(
            Step("sys:dependencycheck", new() { ["packageName"] = AppContext.BaseDirectory }, new() { ["isInstalled"] = "here" }),
            Step("sys:dependencycheck", new() { ["packageName"] = Path.Combine(AppContext.BaseDirectory, "missing-package") }, new() { ["isInstalled"] = "missing" }),
            Step("sys:dependencycheck", new() { ["packageName"] = Path.Combine(AppContext.BaseDirectory, "missing-package") }));

        Assert.False(result.IsSuccess);
        Assert.Contains("missing-package", result.ErrorMessage);
        // The outputs of the first two steps stay readable even though the run failed.
        Assert.Equal((true, false), (result.OutputVars!["here"], result.OutputVars["missing"]));
    }

    [Fact]
    public void ColorParsesTextIntoChannelsAndFormats()
    {
        // In #FF8000, FF is 255, 80 is 128 and 00 is 0, so the rgb format gives rgb(255,128,0).
        // The channel outputs arrive as doubles.
        var result = Run(Step("sys:color", new() { ["type"] = "fromString", ["colorStr"] = "#FF8000", ["format"] = "rgb" },
            new() { ["TextValue"] = "text", ["R"] = "r", ["G"] = "g" }));

        Assert.True(result.IsSuccess, result.ErrorMessage);
        Assert.Equal(("rgb(255,128,0)", 255.0, 128.0), (result.OutputVars!["text"], result.OutputVars["r"], result.OutputVars["g"]));
    }

    [Fact]
    public void InfoStepsAndExpressionsReadTheContextAndTheRegisteredActionInfoServices()
    {
        // getSysInfo reads the action id and text parameter, and the assign expression reads the
        // same input through quicker_in_param. The last step asks for the id nope, for which
        // OneActionInfo.TryGetById returns null.
        var program = new XAction
        {
            Variables = [new() { Key = "upper" }],
            Steps =
            [
                Step("sys:getSysInfo", outputs: new() { ["actionId"] = "id", ["textParam"] = "param" }),
                Step("sys:assign", new() { ["input"] = "$={quicker_in_param}.ToUpper()" }, new() { ["output"] = "upper" }),
                Step("sys:getActionInfo", new() { ["target"] = "current" }, new() { ["actionTitle"] = "title" }),
                Step("sys:getActionInfo", new() { ["actionId"] = "nope" }),
            ],
        };

        // The runtime is called directly because the package needs an ActionId, an InputParam and
        // a registered IActionInfoServices.
        var result = new Quicker.ActionRuntime.Core.ActionRuntime().ExecuteModulesOnly(new ActionExecutionPackage
        {
            Program = program,
            ActionId = "act-1",
            InputParam = "hello",
            OperationsBundle = new RuntimeOperationsBundle().Register<IActionInfoServices>(new OneActionInfo()),
        });

        // The run is expected to fail on the nope lookup, and the outputs written before it stay
        // readable.
        Assert.False(result.IsSuccess);
        Assert.Contains("nope", result.ErrorMessage);
        var vars = result.OutputVars!;
        Assert.Equal(("act-1", "hello", "HELLO", "Title of act-1"), (vars["id"], vars["param"], vars["upper"], vars["title"]));
    }

    [Fact]
    public void HttpSendsTheRequestAndWritesTheResponse()
    {
        var port = FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Serves exactly one request. It replies with status 201, an X-Test header and a body of
        // the method, path, content type and request body separated by spaces.
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            var reply = Encoding.UTF8.GetBytes($"{context.Request.HttpMethod} {context.Request.Url!.AbsolutePath} {context.Request.ContentType} {body}");
            context.Response.StatusCode = 201;
            context.Response.Headers["X-Test"] = "yes";
            await context.Response.OutputStream.WriteAsync(reply);
            context.Response.Close();
        });

        // The header input sets Content-Type, which the server echoes back, so the content checks
        // that the method, path, header and body were all sent.
        var result = Run(Step("sys:http", new() { ["url"] = $"http://127.0.0.1:{port}/echo", ["method"] = "POST", ["body"] = """{"a":1}""", ["header"] = "Content-Type: application/vnd.test+json" },
            new() { ["statusCode"] = "status", ["content"] = "content", ["respHeaders"] = "headers", ["isSuccess"] = "ok" }));

        // Waits for the server task before asserting. The Wait result is not checked, so a timeout
        // shows up only through the assertions below.
        served.Wait(TimeSpan.FromSeconds(10));
        Assert.True(result.IsSuccess, result.ErrorMessage);
        var vars = result.OutputVars!;
        Assert.Equal((201, "POST /echo application/vnd.test+json {\"a\":1}", true), (vars["status"], vars["content"], vars["ok"]));
        // respHeaders arrives as a dictionary; Convert.ToString turns the header value into text,
        // whatever its stored type.
        Assert.Equal("yes", Convert.ToString(((IDictionary<string, object>)vars["headers"])["X-Test"]));
    }

    [Fact]
    public void HttpErrorStatusIsReportedThroughIsSuccess()
    {
        var port = FreePort();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Answers the only request with 404 and an empty body.
        var served = Task.Run(async () => { var c = await listener.GetContextAsync(); c.Response.StatusCode = 404; c.Response.Close(); });

        var result = Run(Step("sys:http", new() { ["url"] = $"http://127.0.0.1:{port}/" }, new() { ["isSuccess"] = "ok" }));

        served.Wait(TimeSpan.FromSeconds(10));
        // A 404 does not fail the run; it only sets the isSuccess output to false.
        Assert.True(result.IsSuccess, result.ErrorMessage);
        Assert.Equal(false, result.OutputVars!["ok"]);
    }

    /// <summary>
    /// Binding port 0 lets the system pick a free loopback port, which is read back and then
    /// released when the socket is disposed.
    /// </summary>
    private static int FreePort()
    {
        using var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        return ((IPEndPoint)socket.LocalEndpoint).Port;
    }

    private sealed class OneActionInfo : IActionInfoServices
    {
        /// <summary>
        /// Builds the title from the context's ActionId, so "act-1" gives "Title of act-1".
        /// </summary>
        public ActionInfoSnapshot TryGetCurrent(IRuntimeContext context) => new() { Id = context.ActionId, Title = "Title of " + context.ActionId };

        /// <summary>
        /// Returns null for every id; the InfoSteps test expects the run to fail on such a lookup.
        /// </summary>
        public ActionInfoSnapshot TryGetById(string actionId, bool includeDefinitionJson) => null!;
    }
}
