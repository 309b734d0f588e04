namespace Quicker.ActionRuntime.Abstractions.Scripting;

/// <summary>
/// 外部脚本步骤的高层执行选项，
/// 由 <see cref="IScriptRunner"/> 实现消费；实现方或宿主若需要
/// 额外可配置项，再单独扩展，不在这里平铺。
/// </summary>
public sealed class ScriptExecutionOptions
{
    /// <summary>脚本执行 timeout（ms）；RE 中对应 <c>ExecuteScriptCode.timeout</c>（ms）。</summary>
    public int TimeoutMs { get; init; } = 30_000;

    /// <summary>对应 <c>ExecuteScriptCode.requireMainF</c>：true 时不调用 main 则视作未执行，false 时宽松执行。</summary>
    public bool RequireMainFunction { get; init; }

    /// <summary>对应 <c>ExecuteScriptCode.mode</c>（ExecuteScript step 的 <c>EntryMode</c>）。</summary>
    public ScriptEntryMode EntryMode { get; init; }

    /// <summary>对应 <c>ExecuteScriptCode.allowClr</c>：允许从原 GAC 获取 .NET 类型。</summary>
    public bool AllowClr { get; init; }

    /// <summary>详细执行器的 Python 路线随包携带的预编译 C# 源码（RE <c>PreCompiledCode</c>）。</summary>
    public string? PrecompiledCSharp { get; init; }
}
