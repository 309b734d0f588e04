/*
 * Base class for generated variable containers. A subclass declares its bindings in Bind, and on
 * first use they are collected once into a map that ignores key case. GetVar and SetVar serve
 * declared keys from these bindings and pass all other keys to Ctx. LoadFrom copies each binding's
 * value from the runtime context into the container, and SaveTo writes each value back. Ctx is set
 * only by LoadFrom or SaveTo, so undeclared keys and Reload need one of those calls first.
 */
using Quicker.ActionRuntime.Abstractions;

namespace Quicker.ActionRuntime.Core.Compilation;

/// <summary>
/// 强类型变量容器基类，用于 SpecificInputGenerator 生成的编译程序。
/// </summary>
/// <seealso cref="ICompiledProgramVars"/>
public abstract class CompiledProgramVars : ICompiledProgramVars
{
    /// <summary>由子类实现：将声明变量绑定到强类型属性。</summary>
    /// <param name="binder">绑定器。</param>
    protected abstract void Bind(VarBinder binder);

    /// <summary>运行时上下文（由宿主执行时注入到用户脚本）。</summary>
    protected IRuntimeContext? Ctx { get; private set; }

    /// <summary>输入参数原始值（只读绑定）。</summary>
    public string quicker_in_param => Convert.ToString(GetVar("quicker_in_param")) ?? string.Empty;

    /// <summary>剪贴板文本（运行时变量绑定）。</summary>
    public string cliptext => Convert.ToString(GetVar("[cliptext]")) ?? string.Empty;

    /// <summary>获取变量；未声明的键透传到 <see cref="Ctx"/>。</summary>
    /// <param name="key">变量名。</param>
    /// <returns>当前值。</returns>
    public object? GetVar(string key)
    {
        if (TryGetDeclared(key, out var value))
            return value;

        // Keys not declared in Bind are read from the runtime context.
        return Ctx!.GetVar(key);
    }

    /// <summary>设置变量；未声明的键透传到 <see cref="Ctx"/>。</summary>
    /// <param name="key">变量名。</param>
    /// <param name="value">新值。</param>
    public void SetVar(string key, object? value)
    {
        if (TrySetDeclared(key, value))
            return;

        Ctx!.SetVar(key, value);
    }

    /// <summary>
    /// 从宿主运行时拉取全部绑定变量（<see cref="ICompiledProgramVars.LoadFrom"/> 实现）。
    /// </summary>
    /// <param name="ctx">运行时上下文。</param>
    public void LoadFrom(IRuntimeContext ctx)
    {
        // Ctx is set before the bindings run, so undeclared lookups during loading reach this
        // context.
        Ctx = ctx ?? throw new ArgumentNullException(nameof(ctx));
        EnsureBindings();

        // Each entry reads its own value from ctx and stores it through its setter.
        foreach (var entry in _bindingsByKey!.Values)
            entry.Setter(entry.LoadFrom(ctx));
    }

    /// <summary>
    /// 将绑定变量持久化到运行时（<see cref="ICompiledProgramVars.SaveTo"/> 实现）。
    /// </summary>
    /// <param name="ctx">运行时上下文。</param>
    public void SaveTo(IRuntimeContext ctx)
    {
        Ctx = ctx ?? throw new ArgumentNullException(nameof(ctx));
        EnsureBindings();

        // Each current property value is handed to the entry's own save delegate.
        foreach (var entry in _bindingsByKey!.Values)
            entry.SaveTo(ctx, entry.Getter());
    }

    /// <summary>SaveTo 的兼容性别名。</summary>
    /// <param name="ctx">运行时上下文。</param>
    public void PublishTo(IRuntimeContext ctx) => SaveTo(ctx);

    /// <summary>从 <see cref="Ctx"/> 重新加载某个绑定变量。</summary>
    /// <param name="key">变量名。</param>
    public void Reload(string key)
    {
        EnsureBindings();

        // Unknown keys are ignored; the entry reloads from the Ctx stored by the last LoadFrom or
        // SaveTo.
        if (_bindingsByKey!.TryGetValue(key, out var entry))
            entry.ReloadFrom(Ctx);
    }

    /// <summary>
    /// Null until first use, then built once for the instance.
    /// </summary>
    private Dictionary<string, VarBindingEntry>? _bindingsByKey;

    internal bool TryGetDeclaredInternal(string key, out object? value) =>
        TryGetDeclared(key, out value);

    internal bool TrySetDeclaredInternal(string key, object? value) =>
        TrySetDeclared(key, value);

    private void EnsureBindings()
    {
        if (_bindingsByKey != null)
            return;

        var binder = new VarBinder();
        Bind(binder);

        // Keys ignore case, so bindings differing only in case collapse to one, and the last one
        // wins.
        _bindingsByKey = new Dictionary<string, VarBindingEntry>(StringComparer.OrdinalIgnoreCase);
        foreach (var entry in binder.Entries)
            _bindingsByKey[entry.Key] = entry;
    }

    private bool TryGetDeclared(string key, out object? value)
    {
        EnsureBindings();

        if (_bindingsByKey!.TryGetValue(key, out var entry))
        {
            value = entry.Getter();
            return true;
        }

        value = null;
        return false;
    }

    private bool TrySetDeclared(string key, object? value)
    {
        EnsureBindings();

        if (!_bindingsByKey!.TryGetValue(key, out var entry))
            return false;

        entry.Setter(value);
        return true;
    }
}
