/*
 * Lets host code call JavaScript functions on one engine. Each argument is wrapped as a JS value,
 * the function is called with undefined as this, and the result is converted back to a CLR object.
 * A value that is not callable raises ScriptHostException.
 */
using System;
using Jint;
using Jint.Native;

namespace Quicker.ActionRuntime.Scripting.Internal;

internal sealed class ScriptCallbackHost
{
    private readonly Engine _engine;

    internal ScriptCallbackHost(Engine engine)
    {
        _engine = engine;
    }

    internal object Invoke(JsValue callback, params object[] args)
    {
        EnsureCallable(callback);
        JsValue[] jsArgs = new JsValue[args.Length];
        for (var index = 0; index < args.Length; index++)
        {
            jsArgs[index] = JsValue.FromObject(_engine, args[index]);
        }

        return _engine.Call(callback, JsValue.Undefined, jsArgs).ToObject();
    }

    /// <summary>
    /// Bool results pass through unchanged and null counts as false. Anything else uses JavaScript
    /// truthiness, e.g. 0 or "" gives false and 1 or "a" gives true.
    /// </summary>
    internal bool InvokePredicate(JsValue callback, params object[] args)
    {
        var value = Invoke(callback, args);
        return value switch
        {
            true => true,
            false => false,
            null => false,
            _ => Jint.Runtime.TypeConverter.ToBoolean(JsValue.FromObject(_engine, value)),
        };
    }

    private static void EnsureCallable(JsValue callback)
    {
        if (!callback.IsCallable())
        {
            throw new ScriptHostException("Expected a JavaScript function.");
        }
    }
}
