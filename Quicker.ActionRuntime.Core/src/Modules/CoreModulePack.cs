/*
 * Describes the built-in module pack as one shared instance whose step keys and modules both come
 * from ActionRuntimeModuleCatalog.GetDefaultModules; it needs no package and always initializes as
 * ready.
 */
using System.Collections.Generic;
using System.Linq;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Modules;

namespace Quicker.ActionRuntime.Core.Modules;

/// <summary>
/// Core 模块包：无包安装，始终可用。
/// </summary>
public sealed class CoreModulePack : IModulePack
{
    internal const string PackIdValue = "core";
    internal const string DisplayNameValue = "Core";

    public static readonly CoreModulePack Instance = new CoreModulePack();

    private CoreModulePack()
    {
        // Keys are collected once here, while CreateModules asks the catalog again on every call.
        StepRunnerKeys = ActionRuntimeModuleCatalog.GetDefaultModules()
            .Select(module => module.StepRunnerKey)
            .ToList();
    }

    public string PackId => PackIdValue;

    public string DisplayName => DisplayNameValue;

    /// <summary>
    /// Null here matches the pack needing no package installation.
    /// </summary>
    public string PackageId => null;

    public IReadOnlyList<string> StepRunnerKeys { get; }

    public ModulePackDescriptor ToDescriptor()
    {
        return new ModulePackDescriptor
        {
            PackId = PackId,
            DisplayName = DisplayName,
            PackageId = PackageId,
            StepRunnerKeys = StepRunnerKeys
        };
    }

    public ModulePackInitResult TryInitialize()
    {
        return ModulePackInitResult.Ready();
    }

    public IReadOnlyList<IStepModule> CreateModules()
    {
        return ActionRuntimeModuleCatalog.GetDefaultModules();
    }
}
