/*
 * Builds an action runtime from the core modules plus the optional packs that AddPackIfAvailable
 * accepts. When asked, it also adds the script step module, passing it the finished registry so
 * scripts can run other steps.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Modules;
using Quicker.ActionRuntime.Core;

namespace Quicker.ActionRuntime.Scripting;

/// <summary>
/// 创建可运行脚本步骤（<see cref="ScriptStepModule.StepKey"/>）的运行时。
/// </summary>
public static class ScriptingRuntimeFactory
{
    /// <summary>
    /// 以核心模块包与可用的可选模块包构建注册表；启用时再注册脚本步骤（它需要同一注册表来运行子步骤）。
    /// </summary>
    /// <param name="enableScriptingSteps">是否注册脚本步骤。</param>
    /// <param name="optionalPacks">可选模块包。</param>
    /// <returns>运行时实例。</returns>
    public static IActionRuntime CreateRuntime(bool enableScriptingSteps, params IModulePack[] optionalPacks)
    {
        var builder = ModuleRegistryBuilder.CreateWithCore();
        foreach (var pack in optionalPacks)
        {
            builder.AddPackIfAvailable(pack);
        }

        var registry = builder.BuildRegistry();
        if (enableScriptingSteps)
        {
            // Registration comes after BuildRegistry because the module's constructor takes the
            // built registry instance itself.
            registry.Register(new ScriptStepModule(registry));
        }

        return new Core.ActionRuntime(registry);
    }
}
