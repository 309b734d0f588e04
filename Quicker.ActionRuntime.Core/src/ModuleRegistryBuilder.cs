/*
 * Collects module packs in the order they are added and builds a ModuleRegistry from them,
 * together with a report for each pack. For each pack, Build records its descriptor in
 * ModulePackCatalog and initializes it. An available pack has its modules registered, and an
 * unavailable pack is reported with zero modules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Modules;
using Quicker.ActionRuntime.Core.Modules;

namespace Quicker.ActionRuntime.Core;

public sealed class ModuleRegistryBuilder
{
    private readonly List<IModulePack> _packs = new();

    public static ModuleRegistryBuilder Create() => new();

    public static ModuleRegistryBuilder CreateWithCore() => Create().AddCorePack();

    public ModuleRegistryBuilder AddCorePack()
    {
        return AddPack(CoreModulePack.Instance);
    }

    public ModuleRegistryBuilder AddPack(IModulePack pack)
    {
        ArgumentNullException.ThrowIfNull(pack);
        _packs.Add(pack);
        return this;
    }

    /// <summary>
    /// TryInitialize runs here and again in Build, so a pack added this way is initialized at least
    /// twice.
    /// </summary>
    public ModuleRegistryBuilder AddPackIfAvailable(IModulePack pack)
    {
        ArgumentNullException.ThrowIfNull(pack);
        var initResult = pack.TryInitialize();
        return initResult.Status == ModulePackStatus.Unavailable ? this : AddPack(pack);
    }

    /// <summary>
    /// Discards the report for each pack.
    /// </summary>
    public ModuleRegistry BuildRegistry()
    {
        return Build().Registry;
    }

    /// <summary>
    /// Each call creates a new registry and initializes every pack and creates its modules again.
    /// </summary>
    public ModuleRegistryBuildResult Build()
    {
        var registry = new ModuleRegistry();
        var registrations = new List<ModulePackRegistration>(_packs.Count);

        foreach (var pack in _packs)
        {
            // The descriptor is recorded even when the pack turns out to be unavailable, so the
            // catalog can list packs whose modules are not in the registry.
            ModulePackCatalog.RegisterDescriptor(pack);

            var initResult = pack.TryInitialize();
            if (initResult.Status == ModulePackStatus.Unavailable)
            {
                registrations.Add(new ModulePackRegistration
                {
                    PackId = pack.PackId,
                    DisplayName = pack.DisplayName,
                    Status = initResult.Status,
                    Message = initResult.Message,
                    RegisteredModuleCount = 0
                });
                continue;
            }

            var modules = pack.CreateModules();
            // A step key that is already registered by an earlier pack throws here and aborts the
            // whole Build.
            registry.RegisterRange(modules);
            registrations.Add(new ModulePackRegistration
            {
                PackId = pack.PackId,
                DisplayName = pack.DisplayName,
                Status = initResult.Status,
                Message = initResult.Message,
                RegisteredModuleCount = modules.Count
            });
        }

        return new ModuleRegistryBuildResult
        {
            Registry = registry,
            PackRegistrations = registrations
        };
    }
}

/// <summary>
/// Holds the built registry and one registration entry per added pack, in the order the packs were
/// added.
/// </summary>
public sealed class ModuleRegistryBuildResult
{
    public required ModuleRegistry Registry { get; init; }
    public required IReadOnlyList<ModulePackRegistration> PackRegistrations { get; init; }
}
