/*
 * Turns a script-supplied options value into a case-insensitive input map. Null options, or
 * options the converter maps to null, add nothing. Otherwise each option overwrites any existing
 * entry, so keys that differ only in case collapse into the last one.
 */
using System;
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Scripting.Internal;

internal static class ScriptApiOptions
{
    internal static void Apply(IDictionary<string, object> inputs, object options)
    {
        if (options == null)
        {
            return;
        }

        var optionMap = ScriptValueConverter.ToParameterDictionary(options);
        if (optionMap == null)
        {
            return;
        }

        foreach (var (key, value) in optionMap)
        {
            inputs[key] = value;
        }
    }

    internal static Dictionary<string, object> CreateInputs(object options)
    {
        var inputs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        Apply(inputs, options);
        return inputs;
    }
}
