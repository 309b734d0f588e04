/*
 * Looks up wire step and program properties by name ignoring case, returning null when the
 * property is missing or its value has another JSON type. Callers pass branch names such as
 * ifSteps and elseSteps.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Quicker.ActionRuntime.Integration.Wire;

/// <summary>Case-insensitive camelCase tokens for LLM-written wire JSON.</summary>
public static class WireJsonTokens
{
    public static JObject? GetInputParams(JObject step) =>
        step.Property("inputParams", StringComparison.OrdinalIgnoreCase)?.Value as JObject;

    public static JArray? GetSteps(JObject program) =>
        program.Property("steps", StringComparison.OrdinalIgnoreCase)?.Value as JArray;

    public static JArray? GetBranchSteps(JObject step, string name) =>
        step.Property(name, StringComparison.OrdinalIgnoreCase)?.Value as JArray;

    public static string? GetStepRunnerKey(JObject step) =>
        step.Property("stepRunnerKey", StringComparison.OrdinalIgnoreCase)?.Value?.Value<string>();
}
