/*
 * Works out which step keys an action package or a parsed step fragment uses, then splits them
 * into keys the runtime has registered and keys it lacks. Analyze walks the program's steps and
 * every nested subprogram, whether or not anything references it. AnalyzeFragment walks the given
 * steps and only those package subprograms reached through sys:subprogram steps. Both paths fill
 * one case-insensitive key set and pass it, with the runtime's registered keys, to BuildReport,
 * which also looks up the module pack and implementation tier for each missing key.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core;
using System.Text.RegularExpressions;

namespace Quicker.ActionRuntime.Integration;

/// <summary>
/// 动作包支持性分析的静态自检工具。
/// </summary>
/// <remarks>
/// 在执行前扫描动作包中使用的步骤键，对照已注册运行时，判断哪些步骤可安全执行。
/// 主要用于 Quicker 主项目集成时的覆盖率审计与灰度控制。
/// </remarks>
public static class PackageSupportAnalyzer
{
    /// <summary>
    /// 分析动作包中的支持性情况。
    /// </summary>
    /// <param name="package">待分析的动作执行包。</param>
    /// <param name="runtime">用于对照的 ActionRuntime 实例；为空时使用默认运行时。</param>
    /// <returns>支持性分析报告。</returns>
    public static PackageSupportReport Analyze(
        ActionExecutionPackage package,
        IActionRuntime? runtime = null)
    {
        ArgumentNullException.ThrowIfNull(package);

        // Without a runtime, the comparison is against the cached core-only default, so scripting
        // or optional-pack keys count as unsupported.
        runtime ??= ActionRuntimeBootstrap.CreateDefaultRuntime();

        var supportedRegistry = runtime.RegisteredStepKeys.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var usedKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // A null Program passes null here; both collectors return early on null, giving an empty
        // report that counts as fully supported.
        CollectStepKeys(package.Program?.Steps!, usedKeys);
        CollectStepKeysFromPrograms(package.Program?.SubPrograms!, usedKeys);

        return BuildReport(usedKeys, supportedRegistry);
    }

    /// <summary>
    /// 判断指定动作包是否可以在当前运行时中安全执行。
    /// </summary>
    /// <param name="package">待判断的动作执行包。</param>
    /// <param name="runtime">用于对照的 ActionRuntime 实例；为空时使用默认运行时。</param>
    /// <returns>如果包中所有步骤均受支持则为 true，否则为 false。</returns>
    public static bool IsFullySupported(
        ActionExecutionPackage package,
        IActionRuntime? runtime = null)
    {
        return Analyze(package, runtime).IsFullySupported;
    }

    /// <summary>
    /// 分析一组 Quicker .step 文本 steps 的可执行性。
    /// </summary>
    /// <param name="steps">.step 引擎 parse 成功后的 ActionStep 列表。</param>
    /// <param name="availablePrograms">包级子流程集合，用于分析 subProgram 步骤引用的同名子流程。</param>
    /// <param name="runtime">用于对照的 ActionRuntime 实例；为空时使用默认运行时。</param>
    /// <returns>支持性分析报告。</returns>
    public static PackageSupportReport AnalyzeFragment(
        IList<ActionStep> steps,
        IList<SubProgram>? availablePrograms,
        IActionRuntime? runtime = null)
    {
        runtime ??= ActionRuntimeBootstrap.CreateDefaultRuntime();

        var supportedRegistry = runtime.RegisteredStepKeys.ToHashSet(StringComparer.OrdinalIgnoreCase);
        var usedKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // The fragment's own keys are collected first; the second pass only adds keys from
        // referenced subprograms and marker strings, starting with an empty visited set.
        CollectStepKeys(steps, usedKeys);
        CollectStepKeysFromReferencedSubPrograms(
            steps,
            availablePrograms,
            usedKeys,
            new HashSet<string>(StringComparer.OrdinalIgnoreCase));

        return BuildReport(usedKeys, supportedRegistry);
    }

    /// <summary>
    /// 根据已收集的步骤键和支持注册表构建支持性报告。
    /// </summary>
    private static PackageSupportReport BuildReport(
        HashSet<string> usedKeys,
        HashSet<string> supportedRegistry)
    {
        // Both lists come from the same distinct set, so each used key lands in exactly one of
        // them, sorted case-insensitively.
        var supported = usedKeys
            .Where(supportedRegistry.Contains)
            .OrderBy(key => key, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var unsupported = usedKeys
            .Where(key => !supportedRegistry.Contains(key))
            .OrderBy(key => key, StringComparer.OrdinalIgnoreCase)
            .ToList();

        // 构建详情列表：附带模块包信息与实现层级
        var details = unsupported
            .Select(stepKey =>
            {
                // The catalog lookup may find no pack, which leaves the pack fields null; the tier
                // is looked up regardless.
                var pack = ModulePackCatalog.TryGetPackForStep(stepKey);
                return new UnsupportedStepDetail
                {
                    StepRunnerKey = stepKey,
                    RequiredPackId = pack?.PackId,
                    RequiredPackDisplayName = pack?.DisplayName,
                    RequiredPackageId = pack?.PackageId,
                    ImplementationTier = StepImplementationTierCatalog.GetTier(stepKey),
                };
            })
            .ToList();

        // TotalStepCount counts distinct keys, not step occurrences, and it includes any fragment
        // marker strings.
        return new PackageSupportReport
        {
            SupportedStepKeys = supported,
            UnsupportedStepKeys = unsupported,
            UnsupportedStepDetails = details,
            TotalStepCount = usedKeys.Count,
        };
    }

    /// <summary>
    /// 从包级子程序集递归收集步骤键。
    /// </summary>
    private static void CollectStepKeysFromPrograms(
        IList<SubProgram> programs,
        ISet<string> keys)
    {
        if (programs is null)
        {
            return;
        }

        foreach (var program in programs)
        {
            CollectStepKeys(program.Steps, keys);
            // Recurses through nested subprograms to any depth; a null Steps or SubPrograms list
            // is skipped by the null checks.
            CollectStepKeysFromPrograms(program.SubPrograms, keys);
        }
    }

    /// <summary>
    /// 分析递归收集 Fragment 中 sys:subprogram 引用到的包级子流程步骤键。
    /// </summary>
    private static void CollectStepKeysFromReferencedSubPrograms(
        IList<ActionStep> steps,
        IList<SubProgram>? availablePrograms,
        ISet<string> keys,
        ISet<string> visitedProgramNames)
    {
        if (steps is null)
        {
            return;
        }

        foreach (var step in steps)
        {
            // A disabled step is skipped together with its if/else branches, so subprograms
            // referenced only inside it are not analysed.
            if (step.Disabled)
            {
                continue;
            }

            // Matched case-insensitively. This pass only follows the reference; the step's own key
            // is added by CollectStepKeys.
            if (string.Equals(step.StepRunnerKey, "sys:subprogram", StringComparison.OrdinalIgnoreCase))
            {
                CollectSubProgramReferenceKeys(step, availablePrograms, keys, visitedProgramNames);
            }

            CollectStepKeysFromReferencedSubPrograms(step.IfSteps, availablePrograms, keys, visitedProgramNames);
            CollectStepKeysFromReferencedSubPrograms(step.ElseSteps, availablePrograms, keys, visitedProgramNames);
        }
    }

    /// <summary>
    /// 收集某个 sys:subprogram 步骤引用到的包级子流程步骤键。
    /// </summary>
    private static void CollectSubProgramReferenceKeys(
        ActionStep step,
        IList<SubProgram>? availablePrograms,
        ISet<string> keys,
        ISet<string> visitedProgramNames)
    {
        if (!step.InputParams.TryGetValue("subProgram", out var parameter) || parameter is null)
        {
            return;
        }

        if (!string.IsNullOrWhiteSpace(parameter.VarKey))
        {
            // A name taken from a variable is unknown until run time, so a marker key is recorded
            // instead of following the reference.
            keys.Add(FragmentAnalysisMarkers.DynamicSubProgram);
            return;
        }

        var subProgramName = parameter.Value?.Trim();
        if (string.IsNullOrWhiteSpace(subProgramName))
        {
            return;
        }

        // Names beginning with %% or @@ are not looked up in the package; they are recorded with
        // the external marker instead.
        if (subProgramName.StartsWith("%%", StringComparison.Ordinal) ||
            subProgramName.StartsWith("@@", StringComparison.Ordinal))
        {
            keys.Add(FragmentAnalysisMarkers.ExternalSubProgram);
            return;
        }

        // 文件库复用子程序（整包模式）的 subProgram 值形如
        // {templateGuid}@{versionNumber}@{scriptBase64}。
        // 在 fragment 解析中这些值会作为子程序名出现，但实际是外部脚本引用，
        // 不能归入本地包级子流程的静态分析范围。
        if (IsSharedTemplateSubProgramIdentifier(subProgramName))
        {
            // Only the leading shape is matched: hex groups of 8-4-4-4-12, then '@', then digits,
            // then '@'. Whatever follows the second '@' is not checked.
            keys.Add(FragmentAnalysisMarkers.ExternalSubProgram);
            return;
        }

        // The visited set, compared case-insensitively, stops cycles such as A calling B calling A
        // and keeps a subprogram reached twice from being walked again.
        var subProgram = FindSubProgramByName(availablePrograms, subProgramName);
        if (subProgram is null || !visitedProgramNames.Add(subProgram.Name ?? subProgramName))
        {
            return;
        }

        CollectStepKeys(subProgram.Steps, keys);
        // A subprogram with its own nested subprograms resolves further references only among
        // them; otherwise the caller's list stays in scope.
        CollectStepKeysFromReferencedSubPrograms(
            subProgram.Steps,
            subProgram.SubPrograms is { Count: > 0 } ? subProgram.SubPrograms : availablePrograms,
            keys,
            visitedProgramNames);
    }

    /// <summary>
    /// 按名称查找包级子流程。
    /// </summary>
    private static SubProgram? FindSubProgramByName(
        IList<SubProgram>? programs,
        string name)
    {
        if (programs is null)
        {
            return null;
        }

        foreach (var program in programs)
        {
            // Depth-first: a program is checked before its children, and the first
            // case-insensitive match wins when names repeat.
            if (string.Equals(program.Name, name, StringComparison.OrdinalIgnoreCase))
            {
                return program;
            }

            var nested = FindSubProgramByName(program.SubPrograms, name);
            if (nested is not null)
            {
                return nested;
            }
        }

        return null;
    }

    /// <summary>
    /// 模板共享子程序引用格式：{guid}@{number}@{base64-script}。
    /// </summary>
    private static bool IsSharedTemplateSubProgramIdentifier(string? name) =>
        Regex.IsMatch(
            name ?? string.Empty,
            @"^[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}@[0-9]+@",
            RegexOptions.CultureInvariant);

    /// <summary>
    /// Marker keys record subprogram references that cannot be resolved from the fragment. Once
    /// added to the used-key set, they appear as unsupported unless the registry contains the same
    /// string, which blocks a fully supported result.
    /// </summary>
    private static class FragmentAnalysisMarkers
    {
        internal const string DynamicSubProgram = "<fragment:dynamic-subprogram>";
        internal const string ExternalSubProgram = "<fragment:external-subprogram>";
    }

    /// <summary>
    /// 根据步骤列表递归收集非禁用步骤的步骤键，包括 if/else 嵌套步骤。
    /// </summary>
    private static void CollectStepKeys(IList<ActionStep> steps, ISet<string> keys)
    {
        if (steps is null)
        {
            return;
        }

        foreach (var step in steps)
        {
            // Skipping here also skips the step's if/else children, so nested keys under a
            // disabled or keyless step are not counted.
            if (step.Disabled || string.IsNullOrWhiteSpace(step.StepRunnerKey))
            {
                continue;
            }

            // The set's case-insensitive comparer merges keys that differ only in letter case.
            keys.Add(step.StepRunnerKey);

            CollectStepKeys(step.IfSteps, keys);
            CollectStepKeys(step.ElseSteps, keys);
        }
    }
}
