/*
 * Compiles an action program into one JavaScript script: declared variable defaults are written
 * first, then each enabled step is offered to a StepLoweringRegistry, and a step it cannot lower
 * is emitted through RunStepLowering and its info is recorded. One CompileContext carries the
 * emitter, export keys, step index and warnings through the whole run. The finished script is then
 * given to JavaScriptToCSharpTranspiler, and CSharpScript stays null when that fails.
 */
using System;
using System.Collections.Generic;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.ScriptCompiler;

/// <summary>
/// 把动作程序编译为 <c>function main(ctx)</c> JavaScript，并尽量转译出等价的 C# 脚本。
/// 没有下沉处理器的步骤走 <c>ctx.runStep</c> 通用回退，并记入 <see cref="ScriptCompileResult.UnsupportedSteps"/>。
/// </summary>
public sealed class ActionToScriptCompiler
{
    private readonly StepLoweringRegistry _registry = new();

    public ScriptCompileResult Compile(XAction program)
    {
        ArgumentNullException.ThrowIfNull(program);

        var context = new CompileContext(StepExportKeyCollector.Collect(program));
        var unsupported = new List<UnsupportedStepInfo>();
        var stepIndex = 0;

        // TryLower receives this local function as its callback, so any nested steps it compiles
        // share the same counter, context and unsupported list.
        void CompileSteps(IList<ActionStep> steps)
        {
            foreach (var step in steps)
            {
                if (step.Disabled)
                    continue;

                // Disabled steps are skipped before this point, so they never take an index.
                context.StepIndex = stepIndex++;
                if (!_registry.TryLower(step, context, CompileSteps, out var info))
                {
                    RunStepLowering.Emit(step, context);
                    unsupported.Add(info!);
                }
            }
        }

        // 声明变量的默认值在脚本开头写入（不覆盖执行包已给出的初值），脚本不依赖执行包中的程序声明。
        foreach (var variable in program.Variables)
        {
            if (!string.IsNullOrWhiteSpace(variable.Key) && !string.IsNullOrEmpty(variable.DefaultValue))
            {
                var current = "ctx.vars." + StepLoweringRegistry.ToJsIdentifier(variable.Key);
                // Only String and MultilineString defaults are written as text literals; every
                // other type is passed to ToJsLiteral as numeric.
                var numeric = variable.Type is not (ActionVarType.String or ActionVarType.MultilineString);
                context.Assign(variable.Key, $"{current} ?? {StepLoweringRegistry.ToJsLiteral(variable.DefaultValue, numeric)}");
            }
        }

        CompileSteps(program.Steps);
        var script = context.Emitter.Build();
        return new ScriptCompileResult
        {
            Script = script,
            CSharpScript = JavaScriptToCSharpTranspiler.TryTranspile(script, out var csharp) ? csharp : null,
            Warnings = context.Warnings,
            UnsupportedSteps = unsupported,
        };
    }
}
