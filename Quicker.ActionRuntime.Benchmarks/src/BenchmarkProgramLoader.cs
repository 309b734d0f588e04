/*
 * Turns a package file, a program object or a named built-in scenario into a
 * BenchmarkProgramRequest. ResolveFromEnvironment picks the source in priority order: the package
 * path from the environment, then an existing default fixture, then the repeat-compute-200
 * scenario. Package and program requests are tagged Custom, while built-in scenarios carry their
 * own category, description and equivalence keys.
 */
namespace Quicker.ActionRuntime.Benchmarks;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Benchmarks.Models;
using Quicker.ActionRuntime.Integration;

public static class BenchmarkProgramLoader {
    public const string PackageEnvVar = "QUICKER_ACTION_RUNTIME_BENCHMARK_PACKAGE";
    public const string ActionIdEnvVar = "QUICKER_ACTION_RUNTIME_BENCHMARK_ACTION_ID";

    public static BenchmarkProgramRequest ResolveFromEnvironment(string? defaultFixturePath = null) {
        var packagePath = Environment.GetEnvironmentVariable(PackageEnvVar);
        var actionId = Environment.GetEnvironmentVariable(ActionIdEnvVar);

        // An environment path is used even if the file is missing. The action id variable
        // overrides the id for either package source.
        if (!string.IsNullOrWhiteSpace(packagePath)) {
            return FromPackageFile(packagePath.Trim(), actionId);
        }

        // The fixture counts only if it exists on disk, so a missing default falls through to the
        // built-in scenario instead of failing.
        if (!string.IsNullOrWhiteSpace(defaultFixturePath) && File.Exists(defaultFixturePath)) {
            return FromPackageFile(defaultFixturePath, actionId);
        }

        return FromBuiltInScenario("repeat-compute-200");
    }

    public static BenchmarkProgramRequest FromPackageFile(string packagePath, string? actionIdOverride = null) {
        var pkg = ActionExecutionPackageLoader.LoadFromFile(packagePath);
        if (pkg.Program == null) {
            throw new InvalidOperationException($"No program in package: {packagePath}");
        }

        // The override comes first, then the package's own id, then the file name without its
        // extension. For example, benchmarks/foo.json with no ids gives foo.
        var actionId = actionIdOverride ?? pkg.ActionId ?? Path.GetFileNameWithoutExtension(packagePath);
        return new BenchmarkProgramRequest {
            Id = actionId,
            Name = pkg.ActionTitle ?? actionId,
            Category = "Custom",
            Description = $"Loaded from {packagePath}",
            Program = pkg.Program
        };
    }

    public static BenchmarkProgramRequest FromProgram(
        string id,
        XAction program,
        string? name = null,
        IReadOnlyList<string>? equivalenceKeys = null) {
        return new BenchmarkProgramRequest {
            Id = id,
            Name = name ?? id,
            Category = "Custom",
            Program = program,
            EquivalenceKeys = equivalenceKeys
        };
    }

    public static BenchmarkProgramRequest FromBuiltInScenario(string scenarioId) {
        var scenario = BenchmarkScenarios.CreateAll()
            .FirstOrDefault(item => string.Equals(item.Id, scenarioId, StringComparison.OrdinalIgnoreCase));
        if (scenario == null) {
            throw new InvalidOperationException($"Unknown built-in benchmark scenario: {scenarioId}");
        }

        return new BenchmarkProgramRequest {
            Id = scenario.Id,
            Name = scenario.Name,
            Category = scenario.Category,
            Description = scenario.Description,
            Program = scenario.Program,
            EquivalenceKeys = scenario.EquivalenceKeys
        };
    }
}
