/*
 * Keeps a process-wide catalog, created lazily, that maps pack ids to descriptors and maps step
 * runner keys to the id of the pack that listed them. Both maps ignore case. Every public entry
 * point first calls EnsureCoreRegistered, so the "core" pack, built from the default module
 * catalog, is present before any lookup or other registration. Registering a descriptor replaces
 * any descriptor with the same id, and each listed key is reassigned to the newest pack that lists
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Modules;

namespace Quicker.ActionRuntime.Core;

public static class ModulePackCatalog
{
    private static readonly Lazy<CatalogState> State = new(static () => new CatalogState());

    public static IReadOnlyCollection<Abstractions.Modules.ModulePackDescriptor> KnownPacks
    {
        get
        {
            EnsureCoreRegistered();
            // Returns a snapshot list, so later registrations do not change a collection that was
            // already returned.
            return State.Value.DescriptorsByPackId.Values.ToList();
        }
    }

    public static void RegisterDescriptor(IModulePack pack)
    {
        ArgumentNullException.ThrowIfNull(pack);
        var descriptor = new Abstractions.Modules.ModulePackDescriptor
        {
            PackId = pack.PackId,
            DisplayName = pack.DisplayName,
            PackageId = pack.PackageId,
            StepRunnerKeys = pack.StepRunnerKeys?.ToList() ?? []
        };
        RegisterDescriptor(descriptor);
    }

    public static void RegisterDescriptor(Abstractions.Modules.ModulePackDescriptor descriptor)
    {
        ArgumentNullException.ThrowIfNull(descriptor);
        // Core goes in first, so a later pack that lists a core key takes that key over, and a
        // pack registered with the id "core" replaces the core descriptor.
        EnsureCoreRegistered();

        if (string.IsNullOrWhiteSpace(descriptor.PackId))
        {
            throw new ArgumentException("PackId is required.", nameof(descriptor));
        }

        RegisterDescriptorInternal(descriptor);
    }

    public static Abstractions.Modules.ModulePackDescriptor? TryGetPack(string? packId)
    {
        EnsureCoreRegistered();
        if (string.IsNullOrWhiteSpace(packId))
        {
            return null;
        }

        return State.Value.DescriptorsByPackId.TryGetValue(packId, out var descriptor) ? descriptor : null;
    }

    public static string? TryGetPackIdForStep(string? stepRunnerKey)
    {
        EnsureCoreRegistered();
        if (string.IsNullOrWhiteSpace(stepRunnerKey))
        {
            return null;
        }

        return State.Value.PackIdByStepKey.TryGetValue(stepRunnerKey, out var packId) ? packId : null;
    }

    public static Abstractions.Modules.ModulePackDescriptor? TryGetPackForStep(string? stepRunnerKey)
    {
        var packId = TryGetPackIdForStep(stepRunnerKey);
        // Two lookups. A step key that no pack lists gives null without reaching TryGetPack.
        return packId == null ? null : TryGetPack(packId);
    }

    private static void EnsureCoreRegistered()
    {
        var state = State.Value;
        if (state.CoreRegistered)
        {
            return;
        }

        // RegisterDescriptorInternal does not call EnsureCoreRegistered, so building the core pack
        // here cannot recurse.
        RegisterDescriptorInternal(new Abstractions.Modules.ModulePackDescriptor
        {
            PackId = "core",
            DisplayName = "Core",
            PackageId = null,
            StepRunnerKeys = [.. ActionRuntimeModuleCatalog.GetDefaultModules().Select(static m => m.StepRunnerKey)]
        });

        state.CoreRegistered = true;
    }

    private static void RegisterDescriptorInternal(Abstractions.Modules.ModulePackDescriptor descriptor)
    {
        var state = State.Value;
        state.DescriptorsByPackId[descriptor.PackId] = descriptor;

        // Null keys are treated as empty, and blank keys are skipped. For example, if core lists
        // "x" and pack "extra" later lists "X", TryGetPackIdForStep("x") returns "extra". Keys
        // dropped from a replaced descriptor keep their old mapping.
        foreach (var stepKey in descriptor.StepRunnerKeys ?? Array.Empty<string>())
        {
            if (string.IsNullOrWhiteSpace(stepKey))
            {
                continue;
            }

            state.PackIdByStepKey[stepKey] = descriptor.PackId;
        }
    }

    private sealed class CatalogState
    {
        public bool CoreRegistered { get; set; }
        public Dictionary<string, Abstractions.Modules.ModulePackDescriptor> DescriptorsByPackId { get; } =
            new(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> PackIdByStepKey { get; } = new(StringComparer.OrdinalIgnoreCase);
    }
}
