using Quicker.ActionRuntime.Abstractions;

namespace Quicker.ActionRuntime.Core.Compilation;

/// <summary>
/// 供生成的 <see cref="VarBinder"/> Load/Save 访问运行时变量，绕过宿主 UI 同步路径。
/// </summary>
public static class CompiledRuntimeVarStore
{
    /// <summary>按键加载编译变量绑定值。</summary>
    /// <param name="ctx">运行时上下文。</param>
    /// <param name="key">变量名。</param>
    /// <returns>原始绑定值；缺失时 <c>null</c>。</returns>
    public static object? GetBacking(IRuntimeContext ctx, string key) =>
        ctx.AsRuntime().GetVarBacking(key);

    /// <summary>按键持久化编译变量绑定值。</summary>
    /// <param name="ctx">运行时上下文。</param>
    /// <param name="key">变量名。</param>
    /// <param name="value">要持久化的值。</param>
    public static void SetBacking(IRuntimeContext ctx, string key, object? value) =>
        ctx.AsRuntime().SetVarBacking(key, value);
}
