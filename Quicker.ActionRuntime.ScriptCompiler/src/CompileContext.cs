/*
 * Holds the mutable state of one compile. Every emitted line goes through the shared
 * ScriptEmitter. Writing a variable whose name is in the export-key set also adds an export entry.
 * Export keys are matched ignoring case, and temp names come from one counter that only grows.
 */
using System;
using System.Collections.Generic;

namespace Quicker.ActionRuntime.ScriptCompiler;

/// <summary>
/// 一次编译的共享状态：JS 发射器、导出变量、临时名计数、当前步骤索引与警告。
/// 临时名统一以 <c>__</c> 开头，转译器据此把 <c>__name.key</c> 改写为字典访问。
/// </summary>
internal sealed class CompileContext
{
    private readonly List<string> _warnings = new();
    private int _tempCounter;

    public CompileContext(IEnumerable<string> exportKeys)
    {
        ExportKeys = new HashSet<string>(exportKeys, StringComparer.OrdinalIgnoreCase);
    }

    public ScriptEmitter Emitter { get; } = new();

    public ISet<string> ExportKeys { get; }

    /// <summary>当前步骤在先序扁平列表中的索引。</summary>
    public int StepIndex { get; set; }

    public IReadOnlyList<string> Warnings => _warnings;

    public void Emit(string line) => Emitter.Emit(line);

    /// <summary>发射 <c>ctx.vars.x = expr;</c>，输出变量同时登记导出。</summary>
    public void Assign(string variableName, string jsExpression, string? literal = null)
    {
        var jsName = StepLoweringRegistry.ToJsIdentifier(variableName);
        // When literal is given, it replaces jsExpression in the emitted statement.
        Emit($"ctx.vars.{jsName} = {literal ?? jsExpression};");
        ExportIfNeeded(variableName);
    }

    /// <summary>宿主 API 自行写变量的语句：只发射语句并登记导出。</summary>
    public void EmitFlowSideEffect(string outputVar, string statement)
    {
        Emit(statement);
        ExportIfNeeded(outputVar);
    }

    /// <summary>
    /// All prefixes share one counter, so CreateTemp("r") then CreateTemp("x") gives __r_1 and then
    /// __x_2, and two temps never collide.
    /// </summary>
    public string CreateTemp(string prefix) => $"__{prefix}_{++_tempCounter}";

    /// <summary>
    /// Each BeginBlock must be paired with an EndBlock. EndBlock pops the indent before writing the
    /// brace, so the brace lines up with the header.
    /// </summary>
    public void BeginBlock(string header)
    {
        Emit(header + " {");
        Emitter.PushIndent();
    }

    public void EndBlock()
    {
        Emitter.PopIndent();
        Emit("}");
    }

    public void Warn(string message) => _warnings.Add(message);

    private void ExportIfNeeded(string variableName)
    {
        if (ExportKeys.Contains(variableName))
        {
            var jsName = StepLoweringRegistry.ToJsIdentifier(variableName);
            Emitter.Export($"{jsName}: ctx.vars.{jsName}");
        }
    }
}
