/*
 * Passes outputs through named variables. BuildOutputMappings assigns each output key a unique
 * variable name, ReadOutputs fetches values back by that mapping, and NormalizeOutputs reduces the
 * result to a single value when it can.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Quicker.ActionRuntime.Scripting.Internal;

internal static class ScriptStepResultHelper
{
    /// <summary>
    /// No outputs give null, exactly one gives its bare value, and two or more give the dictionary
    /// itself.
    /// </summary>
    internal static object NormalizeOutputs(IReadOnlyDictionary<string, object> outputs)
    {
        return outputs.Count switch
        {
            0 => null,
            1 => outputs.Values.First(),
            _ => outputs,
        };
    }

    internal static Dictionary<string, string> BuildOutputMappings(
        int callId,
        IEnumerable<string> outputKeys,
        string prefix = "__rt_out")
    {
        Dictionary<string, string> mapping = new(System.StringComparer.OrdinalIgnoreCase);
        foreach (var key in outputKeys)
        {
            if (!string.IsNullOrWhiteSpace(key))
            {
                // For example, callId 7 and key "text" map to "__rt_out_7_text". Blank keys are
                // skipped, and for case-only duplicate keys the later key's name wins.
                mapping[key] = $"{prefix}_{callId}_{key}";
            }
        }

        return mapping;
    }

    internal static Dictionary<string, object> ReadOutputs(
        System.Func<string, object> getVariable,
        IReadOnlyDictionary<string, string> outputMappings)
    {
        Dictionary<string, object> outputs = new(System.StringComparer.OrdinalIgnoreCase);
        foreach (var (key, variableName) in outputMappings)
        {
            outputs[key] = getVariable(variableName);
        }

        return outputs;
    }
}
