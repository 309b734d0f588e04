/*
 * Writes a finished BenchmarkReport to disk in two forms: an indented JSON document built with
 * Newtonsoft.Json, and a Markdown report whose labels and prose are in Chinese. Both public
 * writers first create the output file's parent directory, then build the whole text in memory and
 * write it in one call as UTF-8, replacing any existing file. Both compute the overall speedup
 * median from equivalence-verified scenarios only. The Markdown writer emits its sections in a
 * fixed order and hands statistics rows, the closing interpretation, median calculation and number
 * formatting to private helpers that keep no state between calls.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Quicker.ActionRuntime.Benchmarks.Models;

namespace Quicker.ActionRuntime.Benchmarks;

public static class BenchmarkReportWriter
{
    public static void WriteJson(BenchmarkReport report, string outputPath)
    {
        // For a bare file name such as "report.json", GetDirectoryName yields an empty string, so
        // the guard skips CreateDirectory, which would throw on an empty path; CreateDirectory
        // does nothing when the folder already exists.
        string? directory = Path.GetDirectoryName(outputPath);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }
        // The anonymous projection fixes the JSON shape: Config is cut down to three fields, and
        // Summary carries a median that exists only in the output.
        var dto = new
        {
            report.Environment,
            Config = new
            {
                report.Config.WarmupIterations,
                report.Config.MeasurementIterations,
                report.Config.ForceGcBetweenModes
            },
            Summary = new
            {
                report.PassedScenarioCount,
                report.FailedScenarioCount,
                OverallMedianSpeedupRatio = Median(report.Scenarios.Where(scenario => scenario.EquivalenceVerified).Select(scenario => scenario.SpeedupRatio).ToArray())
            },
            report.CategorySummaries,
            Scenarios = report.Scenarios.Select(scenario => new
            {
                scenario.Id,
                scenario.Name,
                scenario.Category,
                scenario.Description,
                scenario.StepCount,
                scenario.EquivalenceVerified,
                scenario.EquivalenceNote,
                scenario.CompileMs,
                scenario.SpeedupRatio,
                scenario.JsonOverheadPercent,
                JsonSteps = ToDto(scenario.JsonSteps),
                CompiledScript = ToDto(scenario.CompiledScript)
            })
        };
        // WriteAllText with Encoding.UTF8 writes a byte-order mark and overwrites any file already
        // at the path.
        File.WriteAllText(outputPath, JsonConvert.SerializeObject(dto, Formatting.Indented), Encoding.UTF8);
    }

    public static void WriteMarkdown(BenchmarkReport report, string outputPath)
    {
        string? directory = Path.GetDirectoryName(outputPath);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }
        StringBuilder builder = new();
        builder.AppendLine("# ActionRuntime 性能对比测试报告");
        builder.AppendLine();
        builder.AppendLine("对比 **JSON Step 逐步调度** 与 **编译后 Script SDK 脚本** 的执行性能。");
        builder.AppendLine();
        builder.AppendLine("## 测试环境");
        builder.AppendLine();
        builder.AppendLine("| 项目 | 值 |");
        builder.AppendLine("| --- | --- |");
        builder.AppendLine($"| 机器 | {report.Environment.MachineName} |");
        builder.AppendLine($"| 操作系统 | {report.Environment.OsDescription} |");
        builder.AppendLine($"| 运行时 | {report.Environment.FrameworkDescription} |");
        builder.AppendLine($"| 逻辑处理器 | {report.Environment.ProcessorCount} |");
        builder.AppendLine($"| 开始时间 (UTC) | {report.Environment.StartedAt:O} |");
        builder.AppendLine($"| 总耗时 | {report.Environment.TotalDuration.TotalSeconds:F1}s |");
        builder.AppendLine();
        builder.AppendLine("## 测试配置");
        builder.AppendLine();
        builder.AppendLine("| 参数 | 值 |");
        builder.AppendLine("| --- | --- |");
        builder.AppendLine($"| 预热迭代 | {report.Config.WarmupIterations} |");
        builder.AppendLine($"| 测量迭代 | {report.Config.MeasurementIterations} |");
        builder.AppendLine($"| 模式间强制 GC | {(report.Config.ForceGcBetweenModes ? "是" : "否")} |");
        builder.AppendLine();
        builder.AppendLine("## 方法说明");
        builder.AppendLine();
        builder.AppendLine("1. **JSON Steps**：通过 `ActionRuntimeExecutor` 按 Quicker 动作 JSON 逐步执行 `IStepModule`。");
        builder.AppendLine("2. **Compiled Script**：先用 `ActionToScriptCompiler` 将同一份 JSON 编译为 `ctx.*` 脚本，再通过 `ScriptExecutor`（优先 Roslyn C#，回退 Jint）执行。");
        builder.AppendLine("3. 每个场景在计时前先验证两种路径的输出变量等价。");
        builder.AppendLine("4. 脚本路径在同一 `ScriptExecutor` 内复用运行时；Roslyn 路径缓存编译后的 C# 委托，Jint 路径缓存 `PrepareScript` 与 `Engine`。");
        builder.AppendLine("5. `Speedup = JSON 中位数耗时 / Script 中位数耗时`；大于 1 表示脚本更快。");
        builder.AppendLine();
        builder.AppendLine("## 总体结果");
        builder.AppendLine();
        builder.AppendLine("| 指标 | 值 |");
        builder.AppendLine("| --- | --- |");
        builder.AppendLine($"| 通过场景 | {report.PassedScenarioCount} |");
        builder.AppendLine($"| 失败场景 | {report.FailedScenarioCount} |");
        // Recomputed with the same filter as the JSON summary so both outputs report the same
        // number.
        double overallMedian = Median(report.Scenarios.Where(scenario => scenario.EquivalenceVerified).Select(scenario => scenario.SpeedupRatio).ToArray());
        builder.AppendLine($"| 总体中位加速比 | {FormatNumber(overallMedian)}x |");
        builder.AppendLine();

        // With no category summaries the whole section, heading included, is left out.
        if (report.CategorySummaries.Count > 0)
        {
            builder.AppendLine("## 分类汇总");
            builder.AppendLine();
            builder.AppendLine("| 分类 | 场景数 | JSON 中位 (ms) | Script 中位 (ms) | 中位加速比 |");
            builder.AppendLine("| --- | ---: | ---: | ---: | ---: |");
            foreach (BenchmarkCategorySummary summary in report.CategorySummaries)
            {
                builder.AppendLine($"| {summary.Category} | {summary.ScenarioCount} | {FormatNumber(summary.MedianJsonMs)} | {FormatNumber(summary.MedianScriptMs)} | {FormatNumber(summary.MedianSpeedupRatio)}x |");
            }
            builder.AppendLine();
        }

        builder.AppendLine("## 场景明细");
        builder.AppendLine();
        builder.AppendLine("| 场景 | 分类 | 步骤数 | 编译 (ms) | JSON 中位 (ms) | Script 中位 (ms) | 加速比 | JSON 开销 | 等价 |");
        builder.AppendLine("| --- | --- | ---: | ---: | ---: | ---: | ---: | ---: | --- |");
        // Every scenario gets a row, failed ones included, with ✓ or ✗ in the last column showing
        // whether equivalence was verified.
        foreach (BenchmarkScenarioResult scenario in report.Scenarios)
        {
            builder.AppendLine($"| {scenario.Name} | {scenario.Category} | {scenario.StepCount} | {FormatNumber(scenario.CompileMs)} | {FormatNumber(scenario.JsonSteps.Statistics.MedianMs)} | {FormatNumber(scenario.CompiledScript.Statistics.MedianMs)} | {FormatNumber(scenario.SpeedupRatio)}x | {FormatNumber(scenario.JsonOverheadPercent)}% | {(scenario.EquivalenceVerified ? "✓" : "✗")} |");
        }

        builder.AppendLine();
        builder.AppendLine("### 统计分布（ms）");
        builder.AppendLine();
        // Distribution tables are written only for verified scenarios; failed ones appear in the
        // later failure list instead.
        foreach (BenchmarkScenarioResult scenario in report.Scenarios.Where(item => item.EquivalenceVerified))
        {
            builder.AppendLine($"#### {scenario.Name} (`{scenario.Id}`)");
            builder.AppendLine();
            builder.AppendLine(scenario.Description);
            builder.AppendLine();
            builder.AppendLine("| 模式 | Min | Median | Mean | P95 | Max | StdDev |");
            builder.AppendLine("| --- | ---: | ---: | ---: | ---: | ---: | ---: |");
            AppendStatsRow(builder, "JSON Steps", scenario.JsonSteps.Statistics);
            AppendStatsRow(builder, "Compiled Script", scenario.CompiledScript.Statistics);
            builder.AppendLine();
        }

        // The heading depends on the stored failure count, while the list below is built by
        // filtering on EquivalenceVerified; each entry shows the scenario's EquivalenceNote.
        if (report.FailedScenarioCount > 0)
        {
            builder.AppendLine("## 失败场景");
            builder.AppendLine();
            foreach (BenchmarkScenarioResult scenario in report.Scenarios.Where(item => !item.EquivalenceVerified))
            {
                builder.AppendLine($"- **{scenario.Name}** (`{scenario.Id}`): {scenario.EquivalenceNote}");
            }
            builder.AppendLine();
        }

        builder.AppendLine("## 结论与解读");
        builder.AppendLine();
        builder.AppendLine(BuildInterpretation(report));

        File.WriteAllText(outputPath, builder.ToString(), Encoding.UTF8);
    }

    /// <summary>
    /// Writes one table row per mode in the same column order as the header at 135, with every
    /// value passed through FormatNumber.
    /// </summary>
    private static void AppendStatsRow(StringBuilder builder, string label, BenchmarkStatistics stats)
    {
        builder.AppendLine($"| {label} | {FormatNumber(stats.MinMs)} | {FormatNumber(stats.MedianMs)} | {FormatNumber(stats.MeanMs)} | {FormatNumber(stats.P95Ms)} | {FormatNumber(stats.MaxMs)} | {FormatNumber(stats.StdDevMs)} |");
    }

    /// <summary>
    /// Builds the closing bullet list from verified scenarios only, or returns a single fixed
    /// sentence when none passed.
    /// </summary>
    private static string BuildInterpretation(BenchmarkReport report)
    {
        BenchmarkScenarioResult[] passed = report.Scenarios.Where(scenario => scenario.EquivalenceVerified).ToArray();
        if (passed.Length == 0)
        {
            return "所有场景均未通过等价性验证，请先修复编译或运行时差异后再解读性能数据。";
        }

        // Ratios within 5% of parity count as neutral. For example, 1.2 counts as script-faster,
        // 0.9 as JSON-faster, and 1.03 falls into the remainder computed at 175.
        int scriptFaster = passed.Count(scenario => scenario.SpeedupRatio > 1.05);
        int jsonFaster = passed.Count(scenario => scenario.SpeedupRatio < 0.95);
        int neutral = passed.Length - scriptFaster - jsonFaster;
        // Because passed is non-empty at this point, MaxBy and MinBy each return a scenario.
        BenchmarkScenarioResult? bestScript = passed.MaxBy(scenario => scenario.SpeedupRatio);
        BenchmarkScenarioResult? bestJson = passed.MinBy(scenario => scenario.SpeedupRatio);

        StringBuilder builder = new();
        builder.AppendLine($"- 在 {passed.Length} 个通过场景中，脚本明显更快 {scriptFaster} 个，JSON 明显更快 {jsonFaster} 个，接近持平 {neutral} 个。");
        if (bestScript is not null)
        {
            builder.AppendLine($"- 脚本优势最大：**{bestScript.Name}**（加速比 {FormatNumber(bestScript.SpeedupRatio)}x）。");
        }
        // The JSON-advantage line appears only when the lowest ratio is below 1. It is shown
        // inverted, so a ratio of 0.5 prints as "2x", meaning the script took twice as long.
        if (bestJson is not null && bestJson.SpeedupRatio < 1)
        {
            builder.AppendLine($"- JSON 优势最大：**{bestJson.Name}**（脚本为 JSON 的 {FormatNumber(1 / bestJson.SpeedupRatio)}x 耗时）。");
        }

        builder.AppendLine("- JSON 路径的额外开销主要来自逐步模块调度、参数读写与上下文切换。");
        builder.AppendLine("- 脚本路径优先使用 Roslyn 编译 C#（含 C# 原生控制流折叠）；无法转译时回退 Jint。");
        builder.AppendLine("- 编译耗时为一次性成本，适合在动作发布或缓存阶段承担，而非每次执行。");
        // TrimEnd drops the trailing newline so that the caller's AppendLine ends the report
        // without an extra blank line.
        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// Converting Mode to a string makes the JSON show the enum name, which Newtonsoft otherwise
    /// writes as a number; SamplesMs is emitted under the key "Samples".
    /// </summary>
    private static object ToDto(BenchmarkScenarioTiming timing)
    {
        return new
        {
            Mode = timing.Mode.ToString(),
            timing.Statistics,
            Samples = timing.SamplesMs
        };
    }

    /// <summary>
    /// An empty input returns 0, so the report shows 0x instead of failing. The input is sorted as
    /// a copy and left unchanged. For [3,1,2], the sorted array is [1,2,3] and mid is 1, giving 2.
    /// For [4,1,3,2], the sorted array is [1,2,3,4] and mid is 2, giving (2+3)/2 = 2.5.
    /// </summary>
    private static double Median(double[] values)
    {
        if (values.Length == 0)
        {
            return 0;
        }

        double[] sorted = values.OrderBy(value => value).ToArray();
        int mid = sorted.Length / 2;
        return sorted.Length % 2 == 1 ? sorted[mid] : (sorted[mid - 1] + sorted[mid]) / 2;
    }

    /// <summary>
    /// Keeps at most three decimals and drops trailing zeros, always with a period as the
    /// separator: 1.23456 becomes "1.235" and 2.0 becomes "2".
    /// </summary>
    private static string FormatNumber(double value)
    {
        return value.ToString("0.###", CultureInfo.InvariantCulture);
    }
}
