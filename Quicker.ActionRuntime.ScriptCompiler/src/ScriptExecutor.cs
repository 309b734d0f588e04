/*
 * Runs what the action compiler produced. Execute wraps the script run in a runner and hands it,
 * with the request's package, to the runtime's ExecuteCompiled; the runtime calls the runner with
 * its context and afterwards reports success and output variables. Inside the runner, non-blank C#
 * text is evaluated once per distinct string into a delegate over ScriptContextFacade and cached.
 * Otherwise the JS text goes to the script engine. Both paths get a ScriptHostApi built on the
 * runtime context and the shared module registry, and the script's result is then merged with the
 * runtime's outcome.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis.CSharp.Scripting;
using Microsoft.CodeAnalysis.Scripting;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Scripting;
using Quicker.ActionRuntime.Core;
using Quicker.ActionRuntime.Scripting;
using Quicker.ActionRuntime.Scripting.Internal;

namespace Quicker.ActionRuntime.ScriptCompiler;

/// <summary>一次编译产物的执行请求：JS 脚本、可选的 C# 脚本与执行包（变量初值、宿主服务）。</summary>
public sealed class ScriptExecutionRequest
{
    public required string Script { get; init; }

    public string? CSharpScript { get; init; }

    public required ActionExecutionPackage Package { get; init; }
}

/// <summary>脚本执行结果与运行结束时的变量快照。</summary>
public sealed class ScriptExecutorResult
{
    public required ScriptExecutionResult Result { get; init; }

    public Dictionary<string, object>? OutputVars { get; init; }
}

/// <summary>
/// 执行 <see cref="ActionToScriptCompiler"/> 的产物：有 C# 脚本时经 Roslyn 编译为
/// <c>Func&lt;ScriptContextFacade, object?&gt;</c>（按脚本文本缓存委托），否则用 Jint 执行 JS。
/// 两条路径都在由执行包创建的运行时上下文中运行，<c>ctx.runStep</c> 使用同一模块注册器。
/// </summary>
public sealed class ScriptExecutor
{
    /// <summary>
    /// Besides the facade's assembly, scripts get the assembly holding the runtime binder, which C#
    /// dynamic needs, and System.Data so DataTable resolves.
    /// </summary>
    private static readonly ScriptOptions CSharpOptions = ScriptOptions.Default
        .AddReferences(
            typeof(ScriptContextFacade).Assembly,
            typeof(Microsoft.CSharp.RuntimeBinder.Binder).Assembly,
            typeof(System.Data.DataTable).Assembly);

    private readonly ModuleRegistry _registry;
    private readonly Core.ActionRuntime _runtime;
    private readonly IScriptEngine _jsEngine;
    /// <summary>
    /// Keys are the exact script text. The Lazy wrapper makes concurrent callers with the same text
    /// share one compilation; with the default Lazy mode, a compile error is also cached and
    /// rethrown for every later call with that text.
    /// </summary>
    private readonly ConcurrentDictionary<string, Lazy<Func<ScriptContextFacade, object?>>> _csharpRunners = new(StringComparer.Ordinal);

    public ScriptExecutor(ModuleRegistry? registry, IScriptEngine? jsEngine)
    {
        // The same registry backs the runtime and every ScriptHostApi, so steps run from a script
        // resolve against the modules the runtime uses.
        _registry = registry ?? ActionRuntimeModuleCatalog.CreateDefaultRegistry();
        _runtime = new Core.ActionRuntime(_registry);
        _jsEngine = jsEngine ?? new JintScriptEngine();
    }

    public ScriptExecutorResult Execute(ScriptExecutionRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        // This initial failure stays in place only if the runtime never invokes the runner.
        var result = ScriptExecutionResult.Failed("Script was not executed.");
        var run = _runtime.ExecuteCompiled(request.Package, new ScriptRunner(context =>
        {
            var hostApi = new ScriptHostApi(context, _registry);
            result = string.IsNullOrWhiteSpace(request.CSharpScript)
                ? _jsEngine.Execute(request.Script, hostApi)
                : ExecuteCSharp(request.CSharpScript, hostApi);
        }));

        // A runtime failure overrides a successful script result, but a failed script keeps its
        // own message even when the run also failed.
        if (result.IsSuccess && !run.IsSuccess)
        {
            result = ScriptExecutionResult.Failed(run.ErrorMessage ?? "Script execution failed.");
        }

        return new ScriptExecutorResult { Result = result, OutputVars = run.OutputVars };
    }

    private ScriptExecutionResult ExecuteCSharp(string csharpScript, ScriptHostApi hostApi)
    {
        try
        {
            // The script text must evaluate to a lambda of exactly this delegate type; the async
            // evaluation is blocked on synchronously because the runner callback is synchronous.
            var runner = _csharpRunners.GetOrAdd(csharpScript, code => new Lazy<Func<ScriptContextFacade, object?>>(() =>
                CSharpScript.EvaluateAsync<Func<ScriptContextFacade, object?>>(code, CSharpOptions).GetAwaiter().GetResult())).Value;
            // The host API is reset before each run and variables are synced back only after the
            // delegate returns normally, so a throwing script skips the sync.
            hostApi.ResetForExecution();
            var facade = new ScriptContextFacade(hostApi);
            var returnValue = runner(facade);
            facade.SyncVariablesBack();
            return ScriptReturnValueMapper.Map(returnValue!, hostApi);
        }
        catch (Exception ex) when (ex is not ActionStopException)
        {
            return ScriptExecutionResult.Failed(ex.Message);
        }
    }

    /// <summary>
    /// Adapts the closure to ICompiledProgramRunner so the runtime can call it with its context.
    /// </summary>
    private sealed class ScriptRunner(Action<IRuntimeContext> execute) : ICompiledProgramRunner
    {
        public void Execute(IRuntimeContext context) => execute(context);
    }
}
