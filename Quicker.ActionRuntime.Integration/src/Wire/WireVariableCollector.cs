/*
 * Works out which variables a single wire step and its nested if/else branches read and write, so
 * a minimal program can declare them. CollectStepRecursive walks the step tree and fills two
 * shared case-insensitive key sets. Any key that is also an output is then removed from the
 * inputs. The result lists inputs first, then outputs flagged IsOutput, each group sorted by key
 * ignoring case.
 */
using Newtonsoft.Json.Linq;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Integration.Wire;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quicker.ActionRuntime.Integration.Wire;

/// <summary>
/// Collects input and output variable declarations required for the minimal compiler probe.
/// </summary>
public static class WireVariableCollector
{
    public static IReadOnlyList<ActionVariable> CollectMinimalProgramVariables(JObject step)
    {
        HashSet<string> inputKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        HashSet<string> outputKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        CollectStepRecursive(step, inputKeys, outputKeys);
        // Example: a step reading "a" and "b" and writing "B" yields input a, then output B; b is
        // not repeated as an input.
        inputKeys.ExceptWith(outputKeys);

        List<ActionVariable> variables = inputKeys
            .OrderBy(key => key, StringComparer.OrdinalIgnoreCase)
            .Select(key => new ActionVariable { Key = key })
            .ToList();

        variables.AddRange(outputKeys
            .OrderBy(key => key, StringComparer.OrdinalIgnoreCase)
            .Select(key => new ActionVariable { Key = key, IsOutput = true }));

        return variables;
    }

    private static void CollectStepRecursive(JObject step, ISet<string> inputs, ISet<string> outputs)
    {
        CollectInputKeys(WireJsonTokens.GetInputParams(step), inputs);
        CollectOutputKeys(step, outputs);

        // Only ifSteps and elseSteps are descended into; other nested arrays are not read.
        CollectNestedSteps(WireJsonTokens.GetBranchSteps(step, "ifSteps"), inputs, outputs);
        CollectNestedSteps(WireJsonTokens.GetBranchSteps(step, "elseSteps"), inputs, outputs);
    }

    private static void CollectNestedSteps(JArray? steps, ISet<string> inputs, ISet<string> outputs)
    {
        if (steps == null)
        {
            return;
        }

        foreach (JToken token in steps)
        {
            // Non-object array elements are skipped.
            if (token is JObject child)
            {
                CollectStepRecursive(child, inputs, outputs);
            }
        }
    }

    private static void CollectOutputKeys(JObject step, ISet<string> keys)
    {
        if (step.Property("outputParams", StringComparison.OrdinalIgnoreCase)?.Value is not JObject outputParams)
        {
            return;
        }

        foreach (JProperty property in outputParams.Properties())
        {
            // A string value is the variable key, and any other value falls back to the property
            // name: {"result": "myVar"} gives myVar, {"result": {}} gives result. A blank string
            // adds nothing.
            string key = property.Value.Type == JTokenType.String ? property.Value.Value<string>()! : property.Name;
            if (!string.IsNullOrWhiteSpace(key))
            {
                keys.Add(key);
            }
        }
    }

    private static void CollectInputKeys(JObject? inputParams, ISet<string> keys)
    {
        if (inputParams == null)
        {
            return;
        }

        foreach (JProperty property in inputParams.Properties())
        {
            // The bind kind picks the path: Var takes the whole value as one key, arrays their
            // first element, objects their varKey or else references in value, File is skipped
            // unless given as array or object, and the rest is scanned as text.
            InputParamWireExpander.WireBindKind kind = InputParamWireExpander.ParseWireParamKey(property.Name).Item2;
            if (kind == InputParamWireExpander.WireBindKind.Var)
            {
                // The value's text is trimmed and added as a single key.
                AddKey(keys, property.Value?.ToString());
                continue;
            }

            // Compact wire form: "name": ["varKey"].
            if (property.Value is JArray compact)
            {
                // Only the first element counts; an empty array adds nothing.
                AddKey(keys, ReadString(compact.FirstOrDefault()));
                continue;
            }

            if (property.Value is JObject meta)
            {
                // Both camel and Pascal spellings are checked because JObject indexers match names
                // case-sensitively.
                string? metaVarKey = ReadString(meta["varKey"] ?? meta["VarKey"]);
                if (!string.IsNullOrWhiteSpace(metaVarKey))
                {
                    // Added as is, without the trimming that AddKey applies.
                    keys.Add(metaVarKey);
                    continue;
                }

                ExpressionVariableReferenceParser.CollectFromText(
                    ReadString(meta["value"] ?? meta["Value"]),
                    keys);
                continue;
            }

            if (kind == InputParamWireExpander.WireBindKind.File)
            {
                continue;
            }

            // Strings are scanned as their raw value, other tokens as their JSON text.
            ExpressionVariableReferenceParser.CollectFromText(
                property.Value?.Type == JTokenType.String ? property.Value.Value<string>() : property.Value?.ToString(),
                keys);
        }
    }

    private static void AddKey(ISet<string> keys, string? key)
    {
        if (!string.IsNullOrWhiteSpace(key))
        {
            keys.Add(key.Trim());
        }
    }

    private static string? ReadString(JToken? token)
    {
        // Strings come back unquoted, other tokens as JSON text, and null stays null.
        if (token is { Type: JTokenType.String })
        {
            return token.Value<string>();
        }

        return token?.ToString();
    }
}
