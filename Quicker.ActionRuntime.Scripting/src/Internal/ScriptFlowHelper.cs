/*
 * Turns script inputs into item sequences, and runs a string-processing method over each item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Scripting.Internal;

internal static class ScriptFlowHelper
{
    internal static IEnumerable<object> ToEnumerable(object input)
    {
        if (input == null)
        {
            return Array.Empty<object>();
        }

        if (input is string str)
        {
            // Strings split on CR, LF and commas; each entry is trimmed and empty ones are
            // dropped, e.g. "a, b\r\n\r\nc" gives a, b, c.
            return str.Split(new[] { '\r', '\n', ',' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        }

        if (input is IEnumerable enumerable and not string)
        {
            List<object> items = new();
            foreach (var item in enumerable)
            {
                items.Add(item);
            }

            return items;
        }

        // Any value that is neither null, a string nor enumerable is rejected here.
        throw new ScriptHostException("Expected an enumerable value.");
    }

    /// <summary>
    /// Every item is processed but only the last output is returned, so empty input gives an empty
    /// string. Null items are processed as empty strings.
    /// </summary>
    internal static string ProcessEachItem(object input, string method)
    {
        string lastOutput = string.Empty;
        var normalizedMethod = method.ToUpperInvariant();
        foreach (var item in ToEnumerable(input))
        {
            lastOutput = StringProcessOperations.Process(item?.ToString() ?? string.Empty, normalizedMethod);
        }

        return lastOutput;
    }
}
