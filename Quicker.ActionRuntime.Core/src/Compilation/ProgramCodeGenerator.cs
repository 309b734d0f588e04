/*
 * Turns an expanded compile request into the C# source of one class deriving from
 * CompiledProgramBase. Generate builds a variable registry, publishes it on two static hooks while
 * the step list is emitted, and takes the resulting body lines. BuildSource then wraps those lines
 * in usings, a namespace, the class, an optional Vars class and the Run override. The hooks are
 * cleared in finally, and the lock keeps concurrent calls from seeing each other's registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Codegen;

namespace Quicker.ActionRuntime.Core.Compilation;

/// <summary>
/// 把在替换值前展开后的 <see cref="ProgramCompileRequest"/> 生成为一份 C# 源码文本。
/// 产物是可被 Roslyn 编译、并继承 <see cref="CompiledProgramBase"/> 的类。
/// </summary>
internal static class ProgramCodeGenerator
{
    private static readonly object GenerateLock = new();

    /// <summary>
    /// 用 <see cref="StepCodeEmitterRegistry"/> 里注册的步骤 emitter 就地生成步骤代码;
    /// 生成期间把变量注册表挂到 <see cref="CompiledVarEmitContext"/> 与 <see cref="VarAssignmentCodegen.SetStatementHook"/> 上,结束后复位。
    /// </summary>
    public static ProgramCodegenDraft Generate(ProgramCompileRequest request, StepCodeEmitterRegistry registry)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(registry);

        // The registry hooks below are process-wide, so one program is generated at a time.
        lock (GenerateLock)
        {
        // The registry may be null; every later use checks for that, and a null registry means the
        // output has no Vars class and no v local.
        var varRegistry = CompiledVarRegistry.Create(request.Variables);
        CompiledVarEmitContext.Current = varRegistry;
        VarAssignmentCodegen.SetStatementHook = varRegistry is null ? null : (key, value) => varRegistry.EmitSetStatement(key, value);
        try
        {
            var state = new StepEmitState
            {
                Vars = varRegistry
            };
            // The eight-space indent matches the Run body that BuildSource places these lines in.
            var emitted = StepListCodeEmitter.EmitSteps(request.Steps, registry, "        ", StepEmitContext.Linear, 0, state, false);
            var typeName   = SanitizeTypeName(request.TypeName);
            var sourceCode = BuildSource(typeName, emitted.Lines, varRegistry);

            // TypeName is qualified with the namespace BuildSource declares, so it names the
            // generated class. IsSuccess is always true on this path, and UnsupportedStepKeys
            // keeps its empty default.
            return new ProgramCodegenDraft
            {
                IsSuccess    = true,
                SourceCode   = sourceCode,
                TypeName     = "Quicker.ActionRuntime.Generated." + typeName,
                FallbackStepKeys = emitted.FallbackStepKeys
            };
        }
        finally
        {
            // The reset runs even when emission throws, so a later call never sees a stale
            // registry.
            CompiledVarEmitContext.Current = null;
            VarAssignmentCodegen.SetStatementHook = null;
        }
        }
    }

    private static string BuildSource(string typeName, IReadOnlyList<string> bodyLines, CompiledVarRegistry? varRegistry)
    {
        var sb = new StringBuilder();
        sb.AppendLine("using System;");
        sb.AppendLine("using System.Collections.Generic;");
        sb.AppendLine("using Quicker.ActionRuntime.Abstractions;");
        sb.AppendLine("using Quicker.ActionRuntime.Abstractions.Models;");
        sb.AppendLine("using Quicker.ActionRuntime.Abstractions.Operations.Flow;");
        sb.AppendLine("using Quicker.ActionRuntime.Core.Compilation;");
        sb.AppendLine();
        sb.AppendLine("namespace Quicker.ActionRuntime.Generated;");
        sb.AppendLine();
        sb.AppendLine($"public sealed class {typeName} : CompiledProgramBase");
        sb.AppendLine("{");

        if (varRegistry is not null)
        {
            // The Vars class is emitted only when there are variables; Run then binds it as v, the
            // name NativeExprCodegen uses for variable references.
            foreach (var line in CompiledVarsCodegen.EmitVarsClass(varRegistry, "    "))
            {
                sb.AppendLine(line);
            }

            sb.AppendLine();
        }

        sb.AppendLine("    protected override void Run(IRuntimeContext ctx)");
        sb.AppendLine("    {");
        if (varRegistry is not null)
        {
            sb.AppendLine("        var v = Bind<Vars>(ctx);");
        }

        foreach (var line in bodyLines)
        {
            // Body lines already carry their indentation and are appended as they are.
            sb.AppendLine(line);
        }

        sb.AppendLine("    }");
        sb.AppendLine("}");
        return sb.ToString();
    }

    private static string SanitizeTypeName(string typeName)
    {
        if (string.IsNullOrWhiteSpace(typeName))
        {
            // Blank names fall back to a fixed default.
            return "CompiledProgram";
        }

        // Only letters, digits and underscores survive. If nothing is left, or the first character
        // isn't a letter, a prefix is added: "2 go!" becomes "2go" and then "CompiledProgram_2go".
        var sanitized = new string(typeName.Where(ch => char.IsLetterOrDigit(ch) || ch == '_').ToArray());
        if (sanitized.Length == 0 || !char.IsLetter(sanitized[0]))
        {
            sanitized = "CompiledProgram_" + sanitized;
        }

        return sanitized;
    }
}

/// <summary>代码生成器的输出草稿。</summary>
internal sealed class ProgramCodegenDraft
{
    public bool IsSuccess { get; init; }
    public string?       SourceCode   { get; init; }
    public string?       TypeName   { get; init; }
    /// <summary>
    /// Generate above doesn't set this, so its drafts keep the empty default.
    /// </summary>
    public IReadOnlyList<string> UnsupportedStepKeys { get; init; } = Array.Empty<string>();
    /// <summary>
    /// 生成代码里仍交给解释器执行的步骤 key。
    /// </summary>
    public IReadOnlyList<string> FallbackStepKeys { get; init; } = Array.Empty<string>();
}
