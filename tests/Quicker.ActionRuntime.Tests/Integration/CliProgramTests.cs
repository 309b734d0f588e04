/*
 * Drives the command-line program through Program.Main with the console captured, covering the
 * run, analyze, compile-verify and bench commands. Exit code 0 means success, 1 means a program
 * ran but failed, and 2 means bad arguments or unreadable input. Packages are written to uniquely
 * named temp files that finally blocks delete, and outputs are checked as text or parsed as JSON.
 */
using Newtonsoft.Json.Linq;
using Quicker.ActionRuntime.Cli;
using Quicker.ActionRuntime.Integration.Verify;

namespace Quicker.ActionRuntime.Tests.Integration;

/// <summary>
/// Tests here swap the global Console.Out and Console.Error, so the collection turns off parallel
/// runs.
/// </summary>
[CollectionDefinition("CliConsole", DisableParallelization = true)]
public sealed class CliConsoleCollection { }

/// <summary>The console program's commands, called through its Main with Console.Out/Error captured.</summary>
[Collection("CliConsole")]
public class CliProgramTests
{
    /// <summary>
    /// The null-forgiving operator assumes the repository root is found; if it is not, Path.Combine
    /// throws while the type is initialized.
    /// </summary>
    private static readonly string Samples = Path.Combine(CompilerVerifySamplePaths.FindRepoRoot()!, "samples", "compiler-verify");

    /// <summary>
    /// Redirects both streams for a single call and returns the exit code together with everything
    /// written. The finally block restores the previous writers even if Main throws.
    /// </summary>
    private static (int Exit, string Out, string Error) Main(params string[] args)
    {
        var (output, error) = (new StringWriter(), new StringWriter());
        var (oldOut, oldError) = (Console.Out, Console.Error);
        Console.SetOut(output);
        Console.SetError(error);
        try { return (Program.Main(args), output.ToString(), error.ToString()); }
        finally { Console.SetOut(oldOut); Console.SetError(oldError); }
    }

    [Theory]
    [InlineData(null, "AstInterpretive")]
    [InlineData("auto", "DynamicCompiled")]
    [InlineData("modules", "AstInterpretive")]
    public void Run_executes_the_sample_package_and_prints_its_outputs(string? mode, string expectedMode)
    {
        string[] args = ["run", Path.Combine(Samples, "actions", "compute-if.json")];
        // Without --mode the run is interpreted. "auto" picks the compiled mode and "modules"
        // stays interpreted, as the expected mode names show.
        var (exit, output, _) = Main(mode == null ? args : [.. args, "--mode", mode]);

        Assert.Equal(0, exit);
        Assert.Contains("success: True", output);
        Assert.Contains("mode: " + expectedMode, output);
        Assert.Contains("\"message\": \"large basket\"", output);
    }

    [Theory]
    [InlineData(2, "Package file not found", "run", "missing.json")]
    [InlineData(2, "usage:", "run", "x.json", "--mode", "fast")]
    [InlineData(2, "usage:", "analyze")]
    public void Run_and_analyze_refuse_bad_arguments_and_unreadable_packages(int expected, string message, params string[] args)
    {
        var (exit, _, error) = Main(args);

        Assert.Equal(expected, exit);
        // Only the error stream is checked. A missing package, an unknown mode such as "fast", or
        // analyze without a path all exit with 2.
        Assert.Contains(message, error);
    }

    [Theory]
    [InlineData("not json", "Unexpected character", "compile-verify", "--tier", "P2", "--samples")]
    [InlineData("""{ "Samples": [ { "Id": "x" } ] }""", "Required property 'File'", "compile-verify", "--tier", "P2", "--samples")]
    [InlineData("x", "already exists", "bench", "--out")]
    public void Bad_manifests_and_a_file_as_bench_out_exit_2_with_the_message(string content, string message, params string[] args)
    {
        var path = Path.Combine(Path.GetTempPath(), $"cli-input-{Guid.NewGuid():N}.json");
        File.WriteAllText(path, content);
        try
        {
            // The temp path is appended as the last argument. It therefore becomes the manifest
            // for --samples, or the output target for bench --out, which refuses an existing file
            // with "already exists".
            var (exit, _, error) = Main([.. args, path]);
            Assert.Equal(2, exit);
            Assert.Contains(message, error);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void Run_of_a_failing_program_exits_1()
    {
        var path = Path.Combine(Path.GetTempPath(), $"cli-empty-{Guid.NewGuid():N}.json");
        // A package with no steps runs to the end, yet it reports success: False and exits with 1.
        File.WriteAllText(path, """{ "program": { "variables": [] } }""");
        try
        {
            var (exit, output, _) = Main("run", path);
            Assert.Equal(1, exit);
            Assert.Contains("success: False", output);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void Run_answers_system_info_from_this_machine_and_the_current_action_from_the_package()
    {
        var path = Path.Combine(Path.GetTempPath(), $"cli-info-{Guid.NewGuid():N}.json");
        File.WriteAllText(path, """
            { "actionId": "act-1", "actionTitle": "Title 1", "program": { "steps": [
                { "stepRunnerKey": "sys:getSysInfo", "outputParams": { "MachineName": "machine", "userName": "user", "actionName": "name" } },
                { "stepRunnerKey": "sys:getActionInfo", "inputParams": { "target": { "value": "current" } },
                  "outputParams": { "actionId": "id", "actionTitle": "title" } } ] } }
            """);
        try
        {
            var (exit, output, _) = Main("run", path);
            // The outputs object is cut from the first "{" up to the "logs:" section, so this
            // depends on outputs being printed before logs.
            var outputs = JObject.Parse(output[output.IndexOf('{')..output.IndexOf("logs:")]);

            Assert.True(exit == 0, output);
            // Machine and user name come from the current machine. actionName and the current
            // action's id and title come from the package's actionId and actionTitle.
            Assert.Equal((Environment.MachineName, Environment.UserName, "Title 1", "act-1", "Title 1"),
                ((string)outputs["machine"]!, (string)outputs["user"]!, (string)outputs["name"]!, (string)outputs["id"]!, (string)outputs["title"]!));
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void Analyze_prints_supported_and_unsupported_keys_with_tier()
    {
        var path = Path.Combine(Path.GetTempPath(), $"cli-analyze-{Guid.NewGuid():N}.json");
        File.WriteAllText(path, """
            { "program": { "steps": [
                { "stepRunnerKey": "sys:if", "ifSteps": [ { "stepRunnerKey": "sys:mouse" } ],
                  "elseSteps": [ { "stepRunnerKey": "sys:assign" } ] },
                { "stepRunnerKey": "sys:nope", "disabled": true } ] } }
            """);
        try
        {
            var (exit, output, _) = Main("analyze", path);
            var report = JObject.Parse(output);

            Assert.Equal(0, exit);
            // Nested ifSteps and elseSteps are analyzed and the disabled sys:nope is skipped.
            // Supported keys come back sorted: sys:if appears first in the program but is listed
            // second.
            Assert.Equal(["sys:assign", "sys:if"], report["supportedStepKeys"]!.Values<string>());
            var detail = Assert.Single(report["unsupportedStepDetails"]!);
            Assert.Equal("sys:mouse", (string?)detail["stepRunnerKey"]);
            Assert.Equal("MockOnly", (string?)detail["implementationTier"]);
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void CompileVerify_P2_compiles_the_default_samples_without_running_tests()
    {
        var (exit, output, _) = Main("compile-verify", "--tier", "P2", "--samples", "default");
        var report = JObject.Parse(output);

        Assert.True(exit == 0, output);
        Assert.Equal("P2", (string?)report["tier"]);
        Assert.True((bool)report["passed"]!);
        Assert.Empty(report["failedTests"]!);
        // All three default samples must compile. P2 runs no tests, so failedTests stays empty.
        Assert.Equal(3, report["compileSamples"]!.Count(sample => (bool)sample["ok"]!));
    }
}
