/*
 * A module pack bundles step modules that are registered together, e.g. the core pack or a pack
 * that needs an installed package. A registry builder asks each pack to initialize, skips packs
 * that report Unavailable, and records one registration per pack.
 */
namespace Quicker.ActionRuntime.Abstractions.Modules;

/// <summary>
/// A set of step modules registered together.
/// </summary>
public interface IModulePack
{
    string PackId { get; }

    string DisplayName { get; }

    /// <summary>Package the pack needs installed; null when it needs none.</summary>
    string? PackageId { get; }

    IReadOnlyList<string> StepRunnerKeys { get; }

    ModulePackDescriptor ToDescriptor();

    ModulePackInitResult TryInitialize();

    IReadOnlyList<IStepModule> CreateModules();
}

/// <summary>
/// Catalog entry describing a pack and the step keys it provides.
/// </summary>
public sealed class ModulePackDescriptor
{
    public string PackId { get; init; } = "";

    public string DisplayName { get; init; } = "";

    public string? PackageId { get; init; }

    public IReadOnlyList<string> StepRunnerKeys { get; init; } = Array.Empty<string>();
}

public enum ModulePackStatus
{
    Ready,
    Unavailable,
}

/// <summary>
/// Result of <see cref="IModulePack.TryInitialize"/>.
/// </summary>
public sealed class ModulePackInitResult
{
    public ModulePackStatus Status { get; init; }

    public string? Message { get; init; }

    public static ModulePackInitResult Ready() => new() { Status = ModulePackStatus.Ready };
}

/// <summary>
/// What a registry build did with one pack.
/// </summary>
public sealed class ModulePackRegistration
{
    public string PackId { get; init; } = "";

    public string DisplayName { get; init; } = "";

    public ModulePackStatus Status { get; init; }

    public string? Message { get; init; }

    public int RegisteredModuleCount { get; init; }
}
