/*
 * Assembles action runtimes and step registries from the core module pack plus any optional packs
 * passed in. Every registry helper starts from ModuleRegistryBuilder.CreateWithCore. CreateRuntime
 * wraps such a registry in a new ActionRuntime, while CreateDefaultRuntime hands out one lazily
 * built core-only instance that all callers share. The key-query helpers read that shared
 * instance, so they describe the core-only runtime, not one built with optional packs or
 * scripting.
 */
using System.Linq;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Modules;
using Quicker.ActionRuntime.Core;
using Quicker.ActionRuntime.Scripting;

namespace Quicker.ActionRuntime.Integration;

/// <summary>
/// 初始化 Quicker.ActionRuntime，构建可直接使用的 IActionRuntime 实例。
/// </summary>
public static class ActionRuntimeBootstrap
{
    /// <summary>
    /// Built on the first CreateDefaultRuntime call with an empty pack list, meaning core steps
    /// only; Lazy's default thread-safety mode lets only one thread run this factory.
    /// </summary>
    private static readonly Lazy<IActionRuntime> DefaultRuntime = new(() =>
        CreateRuntime([]));

    private static readonly Lazy<IActionRuntime> ScriptingRuntime = new(() =>
        ScriptingRuntimeFactory.CreateRuntime(enableScriptingSteps: true));

    /// <summary>
    /// 创建默认运行时实例。每次调用均返回同一缓存实例。
    /// </summary>
    /// <returns>已初始化的 IActionRuntime 实例。</returns>
    public static IActionRuntime CreateDefaultRuntime()
    {
        return DefaultRuntime.Value;
    }

    /// <summary>
    /// 创建包含核心模块包且不含任何可选模块包的步骤注册表。
    /// </summary>
    /// <returns>包含核心模块包中步骤的 ModuleRegistry 实例。</returns>
    public static ModuleRegistry CreateDefaultRegistry()
    {
        return ModuleRegistryBuilder
            .CreateWithCore()
            .BuildRegistry();
    }

    /// <summary>
    /// 创建默认的步骤注册构建结果，其中包含核心模块包及可用失败信息。
    /// </summary>
    /// <returns>ModuleRegistryBuildResult 实例。</returns>
    public static ModuleRegistryBuildResult BuildDefaultRegistry()
    {
        // Build returns the result object carrying failure details, whereas BuildRegistry in
        // CreateDefaultRegistry yields the ModuleRegistry directly.
        return ModuleRegistryBuilder
            .CreateWithCore()
            .Build();
    }

    /// <summary>
    /// 使用可选模块包构建步骤注册表。
    /// </summary>
    /// <param name="optionalPacks">可选模块包。</param>
    /// <returns>包含核心及可选模块包中步骤的 ModuleRegistry 实例。</returns>
    public static ModuleRegistry CreateRegistry(params IModulePack[] optionalPacks)
    {
        var builder = ModuleRegistryBuilder.CreateWithCore();

        // Packs are handed to the builder one at a time in array order; an empty array leaves the
        // core-only registry.
        foreach (var pack in optionalPacks)
        {
            builder.AddPackIfAvailable(pack);
        }

        return builder.BuildRegistry();
    }

    /// <summary>
    /// 使用可选模块包构建默认的步骤注册构建结果。
    /// </summary>
    /// <param name="optionalPacks">可选模块包。</param>
    /// <returns>ModuleRegistryBuildResult 实例。</returns>
    public static ModuleRegistryBuildResult BuildRegistry(params IModulePack[] optionalPacks)
    {
        var builder = ModuleRegistryBuilder.CreateWithCore();

        foreach (var pack in optionalPacks)
        {
            builder.AddPackIfAvailable(pack);
        }

        return builder.Build();
    }

    /// <summary>
    /// 使用指定的可选模块包构建并返回新的运行时实例。如果未传入任何模块包，则行为等同于调用
    /// <see cref="CreateDefaultRuntime"/>，但每次调用返回的都是新创建的实例，而非缓存实例。
    /// </summary>
    /// <param name="optionalPacks">可选模块包数组，可传入零个或多个。</param>
    /// <returns>根据指定模块包构建的 IActionRuntime 实例。</returns>
    public static IActionRuntime CreateRuntime(params IModulePack[] optionalPacks)
    {
        var registry = CreateRegistry(optionalPacks);
        // A fresh runtime is created on each call, unlike the cached DefaultRuntime, so two calls
        // with the same packs give two distinct instances.
        return new ActionRuntime.Core.ActionRuntime(registry);
    }

    /// <summary>
    /// 创建支持脚本步骤的默认运行时实例。
    /// </summary>
    /// <param name="optionalPacks">可选模块包。</param>
    /// <returns>启用脚本步骤的 IActionRuntime 实例。</returns>
    public static IActionRuntime CreateScriptingRuntime(params IModulePack[] optionalPacks)
    {
        return ScriptingRuntimeFactory.CreateRuntime(enableScriptingSteps: true, optionalPacks: optionalPacks);
    }

    /// <summary>
    /// 返回所有支持的动作键，即已注册步骤的键集合。
    /// </summary>
    /// <returns>支持的步骤键集合。</returns>
    public static IReadOnlyCollection<string> GetSupportedStepKeys()
    {
        // Reads the cached core-only runtime, so keys that come only from optional packs or from
        // the scripting runtime are not listed here.
        return CreateDefaultRuntime().RegisteredStepKeys;
    }

    /// <summary>
    /// 检查指定步骤键是否被支持（已注册）。
    /// </summary>
    /// <param name="stepRunnerKey">要检查的步骤键。</param>
    /// <returns>如果步骤受支持则为 true，否则为 false。</returns>
    public static bool IsStepSupported(string stepRunnerKey)
    {
        return CreateDefaultRuntime().RegisteredStepKeys.Contains(stepRunnerKey);
    }
}
