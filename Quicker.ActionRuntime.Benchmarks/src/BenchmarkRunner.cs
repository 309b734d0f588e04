/*
 * Benchmarks action programs in two modes: running the step list through the JSON-step runtime,
 * and running a script compiled from the same program. For each scenario it times compilation,
 * then stops early if the compiler reports unsupported steps or if the two modes disagree on
 * selected output variables. Otherwise it warms up both paths, collects per-iteration samples for
 * each mode, and packs the results with environment details into a report. Verified scenarios are
 * also grouped into per-category median summaries. The _context field supplies host services and
 * initial variables to every execution; Run and RunProgram reassign it before any scenario runs.
 */
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Benchmarks.Models;
using Quicker.ActionRuntime.Integration;
using Quicker.ActionRuntime.Scripting;
using Quicker.ActionRuntime.ScriptCompiler;

namespace Quicker.ActionRuntime.Benchmarks;

public sealed class BenchmarkRunner
{
    /// <summary>
    /// Holds the host services and optional starting variables that every execution package for the
    /// current run is built from.
    /// </summary>
    private readonly record struct BenchmarkExecutionContext(
        IHostServices HostServices,
        IReadOnlyDictionary<string, object>? InitialVars)
    {
        /// <summary>
        /// No-op host services and no initial variables, used by Run for the built-in scenarios.
        /// </summary>
        public static BenchmarkExecutionContext MockDefault { get; } = new(NoopHostServices.Instance, null);
    }

    /// <summary>
    /// Created once and reused for every scenario; host services and variables arrive per call
    /// inside each package.
    /// </summary>
    private readonly ActionRuntimeExecutor _jsonExecutor = new(
        ActionRuntimeBootstrap.CreateDefaultRuntime(),
        NoopHostServices.Instance);

    private readonly ScriptExecutor _scriptExecutor = new(null, null);
    private readonly ActionToScriptCompiler _compiler = new();
    /// <summary>
    /// Shared mutable state read by verification, warmup and both measurement loops; it stays set
    /// after a call returns until the next Run or RunProgram.
    /// </summary>
    private BenchmarkExecutionContext _context = BenchmarkExecutionContext.MockDefault;

    public BenchmarkScenarioResult RunProgram(
        BenchmarkProgramRequest request,
        BenchmarkConfig? config = null)
    {
        ArgumentNullException.ThrowIfNull(request);
        // RunProgram defaults to the Quick config, while Run defaults to Standard.
        config ??= BenchmarkConfig.Quick;
        var scenario = new BenchmarkScenarioDefinition
        {
            Id = request.Id,
            Name = request.Name ?? request.Id,
            Category = request.Category,
            Description = request.Description ?? "Custom program benchmark",
            Program = request.Program,
            EquivalenceKeys = BenchmarkEquivalenceKeys.Resolve(request.Program, request.EquivalenceKeys),
        };
        // Assigned before RunScenario so that verification, warmup and timing all run with the
        // caller's host services and variables, falling back to no-op services.
        _context = new BenchmarkExecutionContext(
            request.HostServices ?? NoopHostServices.Instance,
            request.InitialVars);
        return RunScenario(scenario, config);
    }

    public BenchmarkReport RunProgramReport(
        BenchmarkProgramRequest request,
        BenchmarkConfig? config = null)
    {
        // Resolved here as well so the report records the same config that RunProgram receives;
        // RunProgram's own fallback then has nothing to do.
        config ??= BenchmarkConfig.Quick;
        var startedAt = DateTimeOffset.UtcNow;
        var scenario = RunProgram(request, config);
        // Covers the whole scenario: compilation, verification, warmup, forced collections and
        // both measurement loops.
        var totalDuration = DateTimeOffset.UtcNow - startedAt;

        return new BenchmarkReport
        {
            Config = config,
            Environment = new BenchmarkEnvironmentInfo
            {
                MachineName = Environment.MachineName,
                OsDescription = RuntimeInformation.OSDescription,
                FrameworkDescription = RuntimeInformation.FrameworkDescription,
                ProcessorCount = Environment.ProcessorCount,
                StartedAt = startedAt,
                TotalDuration = totalDuration,
            },
            Scenarios = new[] { scenario },
            CategorySummaries = BuildCategorySummaries(new[] { scenario }),
        };
    }

    public BenchmarkReport Run(BenchmarkConfig? config = null)
    {
        config ??= BenchmarkConfig.Standard;

        var startedAt = DateTimeOffset.UtcNow;
        var results = new List<BenchmarkScenarioResult>();
        // Reset so host services or variables left by an earlier RunProgram do not carry into the
        // built-in scenarios.
        _context = BenchmarkExecutionContext.MockDefault;

        foreach (var scenario in BenchmarkScenarios.CreateAll())
        {
            results.Add(RunScenario(scenario, config));
        }

        var totalDuration = DateTimeOffset.UtcNow - startedAt;
        return new BenchmarkReport
        {
            Config = config,
            Environment = new BenchmarkEnvironmentInfo
            {
                MachineName = Environment.MachineName,
                OsDescription = RuntimeInformation.OSDescription,
                FrameworkDescription = RuntimeInformation.FrameworkDescription,
                ProcessorCount = Environment.ProcessorCount,
                StartedAt = startedAt,
                TotalDuration = totalDuration,
            },
            Scenarios = results,
            CategorySummaries = BuildCategorySummaries(results),
        };
    }

    /// <summary>
    /// Order is compile, reject unsupported steps, verify outputs, warm up, measure JSON, then
    /// measure script. Failed scenarios return early but still keep their compile time.
    /// </summary>
    private BenchmarkScenarioResult RunScenario(BenchmarkScenarioDefinition scenario, BenchmarkConfig config)
    {
        var compileMs = MeasureCompile(
            scenario.Program,
            out var compiledScript,
            out var csharpScript,
            out var unsupportedCount);
        if (unsupportedCount > 0)
        {
            return BuildFailedScenario(scenario, compileMs, $"Compiler reported {unsupportedCount} unsupported step(s).");
        }

        // Verification runs each mode once with real output, so a scenario that fails here is
        // never timed.
        var (equivalenceVerified, equivalenceNote) = VerifyEquivalence(scenario, compiledScript, csharpScript);
        if (!equivalenceVerified)
        {
            return BuildFailedScenario(scenario, compileMs, equivalenceNote);
        }

        Warmup(scenario.Program, compiledScript, csharpScript, config.WarmupIterations);

        // Collecting twice around WaitForPendingFinalizers also reclaims objects freed by
        // finalizers, so garbage from warmup is less likely to be collected inside the JSON timing
        // loop.
        if (config.ForceGcBetweenModes)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        var jsonSamples = MeasureJson(scenario.Program, config.MeasurementIterations);

        // Same pass between modes, so garbage left by the JSON loop is not charged to the script
        // loop.
        if (config.ForceGcBetweenModes)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        var scriptSamples = MeasureScript(scenario.Program, compiledScript, csharpScript, config.MeasurementIterations);

        return new BenchmarkScenarioResult
        {
            Id = scenario.Id,
            Name = scenario.Name,
            Category = scenario.Category,
            Description = scenario.Description,
            StepCount = CountSteps(scenario.Program.Steps),
            EquivalenceVerified = true,
            EquivalenceNote = equivalenceNote,
            CompileMs = compileMs,
            JsonSteps = BuildTiming(BenchmarkExecutionMode.JsonSteps, jsonSamples),
            CompiledScript = BuildTiming(BenchmarkExecutionMode.CompiledScript, scriptSamples),
        };
    }

    private static BenchmarkScenarioResult BuildFailedScenario(
        BenchmarkScenarioDefinition scenario,
        double compileMs,
        string note)
    {
        // A single zero sample keeps both timing entries populated, with one statistics instance
        // shared by the two modes.
        var statistics = BenchmarkStatistics.FromSamples(new[] { 0d });
        return new BenchmarkScenarioResult
        {
            Id = scenario.Id,
            Name = scenario.Name,
            Category = scenario.Category,
            Description = scenario.Description,
            StepCount = CountSteps(scenario.Program.Steps),
            EquivalenceVerified = false,
            EquivalenceNote = note,
            CompileMs = compileMs,
            JsonSteps = new BenchmarkScenarioTiming
            {
                Mode = BenchmarkExecutionMode.JsonSteps,
                Statistics = statistics,
                SamplesMs = new[] { 0d },
            },
            CompiledScript = new BenchmarkScenarioTiming
            {
                Mode = BenchmarkExecutionMode.CompiledScript,
                Statistics = statistics,
                SamplesMs = new[] { 0d },
            },
        };
    }

    /// <summary>
    /// Only the Compile call is inside the stopwatch; copying its outputs happens after the stop.
    /// Returns milliseconds.
    /// </summary>
    private double MeasureCompile(
        XAction program,
        out string script,
        out string? csharpScript,
        out int unsupportedCount)
    {
        var sw = Stopwatch.StartNew();
        var compiled = _compiler.Compile(program);
        sw.Stop();

        script = compiled.Script;
        csharpScript = compiled.CSharpScript;
        unsupportedCount = compiled.UnsupportedSteps.Count;
        return sw.Elapsed.TotalMilliseconds;
    }

    private (bool Verified, string Note) VerifyEquivalence(
        BenchmarkScenarioDefinition scenario,
        string compiledScript,
        string? csharpScript)
    {
        // Both modes execute before either result is inspected, so when both fail only the JSON
        // error is reported.
        var jsonResult = _jsonExecutor.Execute(CreateJsonPackage(scenario.Program, _context));
        var scriptResult = _scriptExecutor.Execute(CreateScriptRequest(scenario.Program, compiledScript, csharpScript, _context));

        if (!jsonResult.IsSuccess)
        {
            return (false, $"JSON execution failed: {jsonResult.ErrorMessage}");
        }

        if (!scriptResult.Result.IsSuccess)
        {
            return (false, $"Compiled script execution failed: {scriptResult.Result.ErrorMessage}");
        }

        // Values are compared as normalized strings with ordinal equality, stopping at the first
        // mismatch. A key missing from both outputs normalizes to null on each side and counts as
        // a match. An int 3 and a long 3 both become "3" and match.
        foreach (var outputKey in scenario.EquivalenceKeys)
        {
            var left = NormalizeValue(jsonResult.OutputVars?.GetValueOrDefault(outputKey));
            var right = NormalizeValue(scriptResult.OutputVars?.GetValueOrDefault(outputKey));
            if (!string.Equals(left, right, StringComparison.Ordinal))
            {
                return (false, $"Output mismatch for '{outputKey}': json='{left}' script='{right}'");
            }
        }

        return (true, "Outputs matched for equivalence keys.");
    }

    private void Warmup(
        XAction program,
        string compiledScript,
        string? csharpScript,
        int iterations)
    {
        // Results are discarded; each iteration runs the two modes back to back.
        for (var i = 0; i < iterations; i++)
        {
            _jsonExecutor.Execute(CreateJsonPackage(program, _context));
            _scriptExecutor.Execute(CreateScriptRequest(program, compiledScript, csharpScript, _context));
        }
    }

    private List<double> MeasureJson(XAction program, int iterations)
    {
        var samples = new List<double>(iterations);
        for (var i = 0; i < iterations; i++)
        {
            // Building the package (new GUID, copied variables) happens inside the timed region,
            // in this loop and in the script loop alike.
            var start = Stopwatch.GetTimestamp();
            _jsonExecutor.Execute(CreateJsonPackage(program, _context));
            samples.Add(TimestampToMs(Stopwatch.GetTimestamp() - start));
        }

        return samples;
    }

    private List<double> MeasureScript(XAction program, string compiledScript, string? csharpScript, int iterations)
    {
        var samples = new List<double>(iterations);
        for (var i = 0; i < iterations; i++)
        {
            var start = Stopwatch.GetTimestamp();
            _scriptExecutor.Execute(CreateScriptRequest(program, compiledScript, csharpScript, _context));
            samples.Add(TimestampToMs(Stopwatch.GetTimestamp() - start));
        }

        return samples;
    }

    private static ScriptExecutionRequest CreateScriptRequest(
        XAction program,
        string compiledScript,
        string? csharpScript,
        BenchmarkExecutionContext context)
    {
        return new ScriptExecutionRequest
        {
            Script = compiledScript,
            CSharpScript = csharpScript,
            Package = CreateScriptPackage(program, context),
        };
    }

    private static BenchmarkScenarioTiming BuildTiming(
        BenchmarkExecutionMode mode,
        IReadOnlyList<double> samples)
    {
        return new BenchmarkScenarioTiming
        {
            Mode = mode,
            Statistics = BenchmarkStatistics.FromSamples(samples),
            SamplesMs = samples,
        };
    }

    /// <summary>
    /// Each run gets a fresh execution id formatted as 32 hex digits without hyphens.
    /// </summary>
    private static ActionExecutionPackage CreateJsonPackage(XAction program, BenchmarkExecutionContext context)
    {
        return new ActionExecutionPackage
        {
            ExecutionId = Guid.NewGuid().ToString("N"),
            Program = program,
            HostServices = context.HostServices,
            InitialVars = CopyInitialVars(context.InitialVars),
        };
    }

    /// <summary>
    /// The package carries a new XAction holding only the program's sub-programs; the main steps
    /// travel as compiled script in the request instead.
    /// </summary>
    private static ActionExecutionPackage CreateScriptPackage(XAction program, BenchmarkExecutionContext context)
    {
        return new ActionExecutionPackage
        {
            ExecutionId = Guid.NewGuid().ToString("N"),
            Program = new XAction { SubPrograms = program.SubPrograms },
            HostServices = context.HostServices,
            InitialVars = CopyInitialVars(context.InitialVars),
        };
    }

    /// <summary>
    /// Each execution gets its own dictionary with case-insensitive keys, so a run that adds or
    /// replaces entries does not change what later runs start with; the values themselves are not
    /// cloned. Source keys that differ only by case make the constructor throw.
    /// </summary>
    private static Dictionary<string, object>? CopyInitialVars(
        IReadOnlyDictionary<string, object>? initialVars)
    {
        return initialVars is null
            ? null
            : new Dictionary<string, object>(initialVars, StringComparer.OrdinalIgnoreCase);
    }

    private static double TimestampToMs(long ticks)
    {
        // Converts Stopwatch ticks to milliseconds, e.g. 25,000 ticks at a frequency of 10,000,000
        // per second gives 2.5 ms.
        return ticks * 1000.0 / Stopwatch.Frequency;
    }

    private static string? NormalizeValue(object? value)
    {
        if (value is null)
        {
            return null;
        }

        // Strings are excluded because they enumerate as characters. Other sequences are joined
        // element by element, e.g. {1, true, null} becomes "1|true|".
        if (value is System.Collections.IEnumerable enumerable and not string)
        {
            return string.Join("|", enumerable.Cast<object?>().Select(NormalizeScalar));
        }

        return NormalizeScalar(value);
    }

    private static string NormalizeScalar(object? value)
    {
        // Null elements become empty strings, unlike a top-level null, which stays null. Booleans
        // give lowercase text, and formattable values use the invariant culture, so 1.5 is always
        // "1.5" rather than "1,5".
        return value switch
        {
            null => string.Empty,
            bool bValue => bValue ? "true" : "false",
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture) ?? string.Empty,
            _ => value.ToString() ?? string.Empty,
        };
    }

    /// <summary>
    /// Recurses into IfSteps and ElseSteps; a disabled step is skipped together with its branches.
    /// Example: an enabled step with two if-steps and one else-step, followed by a disabled step,
    /// counts 1 + 2 + 1 = 4.
    /// </summary>
    private static int CountSteps(IList<ActionStep>? steps)
    {
        if (steps is null || steps.Count == 0)
        {
            return 0;
        }

        var count = 0;
        foreach (var step in steps)
        {
            if (step.Disabled)
            {
                continue;
            }

            count++;
            count += CountSteps(step.IfSteps);
            count += CountSteps(step.ElseSteps);
        }

        return count;
    }

    private static IReadOnlyList<BenchmarkCategorySummary> BuildCategorySummaries(
        IReadOnlyList<BenchmarkScenarioResult> scenarios)
    {
        // Unverified scenarios are left out. Categories are grouped case-insensitively, with the
        // key taken from the first scenario of each group.
        return scenarios
            .Where(static scenario => scenario.EquivalenceVerified)
            .GroupBy(static scenario => scenario.Category, StringComparer.OrdinalIgnoreCase)
            .Select(group =>
            {
                // Sorted ascending because Median reads the middle positions of an already ordered
                // array.
                var jsonMedians = group
                    .Select(static item => item.JsonSteps.Statistics.MedianMs)
                    .OrderBy(static value => value)
                    .ToArray();
                var scriptMedians = group
                    .Select(static item => item.CompiledScript.Statistics.MedianMs)
                    .OrderBy(static value => value)
                    .ToArray();
                // Each scenario's own SpeedupRatio is summarized by its median, not recomputed
                // from the category medians.
                var speedups = group
                    .Select(static item => item.SpeedupRatio)
                    .OrderBy(static value => value)
                    .ToArray();

                return new BenchmarkCategorySummary
                {
                    Category = group.Key,
                    ScenarioCount = group.Count(),
                    MedianJsonMs = Median(jsonMedians),
                    MedianScriptMs = Median(scriptMedians),
                    MedianSpeedupRatio = Median(speedups),
                };
            })
            .OrderBy(static summary => summary.Category, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Expects ascending input and returns 0 when empty. Example: [1, 3, 4, 10] gives mid 2, so (3
    /// + 4) / 2 = 3.5; [1, 3, 4] gives 3.
    /// </summary>
    private static double Median(double[] values)
    {
        if (values.Length == 0)
        {
            return 0;
        }

        var mid = values.Length / 2;
        return values.Length % 2 == 1
            ? values[mid]
            : (values[mid - 1] + values[mid]) / 2.0;
    }
}
