/*
 * Turns step or package JSON into an indented, compact view of one step for reports. A package is
 * loaded and its first program step serialized. A raw step is parsed directly, and other JSON is
 * searched for either a step carrying a stepRunnerKey or a program's first step. Each of these
 * paths ends in FormatCompactStep, which compacts the input params of the step and its if/else
 * branches and removes null-valued properties. Input that fails to parse as JSON comes back
 * trimmed, and blank input comes back unchanged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quicker.ActionRuntime.Integration.Wire;

/// <summary>
/// Formats wire action <c>inputParams</c> as <c>{ "camelCaseName": ["varKey"] }</c> for compiler probes and reports.
/// Replaces legacy scalar inputs the LLM emits for string variable references.
/// </summary>
public static class WireActionJsonFormatter
{
    /// <summary>
    /// Serializes ActionStep models with camelCase names and leaves out nulls and default values,
    /// so the JSON carries the property names the wire helpers read.
    /// </summary>
    private static readonly JsonSerializer WireStepSerializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver(),
        Formatting = Formatting.Indented,
        NullValueHandling = NullValueHandling.Ignore,
        DefaultValueHandling = DefaultValueHandling.Ignore,
    });

    /// <summary>
    /// Compact Step JSON for compiler report / diagnostics (does not replace stored case or package on disk).
    /// </summary>
    public static string FormatCaseForReport(string? inputJson, string? packageJson)
    {
        // A non-blank case input is returned trimmed, without compaction; the package is formatted
        // only when the input is blank.
        if (!string.IsNullOrWhiteSpace(inputJson))
        {
            return inputJson.Trim();
        }

        return FormatPackageJson(packageJson);
    }

    public static string FormatPackageJson(string? packageJson)
    {
        if (string.IsNullOrWhiteSpace(packageJson))
        {
            // Blank input, null included, is passed straight back.
            return packageJson!;
        }

        try
        {
            // Only a package that loads and has at least one step takes the model path; anything
            // else, including load errors of the two caught types, is formatted as raw JSON below.
            ActionExecutionPackage package = ActionExecutionPackageLoader.LoadFromJson(packageJson);
            System.Collections.Generic.IList<ActionStep>? steps = package.Program?.Steps;
            if (steps != null
                && steps.Count > 0)
            {
                return FormatProgram(package.Program!);
            }
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException)
        {
            // Fall through to generic wire trim for wrapped/partial payloads.
        }

        return FormatForDisplay(packageJson);
    }

    /// <summary>
    /// Raw stepJson flat row (no outer wrapper).
    /// </summary>
    public static string FormatWireStepInput(string? rawStepJson)
    {
        if (string.IsNullOrWhiteSpace(rawStepJson))
        {
            return rawStepJson!;
        }

        try
        {
            return FormatCompactStep(JObject.Parse(rawStepJson));
        }
        catch (JsonReaderException)
        {
            // Text that fails to parse is returned trimmed rather than throwing.
            return rawStepJson.Trim();
        }
    }

    /// <summary>Wire form of the primary step: inputs compacted, null fields removed.</summary>
    public static string FormatForDisplay(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return json!;
        }

        try
        {
            JObject root = JObject.Parse(json);
            JObject? step = ExtractPrimaryStep(root);
            // A JSON object with no recognizable step comes back trimmed but otherwise
            // unformatted.
            if (step == null)
            {
                return json.Trim();
            }

            return FormatCompactStep(step);
        }
        catch (JsonReaderException)
        {
            return json.Trim();
        }
    }

    public static string FormatProgram(XAction program, string? executionId = null)
    {
        // Only the first step is shown; a program without steps gives "{}".
        if (program.Steps is { Count: > 0 })
        {
            JObject step = JObject.FromObject(program.Steps[0], WireStepSerializer);
            return FormatCompactStep(step);
        }

        return "{}";
    }

    private static JObject? ExtractPrimaryStep(JObject root)
    {
        // A top-level stepRunnerKey marks the root itself as a step; otherwise the first element
        // of program.steps is used, and a non-object first element gives null.
        if (WireJsonTokens.GetStepRunnerKey(root) != null)
        {
            return root;
        }

        if (root.Property("program", StringComparison.OrdinalIgnoreCase)?.Value is JObject program)
        {
            JArray? steps = WireJsonTokens.GetSteps(program);
            return steps?.FirstOrDefault() as JObject;
        }

        return null;
    }

    private static string FormatCompactStep(JObject step)
    {
        // Mutates the given object in place before printing it.
        CompactStepObject(step);
        return step.ToString(Formatting.Indented);
    }

    private static void CompactStepObject(JObject step)
    {
        // Top-level input params are compacted directly, while the ifSteps and elseSteps arrays
        // are handed to the recursive compactor.
        InputParamWireCompactor.CompactInputParamsObject(WireJsonTokens.GetInputParams(step));

        InputParamWireCompactor.CompactStepsRecursive(WireJsonTokens.GetBranchSteps(step, "ifSteps"));
        InputParamWireCompactor.CompactStepsRecursive(WireJsonTokens.GetBranchSteps(step, "elseSteps"));
        // Runs after compaction and touches only the step's own properties, not those inside
        // branches.
        StripEmptyStepFields(step);
    }

    /// <summary>Remove null step fields; keep <c>"outputParams": {}</c>.</summary>
    private static void StripEmptyStepFields(JObject step)
    {
        // The list is materialized first because removing properties while enumerating
        // Properties() would invalidate the enumeration.
        foreach (JProperty property in step.Properties().Where(p => p.Value.Type == JTokenType.Null).ToList())
        {
            property.Remove();
        }
    }
}
