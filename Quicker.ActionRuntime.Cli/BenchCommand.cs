/*
 * bench --out <dir> [--all]: times the JSON-steps path against the compiled-script path and writes
 * <dir>/benchmark.json and <dir>/benchmark.md. Without --all it runs the program named by
 * QUICKER_ACTION_RUNTIME_BENCHMARK_PACKAGE (and _ACTION_ID), else the built-in repeat-compute-200,
 * with the Quick config; with --all every built-in scenario with the Standard config.
 */
using Newtonsoft.Json;
using Quicker.ActionRuntime.Benchmarks;
using Quicker.ActionRuntime.Benchmarks.Models;

namespace Quicker.ActionRuntime.Cli;

public static partial class Program
{
    private static int Bench(string[] args)
    {
        string? outDir = null;
        var all = false;
        for (var i = 1; i < args.Length; i++)
        {
            if (args[i] == "--all")
            {
                all = true;
            }
            else if (args[i] == "--out" && i + 1 < args.Length)
            {
                outDir = args[++i];
            }
            else
            {
                return BadArguments();
            }
        }

        if (outDir == null)
        {
            return BadArguments();
        }

        BenchmarkReport report;
        try
        {
            var runner = new BenchmarkRunner();
            report = all ? runner.Run() : runner.RunProgramReport(BenchmarkProgramLoader.ResolveFromEnvironment());
            BenchmarkReportWriter.WriteJson(report, Path.Combine(outDir, "benchmark.json"));
            BenchmarkReportWriter.WriteMarkdown(report, Path.Combine(outDir, "benchmark.md"));
        }
        catch (Exception ex) when (IsUnreadableInput(ex))
        {
            Console.Error.WriteLine(ex.Message);
            return 2;
        }

        Console.WriteLine($"passed: {report.PassedScenarioCount}, failed: {report.FailedScenarioCount}");
        Console.WriteLine("report: " + Path.GetFullPath(Path.Combine(outDir, "benchmark.md")));
        return report.FailedScenarioCount == 0 ? 0 : 1;
    }
}
