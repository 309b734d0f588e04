/*
 * Picks which variable keys to compare when checking that runs agree, falling back from
 * caller-supplied keys to output variables to every keyed variable.
 */
namespace Quicker.ActionRuntime.Benchmarks;

using System.Collections.Generic;
using System.Linq;
using Quicker.ActionRuntime.Abstractions.Models;

internal static class BenchmarkEquivalenceKeys {
    internal static IReadOnlyList<string> Resolve(XAction program, IReadOnlyList<string>? explicitKeys) {
        if (explicitKeys != null && explicitKeys.Count > 0) {
            return explicitKeys;
        }

        var outputKeys = program.Variables
            .Where(variable => variable.IsOutput && !string.IsNullOrWhiteSpace(variable.Key))
            .Select(variable => variable.Key!)
            .ToArray();

        // The result can be empty when no variable has a non-blank key, and null keys are dropped
        // by the whitespace check.
        if (outputKeys.Length > 0) {
            return outputKeys;
        }

        return program.Variables
            .Where(variable => !string.IsNullOrWhiteSpace(variable.Key))
            .Select(variable => variable.Key!)
            .ToArray();
    }
}
