/*
 * Holds the state of one action run: variables, stop, break and continue flags, return values, and
 * the reader objects that steps use. A root context comes from Create, which builds it from an
 * ActionExecutionPackage. CreateChildScope makes child scopes that share the logger, most readers,
 * the step runner, the module registry and the program stack with their parent, but keep their own
 * variable dictionary and their own Flow and Expr readers. Reads go to bound compiled variables,
 * then the local dictionary, then built-ins, then up the parent chain. Writes go only to compiled
 * variables or the local dictionary. Dispose flushes compiled variables and pops or clears the
 * shared program stack.
 */
#nullable enable
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.CompilerServices;
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Z.Expressions;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.File;
using Quicker.ActionRuntime.Abstractions.Operations.Network;
using Quicker.ActionRuntime.Abstractions.Operations.Flow;
using Quicker.ActionRuntime.Abstractions.Operations.Expr;
using Quicker.ActionRuntime.Abstractions.Operations.Info;
using Quicker.ActionRuntime.Abstractions.Operations.Text;
using Quicker.ActionRuntime.Abstractions.Operations.Ui;
using Quicker.ActionRuntime.Core.Routing;

namespace Quicker.ActionRuntime.Core;

internal sealed class RuntimeContext : IRuntimeContext, IDisposable
{
    /// <summary>
    /// Keys are case-insensitive, so "Foo" and "foo" are the same variable.
    /// </summary>
    private readonly Dictionary<string, object?> _variables = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// While this is bound through BindCompiledVars, declared variables are read and written here
    /// instead of in _variables.
    /// </summary>
    private Abstractions.ICompiledProgramVars? _compiledVars;
    private readonly RuntimeLogger _logger;
    /// <summary>
    /// Null for the root scope. Lookups that miss locally continue here.
    /// </summary>
    private readonly RuntimeContext? _parent;
    /// <summary>
    /// One stack for a whole run: each child pushes its program when created and pops it in
    /// Dispose.
    /// </summary>
    private readonly Stack<IXProgram> _programStack = new();
    private readonly RuntimeExpressionEvaluator _expressionEvaluator = new();

    private readonly IXProgram _scopedProgram;
    private string? _stopReason;
    private Action<RuntimeContext, IList<ActionStep>>? _runChildSteps;
    /// <summary>
    /// Stays null until BindModuleRegistry is called. Children copy the value when they are
    /// created, so a later binding on the parent does not reach existing children.
    /// </summary>
    private ModuleRegistry _moduleRegistry = null!;

    private readonly ISystemInfoReader _systemInfo;
    private readonly IQuickerInfoReader _quickerInfo;
    private readonly IActionInfoReader _actionInfo;
    private readonly IFlowReader _flow;
    private readonly IExprReader _expr;
    private readonly IUiReader _ui;
    private readonly ITextReader _text = new TextReader();
    private readonly IFileReader _file = new FileReader();
    private readonly IHttpReader _http;
    public IOperationsAccessor Operations { get; } = new RuntimeOperationsAccessor();

    /// <summary>
    /// Root constructor. Variables are filled in afterwards by Create, once all readers exist.
    /// </summary>
    private RuntimeContext(ActionExecutionPackage package)
    {
        _logger = new RuntimeLogger(package.Options.LogReceived);
        _http = new HttpReader(_logger);
        ExecutionId = package.ExecutionId;
        ActionId = package.ActionId;
        ActionTitle = package.ActionTitle;
        IsDebugging = package.Options.IsDebugging;
        HostState = package.HostState;
        // Falls back to no-op host services, so HostServices is never null.
        HostServices = package.HostServices ?? NoopHostServices.Instance;
        ExecutionOptions = package.Options;
        InputParam = package.InputParam ?? string.Empty;
        _scopedProgram = package.Program;
        _programStack.Push(_scopedProgram);

        // Each info service comes from RuntimeServices when registered, otherwise from its no-op
        // instance.
        var systemInfoServices = ResolveService<ISystemInfoServices?, NoopSystemInfoServices>(NoopSystemInfoServices.Instance);
        var quickerInfoServices = ResolveService<IQuickerInfoServices?, NoopQuickerInfoServices>(NoopQuickerInfoServices.Instance);
        var actionInfoServices = ResolveService<IActionInfoServices?, NoopActionInfoServices>(NoopActionInfoServices.Instance);

        _systemInfo = new SystemInfoReader(systemInfoServices);
        _quickerInfo = new QuickerInfoReader(this, quickerInfoServices);
        _actionInfo = new ActionInfoReader(this, actionInfoServices);
        _flow = new FlowReader(this);
        _expr = new ExprReader(this);
        _ui = new UiReader(HostServices);
    }

    /// <summary>
    /// 子动作作用域：继承父作用域的日志、输入参数与各类读取器，但拥有独立的程序与变量存储。
    /// 变量读写优先落到本作用域自身，不会直接污染外部程序的同名键。
    /// </summary>
    private RuntimeContext(RuntimeContext parent, IXProgram program)
    {
        _parent = parent;
        _scopedProgram = program;
        _logger = parent._logger;
        ExecutionId = parent.ExecutionId;
        ActionId = parent.ActionId;
        ActionTitle = parent.ActionTitle;
        IsDebugging = parent.IsDebugging;
        HostState = parent.HostState;
        HostServices = parent.HostServices;
        ExecutionOptions = parent.ExecutionOptions;
        InputParam = parent.InputParam;

        _systemInfo = parent._systemInfo;
        _quickerInfo = parent._quickerInfo;
        _actionInfo = parent._actionInfo;
        // New Flow and Expr readers bound to this child, so Break, Continue, Stop and Assign act
        // on the child rather than the parent.
        _flow = new FlowReader(this);
        _expr = new ExprReader(this);
        _ui = parent._ui;
        _text = parent._text;
        _file = parent._file;
        _http = parent._http;
        // Copied at creation time, so the parent's runner and registry must be bound before
        // children are made.
        _runChildSteps = parent._runChildSteps;
        _moduleRegistry = parent._moduleRegistry;
        _programStack = parent._programStack;
        _programStack.Push(program);

        // _compiledVars is still unset here, so declared defaults and quicker_in_param go into
        // this scope's own dictionary.
        InitializeProgramVariables(program.Variables);
        SetVar("quicker_in_param", parent.InputParam);
    }

    public string ExecutionId { get; }
    public string ActionId { get; }
    public string ActionTitle { get; }
    public bool IsDebugging { get; }
    public string InputParam { get; private set; }

    public IRuntimeExecutionHostState HostState { get; }
    public ISystemInfoReader SystemInfo => _systemInfo;
    public IQuickerInfoReader QuickerInfo => _quickerInfo;
    public IActionInfoReader ActionInfo => _actionInfo;
    public IFlowReader Flow => _flow;
    public IExprReader Expr => _expr;
    public IUiReader Ui => _ui;
    public ITextReader Text => _text;
    public IFileReader File => _file;
    public IHttpReader Http => _http;

    public IXProgram CurrentProgram => _scopedProgram;

    public IRuntimeContext? Parent => _parent;

    public ActionStopFlag StopFlag { get; private set; } = ActionStopFlag.None;
    public bool BreakFlag { get; set; }

    public bool ContinueFlag { get; set; }

    public string? ReturnResult { get; set; }

    public bool ReturnError { get; set; }

    public IRuntimeLogger Logger => _logger;

    public IHostServices HostServices { get; }

    internal RuntimeExecutionOptions ExecutionOptions { get; }

    internal RuntimeLogger InternalLogger => _logger;
    internal string? StopReason => _stopReason;

    internal void ResetStop()
    {
        StopFlag = ActionStopFlag.None;
        _stopReason = null;
    }

    /// <summary>
    /// Prepares a root context for another run: clears variables, flags and return values, then
    /// refills variables from the new package.
    /// </summary>
    internal void ResetForExecution(ActionExecutionPackage package)
    {
        if (_parent != null)
        {
            throw new InvalidOperationException("Child runtime scopes cannot be reset.");
        }

        InputParam = package.InputParam ?? string.Empty;
        _variables.Clear();
        InitializeVariables(package);
        ResetStop();
        BreakFlag = false;
        ContinueFlag = false;
        ReturnResult = null;
        ReturnError = false;
        _programStack.Clear();
        // A package without a program gets an empty XAction on the stack.
        _programStack.Push(package.Program ?? new XAction());
    }

    public static RuntimeContext Create(ActionExecutionPackage package)
    {
        var context = new RuntimeContext(package);
        context.InitializeVariables(package);
        return context;
    }

    /// <summary>
    /// Must be called before RunChildSteps, and before any child scope is created, for the child to
    /// inherit it.
    /// </summary>
    internal void BindRunner(Action<RuntimeContext, IList<ActionStep>> runChildSteps)
    {
        _runChildSteps = runChildSteps;
    }

    internal void BindModuleRegistry(ModuleRegistry registry)
    {
        ArgumentNullException.ThrowIfNull(registry);
        _moduleRegistry = registry;
    }

    /// <summary>
    /// Without a bound registry, this calls DefaultModuleRegistry.Create on every call.
    /// </summary>
    internal ModuleRegistry ResolveModuleRegistry()
    {
        return _moduleRegistry ?? DefaultModuleRegistry.Create();
    }

    internal RuntimeContext CreateChildScope(IXProgram program)
    {
        return new RuntimeContext(this, program);
    }

    public SubProgram? FindSubProgram(string name)
    {
        // Blank names never match.
        if (string.IsNullOrWhiteSpace(name))
        {
            return null;
        }

        // A registered ISubProgramResolver is asked first. Only when it returns null does the
        // scope-chain search run.
        if (Quicker.ActionRuntime.Core.Operations.RuntimeServices.TryResolve<ISubProgramResolver>(out var subResolver))
        {
            var resolved = subResolver!.TryResolve(name, this);
            if (resolved != null)
            {
                return resolved;
            }
        }

        // 只沿父链上溯，查找各作用域程序及其嵌套的 SubPrograms，从不查兄弟 scope，
        // 否则兄弟子动作声明的同名子程序会被误命中。
        for (var cur = this; cur != null; cur = cur._parent)
        {
            var result = FindSubProgramRecursive(cur._scopedProgram.SubPrograms, name);
            if (result != null)
            {
                return result;
            }
        }

        return null;
    }


    public ICompiledProgramVars? CompiledVars => _compiledVars;

    /// <summary>
    /// Values are loaded into vars before it is bound, so until the load has finished, GetVar and
    /// SetVar keep using the dictionary.
    /// </summary>
    public ICompiledProgramVars BindCompiledVars(ICompiledProgramVars vars)
    {
        ArgumentNullException.ThrowIfNull(vars);
        vars.LoadFrom(this);
        _compiledVars = vars;
        return vars;
    }

    /// <summary>
    /// Writes the compiled values back through SaveTo and then unbinds, so later reads and writes
    /// use the dictionary again. Does nothing when nothing is bound.
    /// </summary>
    public void FlushCompiledVars()
    {
        if (_compiledVars == null)
        {
            return;
        }

        _compiledVars.SaveTo(this);
        _compiledVars = null;
    }

    /// <summary>
    /// 读变量：已绑定编译变量且其中声明了该变量时直接从编译变量读取；
    /// 否则读本作用域、内置变量，最后沿父作用域链查找。
    /// </summary>
    public object? GetVar(string key)
    {
        // Only the concrete CompiledProgramVars is consulted for declared keys. Other
        // ICompiledProgramVars types fall through to the dictionary.
        if (_compiledVars is Compilation.CompiledProgramVars bcv && bcv.TryGetDeclaredInternal(key, out var declaredValue))
        {
            return declaredValue;
        }

        return GetVarBacking(key);
    }

    internal object? GetVarBacking(string key)
    {
        if (_variables.TryGetValue(key, out var local))
        {
            return local;
        }

        var builtin = BuiltinVarResolver.TryResolve(this, key);
        // A built-in name ends the lookup even when it resolves to null, so a parent variable with
        // that name is never reached.
        if (builtin != null || BuiltinVarResolver.IsBuiltin(key))
        {
            return builtin;
        }

        // Goes through the parent's GetVar, so the parent's own compiled variables are consulted
        // too.
        return _parent?.GetVar(key);
    }

    public object? GetVarDefault(string key)
    {
        // Looks only at declarations of this scope's program, not at its parents.
        var declared = ActionVarDefaults.FindDeclared(CurrentProgram, key);
        return declared == null ? null : ActionVarDefaults.Resolve(declared);
    }

    /// <summary>
    /// 写变量：已绑定编译变量且其中声明了该变量时写入编译变量；否则落本作用域 _variables。
    /// </summary>
    public void SetVar(string key, object? value)
    {
        if (_compiledVars is Compilation.CompiledProgramVars bcv && bcv.TrySetDeclaredInternal(key, value))
        {
            // 已写入编译变量
            return;
        }

        SetVarBacking(key, value);
    }

    /// <summary>
    /// 直接写入当前作用域字典，不走编译期类型化变量槽。
    /// </summary>
    internal void SetVarBacking(string key, object? value)
    {
        // A null value is stored as string.Empty.
        _variables[key] = value ?? string.Empty;
    }

    /// <summary>
    /// 收集整条作用域链上的变量（子作用域同名变量覆盖父作用域）。
    /// </summary>
    public IDictionary<string, object?> GetVariables()
    {
        // Builds the snapshot from the root down, so child values overwrite parent values. For
        // example, parent x = 1 and child x = 2 give x = 2.
        var result = new Dictionary<string, object?>(_parent?.GetVariables() ?? new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase);
        foreach (var kv in _variables)
        {
            result[kv.Key] = kv.Value;
        }

        // 绑定了编译变量时，把声明变量的当前值合并进快照
        if (_compiledVars != null && _scopedProgram.Variables != null)
        {
            foreach (var variable in _scopedProgram.Variables)
            {
                if (!string.IsNullOrWhiteSpace(variable.Key))
                {
                    // Uses GetVar so that live compiled values replace possibly stale dictionary
                    // entries for declared keys.
                    result[variable.Key] = GetVar(variable.Key);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// 当前作用域中可替换的变量数量：有声明变量时按声明计数，
    /// 否则按本作用域中不以 <c>__rt_</c> 开头的变量计数。
    /// </summary>
    internal int GetReplaceableVariableCount()
    {
        var declared = _scopedProgram.Variables;
        // For example, declared keys "a", " " and "b" give 2, and the dictionary is then ignored.
        if (declared is { Count: > 0 })
        {
            var count = 0;
            foreach (var v in declared)
            {
                if (!string.IsNullOrWhiteSpace(v.Key))
                {
                    count++;
                }
            }
            return count;
        }

        var fallback = 0;
        foreach (var key in _variables.Keys)
        {
            if (!string.IsNullOrWhiteSpace(key)
                && !key.StartsWith("__rt_", StringComparison.Ordinal))
            {
                fallback++;
            }
        }
        return fallback;
    }

    /// <summary>
    /// Unlike GetVar, this never looks at built-ins or the parent scope.
    /// </summary>
    internal bool TryGetStoredVariable(string key, out object? value)
    {
        // While a compiled program runs, its declared variables live in the typed fields.
        if (_compiledVars is Compilation.CompiledProgramVars bcv && bcv.TryGetDeclaredInternal(key, out value))
        {
            return true;
        }

        return _variables.TryGetValue(key, out value);
    }

    /// <summary>
    /// The live dictionary. Writes through it bypass compiled variables and the null-to-empty rule
    /// of SetVarBacking.
    /// </summary>
    internal Dictionary<string, object?> VariableStore => _variables;

    /// <summary>
    /// 可作为「动作内变量」展示/替换的 key：排除 <c>__rt_</c> 前缀的内部变量与输入参数 <c>quicker_in_param</c>。
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static bool IsUserReplaceableVariableKey(string key)
    {
        return !string.IsNullOrWhiteSpace(key)
            && !key.StartsWith("__rt_", StringComparison.Ordinal)
            && !string.Equals(key, "quicker_in_param", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Applies the same filter as GetReplaceableVariableCount, so it yields exactly as many keys as
    /// that method counts.
    /// </summary>
    internal IEnumerable<string> EnumerateDeclaredVariableKeys()
    {
        var declared = _scopedProgram.Variables;
        if (declared is { Count: > 0 })
        {
            foreach (var definedVariable in declared)
            {
                if (!string.IsNullOrWhiteSpace(definedVariable.Key))
                {
                    yield return definedVariable.Key;
                }
            }

            yield break;
        }

        foreach (var key in _variables.Keys)
        {
            if (!string.IsNullOrWhiteSpace(key) && !key.StartsWith("__rt_", StringComparison.Ordinal))
            {
                yield return key;
            }
        }
    }

    /// <summary>
    /// Ignores declarations and compiled variables, and still includes quicker_in_param when it is
    /// stored.
    /// </summary>
    internal IEnumerable<KeyValuePair<string, object?>> EnumerateReplaceableVariables()
    {
        foreach (var kv in _variables)
        {
            var key = kv.Key;
            if (!string.IsNullOrWhiteSpace(key) && !key.StartsWith("__rt_", StringComparison.Ordinal))
            {
                yield return kv;
            }
        }
    }

    internal void CollectDefinedVariableKeys(HashSet<string> keys)
    {
        // Adds both stored keys and declared keys. Duplicates are merged according to the comparer
        // of the caller's set.
        foreach (var key in _variables.Keys)
        {
            if (!string.IsNullOrWhiteSpace(key))
            {
                keys.Add(key);
            }
        }

        foreach (var variable in _scopedProgram.Variables)
        {
            if (!string.IsNullOrWhiteSpace(variable.Key))
            {
                keys.Add(variable.Key);
            }
        }
    }

    public object? EvalExpression(string expression, bool useVariables = true)
    {
        return _expressionEvaluator.Evaluate(expression, this, useVariables);
    }

    /// <summary>
    /// Only text that starts with "$$" is interpolated: the prefix is dropped, and each
    /// VarTokenPattern match is replaced by the string form of the variable named in group 1, or an
    /// empty string when that variable is null. Anything else is returned as given.
    /// </summary>
    public string? Interpolate(string? template)
    {
        if (string.IsNullOrEmpty(template))
        {
            return template;
        }

        if (!template.StartsWith("$$", StringComparison.Ordinal))
        {
            return template;
        }

        var bodyTemplate = template.Substring(2);
        return RuntimeExpressionEvaluator.VarTokenPattern.Replace(bodyTemplate, match =>
        {
            var name = match.Groups[1].Value;
            return GetVar(name)?.ToString() ?? string.Empty;
        });
    }

    public void Stop(ActionStopFlag flag, string? reason)
    {
        // Sets the flag first, so callers that catch the exception can still read StopFlag and
        // StopReason.
        SetStop(flag, reason);
        ThrowIfAbortStop();
    }

    internal void SetStop(ActionStopFlag flag, string? reason)
    {
        StopFlag = flag;
        _stopReason = reason;
        // The reason is logged at Info level, even when it is null.
        Logger.Info(reason);
    }

    internal void ThrowIfAbortStop()
    {
        if (ActionStopException.IsAbortStop(StopFlag))
        {
            throw new ActionStopException();
        }
    }

    public void Exit()
    {
        // Every Exit overload goes through FlowReader.Stop, so message display, return values and
        // the force-stop choice are handled in one place.
        _flow.Stop(new StopActionOptions());
    }

    public void Exit(string? returnValue, bool returnError = false, string? showMessage = null, string method = "default")
    {
        _flow.Stop(new StopActionOptions
        {
            ReturnValue = returnValue ?? string.Empty,
            ReturnError = returnError,
            ShowMessage = showMessage,
            Method = method
        });
    }

    public void Exit(StopActionOptions options)
    {
        _flow.Stop(options);
    }

    public void SetBreakFlag()
    {
        BreakFlag = true;
    }

    public void SetContinueFlag()
    {
        ContinueFlag = true;
    }

    public void ClearBreakFlag()
    {
        BreakFlag = false;
    }

    public void ClearContinueFlag()
    {
        ContinueFlag = false;
    }

    public bool IsShouldStopAction()
    {
        // Any flag other than None counts, including stops that do not throw.
        return StopFlag != ActionStopFlag.None;
    }

    public bool IsShouldBreak()
    {
        return BreakFlag;
    }

    /// <summary>
    /// Throws when no runner was bound through BindRunner or inherited from the parent.
    /// </summary>
    public void RunChildSteps(IList<ActionStep> steps)
    {
        if (_runChildSteps == null)
        {
            throw new InvalidOperationException("Child step runner is not bound.");
        }

        _runChildSteps(this, steps);
    }

    public void RunStep(ActionStep step)
    {
        CompiledStepRunner.Execute(this, step);
    }

    internal void PropagateStopFrom(RuntimeContext child)
    {
        // Return value and error are always copied up, even when the child did not stop.
        ReturnResult = child.ReturnResult;
        ReturnError = child.ReturnError;

        // ForceStop is passed up with the child's reason, or a fallback text when that is null.
        // SetStop is used, so nothing is thrown here.
        if (child.StopFlag == ActionStopFlag.ForceStop)
        {
            SetStop(ActionStopFlag.ForceStop, child.StopReason ?? "子程序中强制停止动作");
            return;
        }

        // A child's default stop is not passed up, so the parent keeps running after a sub-program
        // stops itself normally.
        if (child.StopFlag != ActionStopFlag.None && child.StopFlag != ActionStopFlag.StopActionDefault)
        {
            SetStop(child.StopFlag, child.StopReason ?? "子程序运行失败");
        }
    }

    private static TService ResolveService<TService, TNoop>(TNoop noop)
        where TService : class
        where TNoop : class, TService
    {
        // Returns the registered service when RuntimeServices has one, otherwise the no-op
        // instance.
        return Quicker.ActionRuntime.Core.Operations.RuntimeServices.TryResolve<TService>(out var service) ? service! : noop;
    }

    /// <summary>
    /// Order matters: declared defaults first, then quicker_in_param, then InitialVars, so initial
    /// values override both.
    /// </summary>
    private void InitializeVariables(ActionExecutionPackage package)
    {
        InitializeProgramVariables(package.Program?.Variables);
        SetVar("quicker_in_param", package.InputParam);

        if (package.InitialVars == null)
        {
            return;
        }

        foreach (var kv in package.InitialVars)
        {
            SetVar(kv.Key, kv.Value);
        }
    }

    private void InitializeProgramVariables(IList<ActionVariable>? variables)
    {
        if (variables == null)
        {
            return;
        }

        foreach (var variable in variables)
        {
            if (!string.IsNullOrEmpty(variable.Key))
            {
                SetVar(variable.Key, ActionVarDefaults.Resolve(variable));
            }
        }
    }

    /// <summary>
    /// Searches depth-first in list order and returns the first name match, ignoring case.
    /// </summary>
    private static SubProgram? FindSubProgramRecursive(IList<SubProgram>? programs, string name)
    {
        if (programs == null)
        {
            return null;
        }

        foreach (var sp in programs)
        {
            if (string.Equals(sp.Name, name, StringComparison.OrdinalIgnoreCase))
            {
                return sp;
            }

            var nested = FindSubProgramRecursive(sp.SubPrograms, name);
            if (nested != null)
            {
                return nested;
            }
        }

        return null;
    }

    public void Dispose()
    {
        FlushCompiledVars();

        // A child pops the top entry only while more than one remains, which leaves the root's
        // program in place. The root clears the stack.
        if (_parent != null && _programStack.Count > 1)
        {
            _programStack.Pop();
        }
        else if (_parent == null)
        {
            _programStack.Clear();
        }
    }

}
 
internal static class RuntimeContextExtensions
{
    /// <summary>
    /// Works only on RuntimeContext instances. Any other IRuntimeContext throws
    /// InvalidOperationException.
    /// </summary>
    internal static RuntimeContext AsRuntime(this IRuntimeContext context)
    {
        return context as RuntimeContext
               ?? throw new InvalidOperationException("Unexpected runtime context implementation.");
    }
}
