/*
 * Parses each distinct script source once and shares the prepared AST across the process, keyed by
 * exact ordinal text; entries are never removed.
 */
using System;
using System.Collections.Concurrent;
using Jint;

namespace Quicker.ActionRuntime.Scripting.Internal;

internal static class JintScriptPreparationCache
{
    private static readonly ConcurrentDictionary<string, Prepared<Acornima.Ast.Script>> Cache =
        new(StringComparer.Ordinal);

    internal static Prepared<Acornima.Ast.Script> GetOrAdd(string script)
    {
        return Cache.GetOrAdd(
            script,
            source => Engine.PrepareScript(source));
    }
}
