/*
 * Decides, from a group step's settings and child steps, whether the group can be emitted inline
 * under the group-scope protocol. NeedsFinalize reads only the group's own inputs and outputs.
 * HasEarlyExit walks the child list recursively, descending into nested groups and if branches but
 * stopping at repeat and each loops. Both are stateless checks over the step model, and step keys
 * are compared case-insensitively.
 */
using System;
using System.Collections.Generic;
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Codegen;

namespace Quicker.ActionRuntime.Core.Compilation;

/// <summary>
/// 判断一个组步骤 —— 把它原地生成带子块的代码(而不是退回解释器 fallback)安不安全。
/// 这是「统一跳出码生成器」里 "组作用域协议" 的触发条件。
/// </summary>
/// <remarks>
/// 一个组如果内部没有「真实跳出」(早离开它的脚本流),就没必要每次执行都重置。两件事都得全满足才算「没有跳出」:
/// <list type="number">
/// <item><description><see cref="NeedsFinalize"/>:收集块自己没有显式跳出(没接成功判断/错误文本 /「遇到错误」是「跳出流程」),
///   执行完会落到结束动作阶段。</description></item>
/// <item><description><see cref="HasEarlyExit"/>:块里没有 sys:break / continue / stop 这类早退;
///   其中嵌套的循环(sys:repeat / each)算自己一块作用域,里面的跳出不逃出这个组;
///   嵌套的组和 if 的子块里的跳出会上浮到这个组。</description></item>
/// </list>
/// </remarks>
internal static class GroupStepAnalyzer
{
    /// <summary>有「跳过错误」输入或接了输出(成功判断 / 错误文本)才会被结束动作阶段用得着 —— 否则可以跳过写收尾。</summary>
    internal static bool NeedsFinalize(ActionStep step)
    {
        // A skipErr input only matters when it is present; an absent or null entry falls through
        // to the output check.
        if (step.InputParams.TryGetValue("skipErr", out var skip) && skip != null)
        {
            if (!string.IsNullOrWhiteSpace(skip.VarKey)) return true; // 变量输入在 TryInterpret 阶段才取值,宁可保守走 fallback
            // A literal value that doesn't parse as a bool counts as on: "False" parses and falls
            // through to the output check, while an empty value or "yes" returns true.
            if (!bool.TryParse(skip.Value, out var skipOn) || skipOn) return true;
        }
        return HasWiredOutput(step, "isSuccess") || HasWiredOutput(step, "errorMessage");
    }

    /// <summary>块内是否出现「早离开块」的跳出:sys:break / continue / stop,以及在块里直接做的 if 和嵌套组(它们的子块若跳出,会原样上浮到这个组)。</summary>
    internal static bool HasEarlyExit(IList<ActionStep>? steps, bool insideLoop = false)
    {
        if (steps is null || steps.Count == 0) return false;

        foreach (var s in steps)
        {
            // Disabled steps never run, so any exit inside them, or inside their children, is
            // ignored.
            if (s.Disabled) continue;
            // insideLoop only suppresses this direct check; the recursive calls below pass it
            // through unchanged, so only a caller can set it.
            if (!insideLoop && IsFlowControlExit(s.StepRunnerKey)) return true;   // sys:break / continue / stop

            if (IsRepeatStep(s.StepRunnerKey) || IsEachStep(s.StepRunnerKey))     // 嵌套循环自己就是一块作用域,
                continue;                                                         // 里面的跳出不逃出这个组。
            // A group's children sit in IfSteps and its ElseSteps aren't examined. A group without
            // an early exit falls through to the if check below, which it doesn't match.
            if (IsGroupStep(s.StepRunnerKey) && HasEarlyExit(s.IfSteps, insideLoop))    // 再嵌一层的组,它那一块跳出会上浮到这个组
                return true;

            if (IsIfStep(s.StepRunnerKey) || IsSimpleIfStep(s.StepRunnerKey))
            {
                if (HasEarlyExit(s.IfSteps, insideLoop))    return true;
                if (HasEarlyExit(s.ElseSteps, insideLoop))  return true;
            }
        }
        return false;
    }

    /// <summary>
    /// An output counts as wired only when its bound value is non-blank.
    /// </summary>
    private static bool HasWiredOutput(ActionStep step, string outputKey) =>
        step.OutputParams.TryGetValue(outputKey, out var v) && !string.IsNullOrWhiteSpace(v);

    // ---- 步骤 key 判断 ----

    /// <summary>sys:break / continue / stop —— 「控制执行流程」的显式跳出。</summary>
    private static bool IsFlowControlExit(string stepRunnerKey) =>
        string.Equals(stepRunnerKey, "sys:break", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(stepRunnerKey, "sys:continue", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(stepRunnerKey, "sys:stop", StringComparison.OrdinalIgnoreCase);

    private static bool IsIfStep(string stepRunnerKey) => string.Equals(stepRunnerKey, "sys:if", StringComparison.OrdinalIgnoreCase);

    private static bool IsSimpleIfStep(string stepRunnerKey) => string.Equals(stepRunnerKey, "sys:simpleIf", StringComparison.OrdinalIgnoreCase);

    private static bool IsRepeatStep(string stepRunnerKey) => string.Equals(stepRunnerKey, "sys:repeat", StringComparison.OrdinalIgnoreCase);

    private static bool IsEachStep(string stepRunnerKey) => string.Equals(stepRunnerKey, "sys:each", StringComparison.OrdinalIgnoreCase);

    private static bool IsGroupStep(string stepRunnerKey) => string.Equals(stepRunnerKey, "sys:group", StringComparison.OrdinalIgnoreCase);
}
