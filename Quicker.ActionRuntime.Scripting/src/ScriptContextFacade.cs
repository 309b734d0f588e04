/*
 * Backs the script-side ctx object. Variables live in a local bag seeded from the host, and the
 * API objects are given this facade so they can reach it. Steps, subprograms, eval and
 * interpolation first flush changed variables to the host. Steps and subprograms then reload the
 * bag from the host. JS callbacks work only after BindCallbacks, and SyncVariablesBack pushes the
 * whole bag at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jint.Native;
using Quicker.ActionRuntime.Abstractions.Scripting;
using Quicker.ActionRuntime.Scripting.Api;
using Quicker.ActionRuntime.Scripting.Internal;

namespace Quicker.ActionRuntime.Scripting;

/// <summary>
/// 脚本中的 <c>ctx</c> 对象（JS 与生成的 C# 脚本共用）。
/// 变量读写落在本地 <see cref="ScriptVarsBag"/>；调用步骤、子程序、表达式前先把脏变量写回宿主，
/// 步骤与子程序调用后按宿主最新变量重置，脚本结束时由 <see cref="SyncVariablesBack"/> 全量写回。
/// </summary>
public sealed class ScriptContextFacade
{
    private readonly IScriptHostApi _hostApi;
    private ScriptCallbackHost? _callbacks;

    /// <summary>
    /// 以宿主边界创建脚本上下文，变量从宿主种子。
    /// </summary>
    public ScriptContextFacade(IScriptHostApi hostApi)
    {
        ArgumentNullException.ThrowIfNull(hostApi);
        _hostApi = hostApi;
        // The bag is seeded only here. Later reloads come from ResetFromHost after each step or
        // subprogram.
        Vars = new ScriptVarsAccessor(ScriptVarsBag.FromHost(hostApi));
        Text = new ScriptTextApi(this);
        Flow = new ScriptFlowApi(this);
        Num = new ScriptNumApi(this);
        Http = new ScriptHttpApi(this);
        File = new ScriptFileApi(this);
        List = new ScriptListApi(this);
        Time = new ScriptTimeApi(this);
        Ui = new ScriptUiApi(hostApi.HostServices);
    }

    /// <summary>动作变量（JS：<c>ctx.vars.x</c>）。</summary>
    public ScriptVarsAccessor Vars { get; }

    /// <summary>同一变量集合的 dynamic 形式，供生成的 C# 脚本写 <c>ctx.vars.x</c>。</summary>
    public dynamic vars => Vars;

    public ScriptTextApi Text { get; }
    public ScriptFlowApi Flow { get; }
    public ScriptNumApi Num { get; }
    public ScriptHttpApi Http { get; }
    public ScriptFileApi File { get; }
    public ScriptListApi List { get; }
    public ScriptTimeApi Time { get; }
    public ScriptCryptoApi Crypto { get; } = new();
    public ScriptUiApi Ui { get; }
    public ScriptSysApi Sys { get; } = new();
    public ScriptPathApi Path { get; } = new();

    /// <summary>运行一个步骤；<paramref name="outputs"/> 把步骤输出键映射到变量名。</summary>
    public void RunStep(string stepKey, object? inputs = null, object? outputs = null)
    {
        // Flushing first lets the step read values the script has just set.
        FlushVars();
        // Inputs get the full value conversion. The output map only carries names, so each value
        // becomes its string form and null becomes empty. For example, { text: "result" } sends
        // the step's output text to the variable result.
        _hostApi.RunStep(
            stepKey,
            ScriptValueConverter.ToRuntimeParameters(inputs),
            ScriptValueConverter.ToParameterDictionary(outputs)?.ToDictionary(
                pair => pair.Key,
                pair => pair.Value?.ToString() ?? string.Empty,
                StringComparer.OrdinalIgnoreCase));
        // The reload drops the local state, which was already flushed, and picks up whatever the
        // step wrote to the host.
        Bag.ResetFromHost(_hostApi);
    }

    /// <summary>运行子程序，返回单个输出值、输出字典或 null。</summary>
    public dynamic RunSp(string subProgramName, object? inputs = null)
    {
        FlushVars();
        var result = _hostApi.RunSp(subProgramName, ScriptValueConverter.ToRuntimeParameters(inputs));
        // The bag is reloaded before the value is returned, so the script sees the variables the
        // subprogram changed.
        Bag.ResetFromHost(_hostApi);
        return result;
    }

    /// <summary>按运行时表达式规则求值（<c>$=</c> 前缀可带可不带）。</summary>
    public dynamic Eval(string expression, bool useVariables = true)
    {
        // Eval and Interpolate flush but never reload the bag. Any host-side change they make
        // stays invisible to the script until a later step or subprogram call.
        FlushVars();
        return _hostApi.EvalExpression(expression, useVariables);
    }

    /// <summary>替换模板中的 <c>{变量}</c>。</summary>
    public string Interpolate(string template)
    {
        FlushVars();
        return _hostApi.Interpolate(template);
    }

    public void Log(string message) => _hostApi.Log(message);

    public void Notify(string message) => _hostApi.Notify(message);

    public void Delay(int milliseconds) => _hostApi.Delay(milliseconds);

    public string HttpGet(string url) => _hostApi.HttpGet(url);

    /// <summary>把列表或以换行/逗号分隔的文本转为元素序列。</summary>
    public IEnumerable<object?> CoerceItems(object? input) => ScriptFlowHelper.ToEnumerable(input);

    private ScriptVarsBag Bag => Vars.Bag;

    internal void BindCallbacks(ScriptCallbackHost callbacks) => _callbacks = callbacks;

    internal object? InvokeCallback(JsValue callback, params object?[] args) => Callbacks.Invoke(callback, args);

    internal bool InvokePredicate(JsValue callback, params object?[] args) => Callbacks.InvokePredicate(callback, args);

    /// <summary>
    /// Until BindCallbacks is called, every InvokeCallback or InvokePredicate call throws
    /// ScriptHostException.
    /// </summary>
    private ScriptCallbackHost Callbacks =>
        _callbacks ?? throw new ScriptHostException("Script callbacks are only available in JavaScript.");

    internal void ImportScopeVariables(object? variables)
    {
        // A value that cannot be expanded imports nothing.
        foreach (var (key, value) in ScriptValueConverter.ToParameterDictionary(variables) ?? new Dictionary<string, object?>())
        {
            Vars[key] = value;
        }
    }

    /// <summary>脚本结束时把本地变量全量写回宿主。</summary>
    internal void SyncVariablesBack()
    {
        // A ScriptHostApi can take either a full sync or a dirty-only sync. Any other host
        // receives the whole bag through ImportVariables, both here and in FlushVars.
        if (_hostApi is ScriptHostApi scriptHostApi)
        {
            Bag.SyncAllTo(scriptHostApi);
            return;
        }

        _hostApi.ImportVariables(Bag);
    }

    private void FlushVars()
    {
        // Only the variables marked dirty are pushed to a ScriptHostApi, while other hosts get the
        // full bag on every flush.
        if (_hostApi is ScriptHostApi scriptHostApi)
        {
            Bag.SyncDirtyTo(scriptHostApi);
            return;
        }

        _hostApi.ImportVariables(Bag);
    }
}
