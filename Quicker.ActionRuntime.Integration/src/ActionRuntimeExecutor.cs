/*
 * Wraps an IActionRuntime so that each run first gets a host-services object and an execution id
 * written into the package before the runtime sees it. Built without arguments, it uses the shared
 * core-only runtime and a no-op host; the caller's package object is changed in place.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core;

namespace Quicker.ActionRuntime.Integration;

/// <summary>
/// 提供统一的动作执行入口，内部委托给 IActionRuntime，并支持注入默认宿主服务。
/// </summary>
public sealed class ActionRuntimeExecutor
{
    private readonly IActionRuntime _runtime;
    private readonly IHostServices _defaultHostServices;

    /// <summary>
    /// 初始化 ActionRuntimeExecutor。
    /// </summary>
    /// <param name="runtime">动作运行时；为空时使用默认运行时。</param>
    /// <param name="defaultHostServices">默认宿主服务；当执行包未提供 HostServices 时使用。</param>
    public ActionRuntimeExecutor(IActionRuntime? runtime = null, IHostServices? defaultHostServices = null)
    {
        // Null falls back to the shared cached runtime, so executors built without a runtime all
        // use the same instance.
        _runtime = runtime ?? ActionRuntimeBootstrap.CreateDefaultRuntime();
        _defaultHostServices = defaultHostServices ?? NoopHostServices.Instance;
    }

    /// <summary>
    /// 运行时已注册的步骤键集合。
    /// </summary>
    public IReadOnlyCollection<string> RegisteredStepKeys => _runtime.RegisteredStepKeys;

    /// <summary>
    /// 同步执行已经准备好的动作包。
    /// </summary>
    /// <param name="package">动作执行包。</param>
    /// <returns>执行结果。</returns>
    public RuntimeExecutionResult Execute(ActionExecutionPackage package)
    {
        ArgumentNullException.ThrowIfNull(package);

        package.HostServices ??= _defaultHostServices;
        ActionExecutionPackageLoader.EnsureExecutionId(package);

        // Checked only after HostServices and the execution id are set, so a package rejected here
        // has still been modified.
        if (package.Program is null)
        {
            throw new ArgumentException("Program is required.", nameof(package));
        }

        return _runtime.Execute(package);
    }

    /// <summary>
    /// 以自动模式选择执行入口执行动作包。
    /// </summary>
    /// <param name="package">动作执行包。</param>
    /// <returns>执行结果。</returns>
    public RuntimeExecutionResult ExecuteAuto(ActionExecutionPackage package)
    {
        ArgumentNullException.ThrowIfNull(package);

        package.HostServices ??= _defaultHostServices;
        ActionExecutionPackageLoader.EnsureExecutionId(package);

        if (package.Program is null)
        {
            throw new ArgumentException("Program is required.", nameof(package));
        }

        // The concrete ActionRuntime gets its own ExecuteAuto; any other implementation goes
        // through the interface method.
        return _runtime is ActionRuntime.Core.ActionRuntime runtime
            ? runtime.ExecuteAuto(package)
            : _runtime.ExecuteAuto(package);
    }

    /// <summary>
    /// 预热当前包的编译缓存。
    /// </summary>
    /// <param name="program">动作包内容。</param>
    /// <returns>预热的子流程数量。</returns>
    public int WarmCompiledProgramCache(XAction program)
    {
        ArgumentNullException.ThrowIfNull(program);
        // Only the concrete ActionRuntime can warm its cache; any other runtime reports 0 warmed
        // subprograms.
        return _runtime is ActionRuntime.Core.ActionRuntime runtime
            ? runtime.WarmCompiledProgramCache(program)
            : 0;
    }

    /// <summary>
    /// 分析当前包受支持与不受支持的步骤键。
    /// </summary>
    /// <param name="package">动作执行包。</param>
    /// <returns>支持性报告。</returns>
    public PackageSupportReport AnalyzeSupport(ActionExecutionPackage package)
    {
        // Unlike Execute, this leaves HostServices and the execution id untouched; a null package
        // is rejected inside Analyze.
        return PackageSupportAnalyzer.Analyze(package, _runtime);
    }
}
