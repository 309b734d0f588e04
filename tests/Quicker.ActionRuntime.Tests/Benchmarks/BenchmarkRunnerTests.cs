/*
 * Runs the benchmark runner over its built-in scenarios and over one program loaded from a package
 * file named by environment variables. Each scenario is run a tiny number of times and must pass
 * its equivalence check. The reports are then written as JSON and Markdown and read back. Because
 * one test changes process-wide environment variables, both tests sit in a collection that is
 * never run in parallel with itself.
 */
using Newtonsoft.Json.Linq;
using Quicker.ActionRuntime.Benchmarks;
using Quicker.ActionRuntime.Benchmarks.Models;

namespace Quicker.ActionRuntime.Tests.Benchmarks;

/// <summary>
/// DisableParallelization stops this collection from running at the same time as any other, which
/// matters because Environment.SetEnvironmentVariable changes state shared by the whole test
/// process.
/// </summary>
[CollectionDefinition(nameof(BenchmarkEnvironmentCollection), DisableParallelization = true)]
public sealed class BenchmarkEnvironmentCollection;

[Collection(nameof(BenchmarkEnvironmentCollection))]
public class BenchmarkRunnerTests
{
    /// <summary>
    /// One warm-up pass and two measured passes keep the run short; the measured count is what
    /// fills SamplesMs below.
    /// </summary>
    private static readonly BenchmarkConfig Tiny = new() { WarmupIterations = 1, MeasurementIterations = 2 };

    [Fact]
    public void Run_AllBuiltInScenariosCompileAndMatch_AndReportsAreWritten()
    {
        var report = new BenchmarkRunner().Run(Tiny);

        // Twelve built-in scenarios are expected, and each one's id and note appear in the failure
        // message when its result differs from the reference.
        Assert.Equal(12, report.Scenarios.Count);
        Assert.All(report.Scenarios, scenario => Assert.True(scenario.EquivalenceVerified, $"{scenario.Id}: {scenario.EquivalenceNote}"));
        // Two samples follows from MeasurementIterations = 2 in Tiny.
        Assert.Equal(2, report.Scenarios[0].JsonSteps.SamplesMs.Count);

        // The folder is not created here, so the writers have to create it before they write into
        // it.
        var dir = Path.Combine(Path.GetTempPath(), "bench-" + Guid.NewGuid().ToString("N"));
        try
        {
            BenchmarkReportWriter.WriteJson(report, Path.Combine(dir, "benchmark.json"));
            BenchmarkReportWriter.WriteMarkdown(report, Path.Combine(dir, "benchmark.md"));
            var json = JObject.Parse(File.ReadAllText(Path.Combine(dir, "benchmark.json")));
            // The JSON report nests a Summary object whose PassedScenarioCount must equal the
            // scenario count, meaning every scenario passed.
            Assert.Equal(12, (int)json["Summary"]!["PassedScenarioCount"]!);
            // The Markdown report is expected to show scenario ids as inline code.
            Assert.Contains("`repeat-compute-200`", File.ReadAllText(Path.Combine(dir, "benchmark.md")));
        }
        finally
        {
            Directory.Delete(dir, recursive: true);
        }
    }

    [Fact]
    public void ResolveFromEnvironment_UsesThePackageFileAndActionIdFromTheEnvironment_AndItsSubPrograms()
    {
        var path = Path.Combine(Path.GetTempPath(), "bench-" + Guid.NewGuid().ToString("N") + ".json");
        // The package holds actionId "pkg-id"; its main step calls sub-program "greet" and maps
        // that sub-program's output variable text to greeting through the "var:text" output key.
        File.WriteAllText(path, """
            { "actionId": "pkg-id", "actionTitle": "Greeting", "program": {
                "variables": [ { "key": "greeting", "isOutput": true } ],
                "steps": [ { "stepRunnerKey": "sys:subprogram", "inputParams": { "subProgram": { "value": "greet" } }, "outputParams": { "var:text": "greeting" } } ],
                "subPrograms": [ { "name": "greet", "variables": [ { "key": "text", "isOutput": true } ],
                  "steps": [ { "stepRunnerKey": "sys:assign", "inputParams": { "input": { "value": "hi" } }, "outputParams": { "output": "text" } } ] } ] } }
            """);
        // The previous values are kept so the finally block can restore them and other tests see
        // the environment unchanged.
        var oldPackage = Environment.GetEnvironmentVariable(BenchmarkProgramLoader.PackageEnvVar);
        var oldActionId = Environment.GetEnvironmentVariable(BenchmarkProgramLoader.ActionIdEnvVar);
        try
        {
            Environment.SetEnvironmentVariable(BenchmarkProgramLoader.PackageEnvVar, path);
            // The action id set here differs from the one in the file, so the assertion below
            // shows which source wins.
            Environment.SetEnvironmentVariable(BenchmarkProgramLoader.ActionIdEnvVar, "env-id");

            var request = BenchmarkProgramLoader.ResolveFromEnvironment();
            var report = new BenchmarkRunner().RunProgramReport(request, Tiny);

            var scenario = Assert.Single(report.Scenarios);
            // The id comes from the environment variable and not from the package, the name comes
            // from actionTitle, and a loaded program is put in the "Custom" category.
            Assert.Equal(("env-id", "Greeting", "Custom"), (scenario.Id, scenario.Name, scenario.Category));
            Assert.True(scenario.EquivalenceVerified, scenario.EquivalenceNote);
            Assert.Equal(1, report.PassedScenarioCount);
        }
        finally
        {
            Environment.SetEnvironmentVariable(BenchmarkProgramLoader.PackageEnvVar, oldPackage);
            Environment.SetEnvironmentVariable(BenchmarkProgramLoader.ActionIdEnvVar, oldActionId);
            File.Delete(path);
        }
    }
}
