/*
 * Recursively converts a Newtonsoft JToken tree into plain CLR values: null, strings, booleans,
 * numbers, dates, lists and dictionaries.
 */
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Quicker.ActionRuntime.Core;

internal static class RuntimeJsonHelper
{
    internal static object ConvertToken(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Null:
                return null;
            case JTokenType.Comment:
            case JTokenType.String:
            case JTokenType.Uri:
                // Comments and URIs are returned as strings, the same as JSON strings.
                return token.ToObject<string>();
            case JTokenType.Boolean:
                return token.ToObject<bool>();
            case JTokenType.Integer:
                // Every JSON integer becomes a long and every float a double, whatever their size
                // in the source.
                return token.ToObject<long>();
            case JTokenType.Float:
                return token.ToObject<double>();
            case JTokenType.Date:
                return token.ToObject<DateTime>();
            case JTokenType.TimeSpan:
                return token.ToObject<TimeSpan>();
            case JTokenType.Array:
                // Arrays become List<object> with each element converted recursively.
                return token.Children().Select(ConvertToken).ToList();
            case JTokenType.Object:
                // Objects become dictionaries with case-insensitive keys. DistinctBy keeps the
                // first of any names that differ only in case, so {"a":1,"A":2} gives {"a":1} and
                // ToDictionary never sees duplicate keys.
                return token.Children<JProperty>()
                    .DistinctBy(property => property.Name, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(
                        property => property.Name,
                        property => ConvertToken(property.Value),
                        StringComparer.OrdinalIgnoreCase);
            // Any other token type is returned as compact JSON text.
            default:
                return token.ToString(Formatting.None);
        }
    }
}
