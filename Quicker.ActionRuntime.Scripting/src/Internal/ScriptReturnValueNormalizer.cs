/*
 * Converts a returned value into a case-insensitive name-to-value dictionary, or returns null when
 * the value carries no named values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Quicker.ActionRuntime.Scripting.Internal;

/// <summary>
/// Normalizes script return values (dictionaries, objects with public properties) to CLR dictionaries.
/// </summary>
internal static class ScriptReturnValueNormalizer
{
    internal static Dictionary<string, object> TryNormalize(object returnValue)
    {
        if (returnValue == null)
        {
            return null;
        }

        // The read-only check comes first because Dictionary implements both interfaces. Copying
        // throws ArgumentException if two keys differ only in case, e.g. "Name" and "name".
        if (returnValue is IReadOnlyDictionary<string, object> readOnly)
        {
            return new Dictionary<string, object>(readOnly, StringComparer.OrdinalIgnoreCase);
        }

        if (returnValue is IDictionary<string, object> dictionary)
        {
            return new Dictionary<string, object>(dictionary, StringComparer.OrdinalIgnoreCase);
        }

        if (returnValue is IDictionary legacyDictionary)
        {
            // Only string keys are kept, and case-insensitive duplicates overwrite earlier ones. A
            // dictionary with no string keys yields null.
            Dictionary<string, object> values = new(StringComparer.OrdinalIgnoreCase);
            foreach (DictionaryEntry entry in legacyDictionary)
            {
                if (entry.Key is string key)
                {
                    values[key] = entry.Value;
                }
            }

            return values.Count > 0 ? values : null;
        }

        var runtimeType = returnValue.GetType();
        // Scalars and strings have no named values to expose, so they yield null rather than a map
        // of their properties.
        if (runtimeType.IsPrimitive || returnValue is string || returnValue is decimal or DateTime or DateTimeOffset)
        {
            return null;
        }

        var properties = runtimeType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
        if (properties.Length == 0)
        {
            return null;
        }

        Dictionary<string, object> result = new(StringComparer.OrdinalIgnoreCase);
        foreach (var property in properties)
        {
            // Indexers need arguments and are skipped, so a type whose only public property is an
            // indexer yields null. A getter that throws propagates out of this method.
            if (property.GetIndexParameters().Length == 0)
            {
                result[property.Name] = property.GetValue(returnValue);
            }
        }

        return result.Count > 0 ? result : null;
    }
}
