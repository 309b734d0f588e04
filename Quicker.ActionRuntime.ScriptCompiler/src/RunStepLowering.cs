/*
 * Lowers one step into a single `ctx.runStep` line on the compile context. The runner key becomes
 * a single-quoted JS string. Input parameters become an object literal whose values come from
 * `StepLoweringRegistry.EmitParamStatic`. Output parameters become an object literal of quoted
 * target names. Both objects list their keys sorted case-insensitively, so the emitted text does
 * not depend on dictionary order.
 */
using System;
using System.Linq;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.ScriptCompiler;

/// <summary>
/// 将 <c>ActionStep</c> 下沉成
/// <c>ctx.runStep(key, inputs, outputs)</c> 调用。
/// <para>
/// 写法约定：
/// 第一个参数为 jsOps key 字符串字面量；第二个参数为输入对象字面量，
/// 每个键值沿用 <see cref="StepLoweringRegistry.EmitParamStatic"/> 的参数语义；
/// 第三个参数为输出映射对象字面量（没有输出参数时省略）。
/// </para>
/// </summary>
internal static class RunStepLowering
{
    internal static void Emit(ActionStep step, CompileContext context)
    {
        // Backslashes are doubled before quotes are escaped, because the reverse order would
        // double the backslash added for each quote. For example, a'b becomes a\'b.
        var key = step.StepRunnerKey.Replace("\\", "\\\\", StringComparison.Ordinal).Replace("'", "\\'", StringComparison.Ordinal);
        var inputs = BuildInputsObject(step);
        var outputs = BuildOutputsObject(step);

        // Outputs come back empty only when the step has no output parameters, and then the third
        // argument is left out.
        if (string.IsNullOrEmpty(outputs))
        {
            context.Emit($"ctx.runStep('{key}', {inputs});");
        }
        else
        {
            context.Emit($"ctx.runStep('{key}', {inputs}, {outputs});");
        }
    }

    private static string BuildInputsObject(ActionStep step)
    {
        // With no inputs the call still gets `{}`, so the second argument is present in both
        // emitted forms.
        if (step.InputParams.Count == 0)
        {
            return "{}";
        }

        var pairs = step.InputParams
            .OrderBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase)
            .Select(pair =>
                $"{ToJsPropertyKey(pair.Key)}: {StepLoweringRegistry.EmitParamStatic(pair.Value)}");

        return "{ " + string.Join(", ", pairs) + " }";
    }

    private static string BuildOutputsObject(ActionStep step)
    {
        if (step.OutputParams.Count == 0)
        {
            return string.Empty;
        }

        var pairs = step.OutputParams
            .OrderBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase)
            .Select(pair =>
            {
                // Each output value is written as a quoted string, using the same escaping as the
                // key.
                var escapedValue = pair.Value.Replace("\\", "\\\\").Replace("'", "\\'");
                return $"{ToJsPropertyKey(pair.Key)}: '{escapedValue}'";
            });

        return "{ " + string.Join(", ", pairs) + " }";
    }

    /// <summary>参数名原样作为对象键：合法标识符直接写，否则写成单引号字符串键（步骤按原名读取参数）。</summary>
    private static string ToJsPropertyKey(string name)
    {
        // For example, myVar_1 stays bare, while 1a, my-var or an empty name become the quoted
        // keys '1a', 'my-var' and ''. `char.IsLetter` also accepts non-ASCII letters.
        var isIdentifier = name.Length > 0
            && (char.IsLetter(name[0]) || name[0] == '_')
            && name.All(ch => char.IsLetterOrDigit(ch) || ch == '_');
        return isIdentifier ? name : "'" + name.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
    }
}
