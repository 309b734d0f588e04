/*
 * Returns the same default registry as ActionRuntimeModuleCatalog.CreateDefaultRegistry, built
 * fresh on each call.
 */
using Quicker.ActionRuntime.Abstractions;

namespace Quicker.ActionRuntime.Core;

internal static class DefaultModuleRegistry
{
    /// <summary>
    /// 零反射默认注册器（核心模块集）。
    /// </summary>
    internal static ModuleRegistry Create()
    {
        return ActionRuntimeModuleCatalog.CreateDefaultRegistry();
    }
}
