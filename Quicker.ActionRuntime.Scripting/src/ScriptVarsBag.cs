/*
 * Keeps script variables in a local case-insensitive dictionary, so script reads and writes never
 * touch the runtime context directly. Each set, add, clear and successful remove records the key
 * in a dirty set. SyncDirtyTo writes just those keys back through
 * ScriptHostApi.ImportScriptVariable, with deleted ones as null, while SyncAllTo writes every
 * local value plus deletions. Seeding, ResetFromHost and ReplaceFromHost fill the dictionary
 * without marking keys dirty and discard unsynced dirty keys. ScriptVarsAccessor wraps a bag as a
 * dynamic object for member and indexer syntax and forwards every operation to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using Quicker.ActionRuntime.Abstractions.Scripting;

namespace Quicker.ActionRuntime.Scripting;

/// <summary>
/// 脚本动作执行期的自闭环变量集合。
/// 读取与写入都直接命中本地字典，变量改动累计到 <see cref="_dirty"/>，
/// 由 <see cref="ScriptFlushGate"/> 按节奏通过 <see cref="ScriptHostApi.ImportScriptVariable"/>
/// 增量回写，让脚本原生 vars 集合的收益一次性 materialize 到集线器。
/// 不再转发残留集线器：遗漏 key 已由执行末尾 <see cref="SyncAllTo"/> 全量同步兜底。
/// </summary>
public sealed class ScriptVarsBag : IDictionary<string, object?>, IReadOnlyDictionary<string, object?>
{
    /// <summary>
    /// Both collections ignore case, so "Foo" and "foo" are one variable.
    /// </summary>
    private readonly Dictionary<string, object?> _values = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keys changed or deleted since the last sync. A deleted key stays here so that the sync can
    /// send null for it.
    /// </summary>
    private readonly HashSet<string> _dirty = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// 创建一个由宿主变量种子的变量集合。
    /// </summary>
    public static ScriptVarsBag FromHost(IScriptHostApi hostApi)
    {
        var bag = new ScriptVarsBag();
        // A concrete ScriptHostApi seeds straight from the context variables. Any other host is
        // seeded from its GetScriptVariables result.
        if (hostApi is ScriptHostApi scriptHostApi)
        {
            scriptHostApi.SeedVarsBag(bag);
            return bag;
        }

        bag.ImportInitial(hostApi.GetScriptVariables());
        return bag;
    }

    /// <summary>
    /// 把一个宿主变量种子到本地字典，空白键会被忽略。
    /// </summary>
    internal void Seed(string key, object? value)
    {
        // Blank keys are skipped. A repeated key in any case overwrites the earlier value, and
        // nothing is marked dirty.
        if (string.IsNullOrWhiteSpace(key))
        {
            return;
        }

        _values[key] = value;
    }

    /// <summary>
    /// 从给定键值序列批量种子。
    /// </summary>
    internal void ImportInitial(IEnumerable<KeyValuePair<string, object?>> source)
    {
        foreach (var (key, value) in source)
        {
            Seed(key, value);
        }
    }

    /// <summary>
    /// 把脏集合里累计的变量一次性写回宿主，已删除的变量写回 null。
    /// 写回走 <see cref="ScriptHostApi.ImportScriptVariable"/> 内部 API，由它排除受保护前缀。
    /// </summary>
    internal void SyncDirtyTo(ScriptHostApi hostApi)
    {
        // With no dirty keys, no host calls are made.
        if (_dirty.Count == 0)
        {
            return;
        }

        foreach (var key in _dirty)
        {
            // A key deleted locally is missing here, so TryGetValue leaves value null and the host
            // receives null for it.
            _values.TryGetValue(key, out var value);
            hostApi.ImportScriptVariable(key, value);
        }

        // The dirty set is cleared only after every write. If ImportScriptVariable throws, the
        // dirty keys remain for the next sync.
        _dirty.Clear();
    }

    /// <summary>
    /// 把本地字典内容全量写回宿主。
    /// 典型用于脚本执行收尾，确保没被节流 flush 覆盖到的尾段改动也能传递出去。
    /// 走 <see cref="ScriptHostApi.ImportScriptVariable"/> 直通；脏集合里已删除的变量写回 null。
    /// </summary>
    internal void SyncAllTo(ScriptHostApi hostApi)
    {
        // Deletions are sent first as null, then every current value whether dirty or not.
        // Afterwards the host matches the bag for every key the bag holds or has deleted.
        foreach (var key in _dirty)
        {
            if (!_values.ContainsKey(key))
            {
                hostApi.ImportScriptVariable(key, null);
            }
        }

        foreach (var (key, value) in _values)
        {
            hostApi.ImportScriptVariable(key, value);
        }

        _dirty.Clear();
    }

    /// <summary>
    /// 把本地字典重置为指向某一份新鲜的宿主变量集合。
    /// 用于节流器重建运行上下文时让脚本看到宿主最新状态。
    /// </summary>
    internal void ResetFromHost(IScriptHostApi hostApi)
    {
        // Unsynced dirty keys are dropped rather than written back before reseeding from the host.
        _values.Clear();
        _dirty.Clear();
        if (hostApi is ScriptHostApi scriptHostApi)
        {
            scriptHostApi.SeedVarsBag(this);
            return;
        }

        ImportInitial(hostApi.GetScriptVariables());
    }

    /// <summary>
    /// 用调用方传入的宿主最新集合替换本地字典（不克隆回下层）。
    /// </summary>
    internal void ReplaceFromHost(IEnumerable<KeyValuePair<string, object?>> source)
    {
        // Works like ResetFromHost but takes the entries from the caller, and Seed still skips
        // blank keys.
        _values.Clear();
        _dirty.Clear();
        ImportInitial(source);
    }

    private void MarkDirty(string key) => _dirty.Add(key);

    /// <inheritdoc />
    public object? this[string key]
    {
        // A missing key reads as null instead of throwing, so an absent variable and a null one
        // look the same to scripts.
        get => _values.TryGetValue(key, out var value) ? value : null;
        set
        {
            // Every assignment marks the key dirty, even when the value is unchanged.
            _values[key] = value;
            MarkDirty(key);
        }
    }

    /// <inheritdoc />
    public ICollection<string> Keys => _values.Keys;

    /// <inheritdoc />
    public ICollection<object?> Values => _values.Values;

    IEnumerable<string> IReadOnlyDictionary<string, object?>.Keys => _values.Keys;

    IEnumerable<object?> IReadOnlyDictionary<string, object?>.Values => _values.Values;

    /// <inheritdoc />
    public int Count => _values.Count;

    /// <inheritdoc />
    public bool IsReadOnly => false;

    /// <inheritdoc />
    public void Add(string key, object? value)
    {
        // Dictionary.Add throws on an existing key (ignoring case) before the key is marked dirty.
        _values.Add(key, value);
        MarkDirty(key);
    }

    /// <inheritdoc />
    public void Add(KeyValuePair<string, object?> item)
    {
        Add(item.Key, item.Value);
    }

    /// <inheritdoc />
    public void Clear()
    {
        // 先把已存在的 key 都标脏，再由 _values.Clear 一次完成本地清空。
        foreach (var key in _values.Keys)
        {
            MarkDirty(key);
        }

        _values.Clear();
    }

    /// <inheritdoc />
    public bool Contains(KeyValuePair<string, object?> item)
    {
        // Matches the key and the value together, using default equality for the value.
        return ((ICollection<KeyValuePair<string, object?>>)_values).Contains(item);
    }

    /// <inheritdoc />
    public bool ContainsKey(string key) => _values.ContainsKey(key);

    /// <inheritdoc />
    public void CopyTo(KeyValuePair<string, object?>[] array, int arrayIndex)
    {
        ((ICollection<KeyValuePair<string, object?>>)_values).CopyTo(array, arrayIndex);
    }

    /// <inheritdoc />
    public IEnumerator<KeyValuePair<string, object?>> GetEnumerator() => _values.GetEnumerator();

    /// <inheritdoc />
    public bool Remove(string key)
    {
        // A key that was not present is not marked dirty, so no null is sent for it.
        if (!_values.Remove(key))
        {
            return false;
        }

        MarkDirty(key);
        return true;
    }

    /// <inheritdoc />
    public bool Remove(KeyValuePair<string, object?> item)
    {
        // Removes the entry only when both the key and the value match.
        if (!((ICollection<KeyValuePair<string, object?>>)_values).Remove(item))
        {
            return false;
        }

        MarkDirty(item.Key);
        return true;
    }

    /// <inheritdoc />
    public bool TryGetValue(string key, out object? value)
    {
        return _values.TryGetValue(key, out value);
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>
/// 让脚本以 <c>vars.Foo</c> 或 <c>vars["Foo"]</c> 的方式访问当前运行时变量。
/// 所有读写委托给 <see cref="ScriptVarsBag"/>；写入会让 bag 标脏，节流 flush 一次性回写入集线器。
/// 实现 <see cref="IDictionary{TKey, TValue}"/> 保证与历史脚本的等值比较、
/// <c>ContainsKey</c> 等调用统一命中本地字典。
/// </summary>
public sealed class ScriptVarsAccessor : DynamicObject, IDictionary<string, object?>
{
    /// <summary>
    /// The accessor holds no values of its own; all state lives in this bag.
    /// </summary>
    private readonly ScriptVarsBag _bag;

    internal ScriptVarsAccessor(ScriptVarsBag bag)
    {
        _bag = bag;
    }

    internal ScriptVarsBag Bag => _bag;

    /// <inheritdoc />
    public override bool TryGetMember(GetMemberBinder binder, out object? result)
    {
        // Always reports success, so reading an unknown member yields null rather than a binder
        // error.
        result = _bag[binder.Name];
        return true;
    }

    /// <inheritdoc />
    public override bool TrySetMember(SetMemberBinder binder, object? value)
    {
        // Member assignment goes through the bag's indexer and so marks the name dirty.
        _bag[binder.Name] = value;
        return true;
    }

    /// <inheritdoc />
    public override bool TryGetIndex(GetIndexBinder binder, object?[] indexes, out object? result)
    {
        // Handles only a single string index. Numeric or multiple indexes return false, which
        // leaves the access unhandled here.
        if (indexes.Length == 1 && indexes[0] is string name)
        {
            result = _bag[name];
            return true;
        }

        result = null;
        return false;
    }

    /// <inheritdoc />
    public override bool TrySetIndex(SetIndexBinder binder, object?[] indexes, object? value)
    {
        // Uses the same single-string-index rule as reads. A handled write goes through the
        // indexer and marks the key dirty.
        if (indexes.Length == 1 && indexes[0] is string name)
        {
            _bag[name] = value;
            return true;
        }

        return false;
    }

    /// <inheritdoc />
    public object? this[string key]
    {
        get => _bag[key];
        set => _bag[key] = value;
    }

    /// <inheritdoc />
    public ICollection<string> Keys => _bag.Keys;

    /// <inheritdoc />
    public ICollection<object?> Values => _bag.Values;

    /// <inheritdoc />
    public int Count => _bag.Count;

    /// <inheritdoc />
    public bool IsReadOnly => false;

    /// <inheritdoc />
    public void Add(string key, object? value)
    {
        _bag.Add(key, value);
    }

    /// <inheritdoc />
    public void Add(KeyValuePair<string, object?> item)
    {
        _bag.Add(item);
    }

    /// <inheritdoc />
    public void Clear() => _bag.Clear();

    /// <inheritdoc />
    public bool Contains(KeyValuePair<string, object?> item) => _bag.Contains(item);

    /// <inheritdoc />
    public bool ContainsKey(string key) => _bag.ContainsKey(key);

    /// <inheritdoc />
    public void CopyTo(KeyValuePair<string, object?>[] array, int arrayIndex)
    {
        _bag.CopyTo(array, arrayIndex);
    }

    /// <inheritdoc />
    public IEnumerator<KeyValuePair<string, object?>> GetEnumerator() => _bag.GetEnumerator();

    /// <inheritdoc />
    public bool Remove(string key) => _bag.Remove(key);

    /// <inheritdoc />
    public bool Remove(KeyValuePair<string, object?> item) => _bag.Remove(item);

    /// <inheritdoc />
    public bool TryGetValue(string key, out object? value) => _bag.TryGetValue(key, out value);

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
