/*
 * Exposes the runtime's public entry points and sends each one to an engine built over one module
 * registry. Execute uses the cached engine, ExecuteModulesOnly uses an engine with no compile
 * cache, and ExecuteAuto goes through the hybrid engine, which wraps the cached engine.
 * ExecuteCompiled runs a caller-supplied runner in a new compiled engine. The cache-count
 * properties, the stats, Clear and Warm all act on the one cache object that the engines are given
 * at construction.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Compilation;

namespace Quicker.ActionRuntime.Core;

/// <summary>
/// 默认运行时外观。
/// </summary>
public sealed class ActionRuntime : IActionRuntime
{
    private readonly ModuleRegistry _registry;
    private readonly ExecutionEngine _engine;
    private readonly ExecutionEngine _moduleOnlyEngine;
    private readonly CompiledProgramCache _compileCache;
    private readonly HybridExecutionEngine _hybridEngine;

    /// <summary>
    /// 使用默认步骤模块创建运行时。
    /// </summary>
    public ActionRuntime()
        : this(ActionRuntimeModuleCatalog.CreateDefaultRegistry())
    {
    }

    /// <summary>
    /// 使用指定模块注册器创建运行时。
    /// </summary>
    /// <param name="registry">步骤模块注册器。</param>
    public ActionRuntime(ModuleRegistry registry)
    {
        ArgumentNullException.ThrowIfNull(registry);

        _registry = registry;
        // The cache is taken from CompiledProgramCacheHost.Shared, not created here. The same
        // object goes to both the cached engine and the hybrid engine, so the stats and Clear
        // cover both.
        _compileCache = CompiledProgramCacheHost.Shared;
        _engine = new ExecutionEngine(_registry, _compileCache);
        // Passing a null cache gives ExecuteModulesOnly an engine that never touches the compile
        // cache.
        _moduleOnlyEngine = new ExecutionEngine(_registry, compileCache: null);
        // The hybrid engine gets the cached engine to fall back on, plus the same cache and
        // registry, so both paths resolve steps the same way.
        _hybridEngine = new HybridExecutionEngine(_engine, _compileCache, _registry);
    }

    /// <summary>
    /// 获取当前注册器已暴露的步骤键。
    /// </summary>
    public IReadOnlyCollection<string> RegisteredStepKeys => _registry.RegisteredKeys;

    /// <summary>
    /// 编译缓存条目数。
    /// </summary>
    public int CompiledProgramCacheEntryCount => _compileCache.EntryCount;

    /// <summary>
    /// 控制缓存未命中时真正执行的编译次数。
    /// </summary>
    public int CompiledProgramCompileCount => _compileCache.CompileCount;

    /// <summary>
    /// 获取编译缓存统计（命中/未命中/编译/淘汰/容量）。
    /// </summary>
    public CompiledProgramCacheStats GetCompiledProgramCacheStats()
    {
        return _compileCache.GetStats();
    }

    /// <summary>
    /// 执行扩展动作包。
    /// </summary>
    /// <param name="package">执行所需的运行时上下文包。</param>
    /// <returns>执行结果。</returns>
    public RuntimeExecutionResult Execute(ActionExecutionPackage package)
    {
        return _engine.Execute(package);
    }

    /// <summary>
    /// 使用模块反射路径执行（自定义模块兼容；跳过自动路由）。
    /// </summary>
    public RuntimeExecutionResult ExecuteModulesOnly(ActionExecutionPackage package)
    {
        return _moduleOnlyEngine.Execute(package);
    }

    /// <summary>
    /// 自动模式：能编译走编译路径，否则回退模块反射。
    /// </summary>
    public RuntimeExecutionResult ExecuteAuto(ActionExecutionPackage package)
    {
        return _hybridEngine.Execute(package);
    }

    /// <summary>
    /// 清空编译缓存（主机内存告警时调用）。
    /// </summary>
    public void ClearCompiledProgramCache()
    {
        _compileCache.Clear();
    }

    /// <summary>
    /// 预编译可能子程序（空闲预热）。
    /// </summary>
    public int WarmCompiledProgramCache(Abstractions.Models.XAction program)
    {
        return _compileCache.WarmFromProgram(program);
    }

    /// <summary>
    /// 尝试将动作编译为可执行程序（失败原因可查）。
    /// </summary>
    public ProgramCompilationResult TryCompile(ProgramCompileRequest request)
    {
        return ActionProgramCompiler.TryCompile(request, null);
    }

    /// <summary>
    /// 执行已编译的程序（通过运行器实现，不直接依赖具体编译器）。
    /// </summary>
    public RuntimeExecutionResult ExecuteCompiled(ActionExecutionPackage package, ICompiledProgramRunner runner)
    {
        ArgumentNullException.ThrowIfNull(package);
        ArgumentNullException.ThrowIfNull(runner);

        // A new engine is built on every call; the result comes from the given runner, and this
        // runtime's registry is bound for step lookups.
        var engine = new CompiledExecutionEngine();
        return engine.Execute(package, runner, _registry);
    }
}
