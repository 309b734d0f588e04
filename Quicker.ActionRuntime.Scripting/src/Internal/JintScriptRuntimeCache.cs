/*
 * Keeps one Jint engine per script key and timeout, so repeated runs reuse an engine whose
 * top-level definitions have already been executed. Execute finds or creates the slot and locks
 * it. When needed it swaps in a fresh engine, then ExecuteLocked binds ctx, runs the definitions
 * if required and passes the cached main or exec to JintScriptExecutorCore. Runs with the same key
 * are serialised on the slot's lock, while different keys can run in parallel. Dispose releases
 * every engine and empties the cache.
 */
using System;
using System.Collections.Concurrent;
using Jint;
using Jint.Native;
using Quicker.ActionRuntime.Abstractions.Scripting;

namespace Quicker.ActionRuntime.Scripting.Internal;

internal sealed class JintScriptRuntimeCache : IDisposable
{
    private readonly ConcurrentDictionary<RuntimeCacheKey, RuntimeSlot> _slots = new();

    internal ScriptExecutionResult Execute(
        Jint.Prepared<Acornima.Ast.Script> prepared,
        string scriptKey,
        ScriptExecutionOptions options,
        ScriptContextFacade contextFacade,
        IScriptHostApi hostApi)
    {
        // Because the timeout is part of the key, the same script run with 1000 ms and with 5000
        // ms gets two separate slots and engines.
        var key = new RuntimeCacheKey(scriptKey, options.TimeoutMs);
        var slot = _slots.GetOrAdd(key, _ => CreateSlot(options));
        lock (slot.Gate)
        {
            // A script without main (or whose top-level code failed) re-runs its top-level code each time, so it gets a fresh engine (let/const cannot be redeclared).
            if (slot.TimeoutMs != options.TimeoutMs || (slot.HasExecutedDefinition && !slot.HasMainFunction))
            {
                slot.DisposeEngine();
                slot.Engine = CreateEngine(options);
                slot.TimeoutMs = options.TimeoutMs;
                slot.HasExecutedDefinition = false;
                slot.HasMainFunction = false;
                slot.HasExecFunction = false;
                slot.CachedMain = null;
                slot.CachedExec = null;
            }

            return ExecuteLocked(slot, prepared, options, contextFacade, hostApi);
        }
    }

    public void Dispose()
    {
        foreach (var slot in _slots.Values)
        {
            slot.DisposeEngine();
        }

        _slots.Clear();
    }

    private static RuntimeSlot CreateSlot(ScriptExecutionOptions options)
    {
        return new RuntimeSlot
        {
            Engine = CreateEngine(options),
            TimeoutMs = options.TimeoutMs,
        };
    }

    private static ScriptExecutionResult ExecuteLocked(
        RuntimeSlot slot,
        Jint.Prepared<Acornima.Ast.Script> prepared,
        ScriptExecutionOptions options,
        ScriptContextFacade contextFacade,
        IScriptHostApi hostApi)
    {
        var engine = slot.Engine;
        // Callbacks and ctx are rebound on every call because each call brings its own facade
        // while the engine is shared.
        contextFacade.BindCallbacks(new ScriptCallbackHost(engine));
        var ctxObject = Jint.Native.JsValue.FromObject(engine, contextFacade);
        engine.SetValue("ctx", ctxObject);

        if (options.EntryMode == ScriptEntryMode.QuickerExec)
        {
            QuickerJsGlobals.Register(engine, contextFacade, hostApi);
        }

        if (!slot.HasExecutedDefinition)
        {
            // The flag is set before Execute, so a throwing definition leaves it true with
            // HasMainFunction false, and the next Execute resets the engine.
            slot.HasExecutedDefinition = true;
            engine.Execute(prepared);
            // The entry values are looked up once, right after the definitions run, and cached so
            // that later calls skip the global lookup.
            var mainValue = engine.GetValue("main");
            slot.HasMainFunction = !mainValue.IsUndefined();
            slot.CachedMain = slot.HasMainFunction ? mainValue : null;

            var execValue = engine.GetValue("exec");
            slot.HasExecFunction = !execValue.IsUndefined();
            slot.CachedExec = slot.HasExecFunction ? execValue : null;
        }
        else if (!slot.HasMainFunction)
        {
            engine.Execute(prepared);
        }

        return JintScriptExecutorCore.Invoke(
            engine, ctxObject, contextFacade, hostApi, options, slot.CachedMain, slot.CachedExec);
    }

    private static Engine CreateEngine(ScriptExecutionOptions options)
    {
        return new Engine(
            cfg =>
            {
                // Math.Max clamps zero or negative timeouts to 1 ms, so a TimeoutMs of 0 gives a 1
                // ms limit rather than none.
                cfg.TimeoutInterval(TimeSpan.FromMilliseconds(Math.Max(1, options.TimeoutMs)));
                cfg.Strict();
            });
    }

    private readonly record struct RuntimeCacheKey(string ScriptKey, int TimeoutMs);

    /// <summary>
    /// Holds the mutable state of one cached engine; Execute reads and writes it while holding
    /// Gate.
    /// </summary>
    private sealed class RuntimeSlot
    {
        internal object Gate { get; } = new();
        internal Engine Engine;
        internal int TimeoutMs;
        internal bool HasExecutedDefinition;
        internal bool HasMainFunction;
        internal bool HasExecFunction;
        internal JsValue CachedMain;
        internal JsValue CachedExec;

        internal void DisposeEngine()
        {
            // The engine is nulled after disposal, so a second DisposeEngine call does nothing.
            Engine?.Dispose();
            Engine = null;
        }
    }
}
