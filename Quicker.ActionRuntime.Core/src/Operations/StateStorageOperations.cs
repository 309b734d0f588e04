/*
 * Keeps scoped key/value state for actions and sends load, save, remove and clear requests to a
 * backend. StateStorageOperations turns operation or type keys into a StateStorageKind. Execute
 * then uses a runtime-registered IStateStorageOperations when one exists; otherwise it calls the
 * passed backend or a shared process-wide default. The in-memory backend merges scope and key into
 * one case-insensitive dictionary key, so scope normalization must be the same for writes, reads
 * and Clear.
 */
using System;
using System.Collections.Generic;
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

/// <summary>
/// 内存状态存储后端。
/// </summary>
public sealed class InMemoryStateStorageBackend : IStateStorageBackend
{
    /// <summary>
    /// All scopes live in one map keyed as "scope:key", and the ordinal ignore-case comparer makes
    /// "Action:Count" and "action:count" the same entry.
    /// </summary>
    private readonly Dictionary<string, object?> _values = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// 读取状态值。
    /// </summary>
    /// <param name="scope">存储范围。</param>
    /// <param name="key">值键。</param>
    /// <returns>状态值。</returns>
    public object? Load(string scope, string key)
    {
        // A missing entry and an entry saved as null both return null, so callers cannot tell the
        // two apart.
        return _values.TryGetValue(BuildKey(scope, key), out var value) ? value : null;
    }

    /// <summary>
    /// 保存状态值。
    /// </summary>
    /// <param name="scope">存储范围。</param>
    /// <param name="key">值键。</param>
    /// <param name="value">保存值。</param>
    public void Save(string scope, string key, object? value)
    {
        // The indexer overwrites an existing value instead of throwing on a duplicate key.
        _values[BuildKey(scope, key)] = value;
    }

    /// <summary>
    /// 删除状态值。
    /// </summary>
    /// <param name="scope">存储范围。</param>
    /// <param name="key">值键。</param>
    public void Remove(string scope, string key)
    {
        // Removing a key that does not exist does nothing.
        _values.Remove(BuildKey(scope, key));
    }

    /// <summary>
    /// 清空指定范围。
    /// </summary>
    /// <param name="scope">存储范围。</param>
    public void Clear(string scope)
    {
        var normalizedScope = NormalizeScope(scope);
        // The colon is appended so that clearing scope "act" does not also remove keys of scope
        // "action"; it must be the same separator that BuildKey uses.
        var prefix = normalizedScope + ":";
        // Matching keys are collected first, because removing entries while enumerating Keys would
        // invalidate the enumerator.
        var keys = new List<string>();
        foreach (var key in _values.Keys)
        {
            if (key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                keys.Add(key);
        }

        foreach (var key in keys)
        {
            _values.Remove(key);
        }
    }

    private static string BuildKey(string scope, string key)
    {
        // Example: scope " global " with key "x" gives "global:x"; the key itself is not trimmed.
        return NormalizeScope(scope) + ":" + key;
    }

    private static string NormalizeScope(string scope)
    {
        // Null, empty and whitespace scopes all map to the one "default" scope.
        return string.IsNullOrWhiteSpace(scope) ? "default" : scope.Trim();
    }
}

/// <summary>
/// 状态存储原子能力。
/// </summary>
public static class StateStorageOperations
{
    /// <summary>
    /// Every Execute call that passes no backend uses this field. Replacing it through
    /// SetDefaultBackend affects all later calls in the process, and values saved earlier stay in
    /// the old backend.
    /// </summary>
    private static IStateStorageBackend _defaultBackend = new InMemoryStateStorageBackend();

    /// <summary>
    /// 设置默认状态存储后端。
    /// </summary>
    /// <param name="backend">状态存储后端。</param>
    public static void SetDefaultBackend(IStateStorageBackend backend)
    {
        _defaultBackend = backend ?? throw new ArgumentNullException(nameof(backend));
    }

    /// <summary>
    /// 解析当前 handler 的操作枚举。
    /// </summary>
    /// <param name="operationKey">操作键。</param>
    /// <returns>解析后的状态存储操作。</returns>
    public static StateStorageKind ParseOperation(string? operationKey)
    {
        // Matching is exact and case-sensitive after trimming, so "Load" or "SAVE" give Unknown.
        return (operationKey ?? string.Empty).Trim() switch
        {
            "load" => StateStorageKind.Load,
            "save" => StateStorageKind.Save,
            "remove" => StateStorageKind.Remove,
            "clear" => StateStorageKind.Clear,
            _ => StateStorageKind.Unknown
        };
    }

    /// <summary>
    /// 将源 dll 独立 action 的 0.105 schema typeKey 解析为状态动作。
    /// </summary>
    /// <param name="typeKey">0.105 schema typeKey。</param>
    /// <param name="operation">解析出的状态操作。</param>
    /// <param name="scope">固定作用域；<c>null</c> 表示仍使用入参 Scope。</param>
    /// <param name="requiresHost">是否需要宿主状态后端。</param>
    /// <returns>是否识别该 typeKey。</returns>
    /// <remarks>
    /// 0.105 中 action 状态、global 状态、插件栏徽标/菜单/图标都在 StateStorageCore 注册。
    /// 徽标/菜单/图标只有写状态时修改运行通知，读状态无宿主副作用。
    /// </remarks>
    public static bool TryParseQuickerType(
        string? typeKey,
        out StateStorageKind operation,
        out string? scope,
        out bool requiresHost)
    {
        // The action and global state type keys each map to a fixed scope. The badge, menu and
        // icon keys are recognized, but they carry Unknown as the operation and set requiresHost,
        // so passing them straight to Execute returns a failure result.
        switch ((typeKey ?? string.Empty).Trim())
        {
            case "readActionState":
                operation = StateStorageKind.Load;
                scope = "action";
                requiresHost = false;
                return true;
            case "saveActionState":
                operation = StateStorageKind.Save;
                scope = "action";
                requiresHost = false;
                return true;
            case "readGlobalState":
                operation = StateStorageKind.Load;
                scope = "global";
                requiresHost = false;
                return true;
            case "saveGlobalState":
                operation = StateStorageKind.Save;
                scope = "global";
                requiresHost = false;
                return true;
            case "UpdateActionBadge":
            case "UpdateContextMenu":
            case "UpdateOverlyIcon":
                operation = StateStorageKind.Unknown;
                scope = "action";
                requiresHost = true;
                return true;
            default:
                // Any other key falls back to the plain operation names with no fixed scope, so the
                // request's own scope is kept. For example, "clear" gives Clear and returns true,
                // while an unrecognized key returns false.
                operation = ParseOperation(typeKey);
                scope = null;
                requiresHost = false;
                return operation != StateStorageKind.Unknown;
        }
    }

    /// <summary>
    /// 执行状态存储能力。
    /// </summary>
    /// <param name="request">状态存储请求。</param>
    /// <param name="backend">可选状态存储后端。</param>
    /// <returns>执行结果。</returns>
    /// <exception cref="ArgumentNullException">request 为空时抛出。</exception>
    public static StateStorageResult Execute(StateStorageRequest request, IStateStorageBackend? backend = null)
    {
        // A runtime-registered implementation handles the whole request, so the backend argument
        // and the default backend are not used in that case.
        if (RuntimeServices.TryResolve<IStateStorageOperations>(out var operations))
        {
            return operations.Execute(request);
        }

        ArgumentNullException.ThrowIfNull(request);
        backend ??= _defaultBackend;
        // Unknown is rejected before the backend is touched, so a failed parse never reaches
        // storage.
        if (request.Operation == StateStorageKind.Unknown)
            return StateStorageResult.Fail("不支持的状态存储操作：" + (request.OperationKey ?? "(empty)"));

        // A null scope becomes "default" and a null key becomes empty, so the backend never
        // receives null for either.
        var scope = request.Scope ?? "default";
        var key = request.Key ?? string.Empty;

        try
        {
            switch (request.Operation)
            {
                case StateStorageKind.Load:
                    var loaded = backend.Load(scope, key);
                    // The load always runs, but the loaded value is returned only when
                    // IncludeValue is set, under the case-insensitive key "value".
                    return request.IncludeValue
                        ? StateStorageResult.Ok(new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
                        {
                            ["value"] = loaded
                        })
                        : StateStorageResult.Ok();
                case StateStorageKind.Save:
                    backend.Save(scope, key, request.Value);
                    return StateStorageResult.Ok();
                case StateStorageKind.Remove:
                    backend.Remove(scope, key);
                    return StateStorageResult.Ok();
                case StateStorageKind.Clear:
                    backend.Clear(scope);
                    return StateStorageResult.Ok();
                default:
                    return StateStorageResult.Fail("不支持的状态存储操作：" + (request.OperationKey ?? "(empty)"));
            }
        }
        catch (Exception ex)
        {
            // Backend exceptions become a failure result that carries the exception message, so
            // backend errors never propagate out of Execute.
            return StateStorageResult.Fail(ex.Message);
        }
    }
}
