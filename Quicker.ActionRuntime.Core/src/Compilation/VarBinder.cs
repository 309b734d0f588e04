/*
 * Collects typed get and set delegates that let a compiled action read and write variables held by
 * outside code. Str, I64, Num, Bool, List and Obj each wrap their typed delegates in untyped ones
 * that convert values, then append a VarBindingEntry. Entries exposes the entries in the order
 * they were added. An entry's LoadFrom reads the compiled variable store, or the context default,
 * and converts the value to its kind. SaveTo writes back to that store, and ReloadFrom pushes the
 * context's variable into the outside setter.
 */
namespace Quicker.ActionRuntime.Core.Compilation;

using System.Collections;
using System.Collections.Generic;
using Quicker.ActionRuntime.Abstractions;

/// <summary>
/// 变量绑定器。外部代码使用此类在每次执行前声明变量绑定，
/// 执行过程中底层的 RuntimeContext 直接访问外部属性/字段。
/// </summary>
public sealed class VarBinder
{
    /// <summary>
    /// Keys are not checked for duplicates; each call appends another entry.
    /// </summary>
    private readonly List<VarBindingEntry> _entries = [];

    internal IReadOnlyList<VarBindingEntry> Entries => _entries;

    /// <summary>绑定文本类型变量。</summary>
    public void Str(string key, Func<string> getter, Action<string> setter)
        => Add(key, VarBindingKind.Text, () => getter(), v => setter(Convert.ToString(v)!));

    /// <summary>绑定整数类型变量。</summary>
    public void I64(string key, Func<long> getter, Action<long> setter)
        => Add(key, VarBindingKind.Integer, () => getter(), v => setter(Convert.ToInt64(v ?? 0L)));

    /// <summary>绑定浮点类型变量。</summary>
    public void Num(string key, Func<double> getter, Action<double> setter)
        => Add(key, VarBindingKind.Number, () => getter(), v => setter(Convert.ToDouble(v ?? 0.0)));

    /// <summary>绑定布尔类型变量。</summary>
    public void Bool(string key, Func<bool> getter, Action<bool> setter)
        => Add(key, VarBindingKind.Boolean, () => getter(), v => setter(Convert.ToBoolean(v)));

    /// <summary>绑定列表类型变量。</summary>
    public void List(string key, Func<IList<string>> getter, Action<IList<string>?> setter)
        => Add(key, VarBindingKind.List, () => getter(), v => setter(v as IList<string>));

    /// <summary>绑定对象类型变量。</summary>
    public void Obj(string key, Func<object?> getter, Action<object?> setter)
        => Add(key, VarBindingKind.Object, () => getter(), v => setter(v));

    /// <summary>
    /// A null, empty or whitespace key throws before anything is added. The wrapped setters map
    /// null to 0 for I64, 0.0 for Num and false for Bool.
    /// </summary>
    private void Add(string key, VarBindingKind kind, Func<object?> getter, Action<object?> setter)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        _entries.Add(new VarBindingEntry(key, kind, getter, setter));
    }
}

/// <summary>
/// 单个变量绑定项。
/// </summary>
internal sealed class VarBindingEntry
{
    public VarBindingEntry(string key, VarBindingKind kind,
                           Func<object?> getter, Action<object?> setter)
    {
        Key = key;
        Kind = kind;
        Getter = getter;
        Setter = setter;
    }

    public string Key { get; }
    public VarBindingKind Kind { get; }
    public Func<object?> Getter { get; }
    public Action<object?> Setter { get; }

    public object? LoadFrom(IRuntimeContext ctx)
    {
        // The compiled store's value is used first; the context default is read only when that
        // value is null.
        var raw = CompiledRuntimeVarStore.GetBacking(ctx, Key) ?? ctx.GetVarDefault(Key);
        // A stored "" is read by a typed field as its type's zero value.
        if (raw is "" && Kind is not (VarBindingKind.Text or VarBindingKind.Object)) raw = null;
        // Example: an Integer entry with raw "" turns it into null and returns 0, and raw "42"
        // returns 42. A List entry returns null for anything that is not an IList<string>.
        return Kind switch
        {
            VarBindingKind.Integer => Convert.ToInt64(raw ?? 0L),
            VarBindingKind.Number => Convert.ToDouble(raw ?? 0.0),
            VarBindingKind.Boolean => Convert.ToBoolean(raw),
            VarBindingKind.Text => Convert.ToString(raw),
            VarBindingKind.List => raw as IList<string>,
            _ => raw,
        };
    }

    public void SaveTo(IRuntimeContext ctx, object? value)
    {
        // The value is stored as given, without conversion to the entry's kind.
        CompiledRuntimeVarStore.SetBacking(ctx, Key, value);
    }

    public void ReloadFrom(IRuntimeContext ctx)
    {
        // Unlike LoadFrom, this reads ctx.GetVar rather than the compiled store and does not turn
        // "" into null before converting.
        var raw = ctx.GetVar(Key) ?? ctx.GetVarDefault(Key);
        Setter(Kind switch
        {
            VarBindingKind.Integer => Convert.ToInt64(raw ?? 0L),
            VarBindingKind.Number => Convert.ToDouble(raw ?? 0.0),
            VarBindingKind.Boolean => Convert.ToBoolean(raw),
            VarBindingKind.Text => Convert.ToString(raw),
            VarBindingKind.List => raw as IList<string>,
            _ => raw,
        });
    }
}
