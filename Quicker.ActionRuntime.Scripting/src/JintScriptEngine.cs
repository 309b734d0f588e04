/*
 * Runs JavaScript through Jint. Each call resets the per-run state of a ScriptHostApi, takes the
 * parsed script from the shared preparation cache, and hands it to this engine's runtime cache
 * together with a new ctx facade.
 */
using System;
using Quicker.ActionRuntime.Abstractions.Scripting;
using Quicker.ActionRuntime.Scripting.Internal;

namespace Quicker.ActionRuntime.Scripting;

/// <summary>
/// 基于 Jint 的 JS 脚本引擎：按脚本文本缓存预解析结果与引擎实例（没有 main 的脚本每次换新引擎），每次执行绑定新的 <c>ctx</c>。
/// 语法错误、顶层代码异常与超时都转为失败结果。
/// </summary>
public sealed class JintScriptEngine : IScriptEngine, IDisposable
{
    private readonly JintScriptRuntimeCache _runtimeCache = new();

    /// <inheritdoc />
    public ScriptExecutionResult Execute(string script, IScriptHostApi hostApi, ScriptExecutionOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(hostApi);
        (hostApi as ScriptHostApi)?.ResetForExecution();
        // Only a null hostApi throws. Any exception from preparing or running the script becomes a
        // failed result carrying just its message.
        try
        {
            var prepared = JintScriptPreparationCache.GetOrAdd(script);
            return _runtimeCache.Execute(prepared, script, options ?? new ScriptExecutionOptions(), new ScriptContextFacade(hostApi), hostApi);
        }
        catch (Exception ex)
        {
            return ScriptExecutionResult.Failed(ex.Message);
        }
    }

    /// <inheritdoc />
    public void Dispose() => _runtimeCache.Dispose();
}
