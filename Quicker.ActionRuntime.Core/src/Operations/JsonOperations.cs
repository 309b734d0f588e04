/*
 * Extracts values from JSON by JSONPath with Newtonsoft.Json and turns the selected tokens into
 * plain .NET values. Extract and ExtractMany parse the input once through ParseRootToken, then try
 * SelectToken for one match and, when that throws, as it does for several matches, fall back to
 * SelectTokens and return a list. ConvertToken recursively produces null, strings, bools, longs,
 * doubles, dates, lists and case-insensitive dictionaries.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

public static class JsonOperations
{
    public static object? Extract(object? data, string path, bool dateAsString = false)
    {
        return Extract(new JsonExtractRequest
        {
            Data = data,
            Path = path,
            DateAsString = dateAsString
        });
    }

    public static object? Extract(JsonExtractRequest request)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(request.Path);

        var token = ParseRootToken(request.Data, request.DateAsString);

        try
        {
            var single = token.SelectToken(request.Path);
            // A path with no match yields an empty string, so null comes back only for an actual
            // JSON null.
            return single is null ? string.Empty : ConvertToken(single);
        }
        catch
        {
            var tokens = token.SelectTokens(request.Path);
            return tokens.Select(ConvertToken).ToList();
        }
    }

    public static Dictionary<string, object?> ExtractMany(object? data, IReadOnlyList<string> paths, bool dateAsString = false)
    {
        return ExtractMany(new JsonExtractManyRequest
        {
            Data = data,
            Paths = paths,
            DateAsString = dateAsString
        });
    }

    public static Dictionary<string, object?> ExtractMany(JsonExtractManyRequest request)
    {
        var token = ParseRootToken(request.Data, request.DateAsString);

        var dict = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        foreach (var path in request.Paths)
        {
            // Blank paths are skipped; paths differing only in case write to the same entry, so
            // the later one wins.
            if (string.IsNullOrWhiteSpace(path))
                continue;
            try
            {
                var single = token.SelectToken(path);
                dict[path] = single is null ? string.Empty : ConvertToken(single);
            }
            catch
            {
                var tokens = token.SelectTokens(path);
                dict[path] = tokens.Select(ConvertToken).ToList();
            }
        }
        return dict;
    }

    private static JToken ParseRootToken(object? rawData, bool dateAsString)
    {
        if (rawData is null)
            throw new InvalidDataException("JSON输入内容为空。");

        // An already parsed token is used as is, so dateAsString has no effect for it; any other
        // input is parsed from its ToString text.
        if (rawData is JToken ready)
            return ready;

        var json = rawData.ToString() ?? string.Empty;
        if (json.Length == 0)
            throw new InvalidDataException("JSON输入内容为空。");

        if (dateAsString)
        {
            // With date parsing off, ISO date text stays a string token, so ConvertToken returns a
            // string rather than a DateTime; a literal JSON null falls back to a null token.
            var settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
            return JsonConvert.DeserializeObject<JToken>(json, settings) ?? JValue.CreateNull();
        }

        return JToken.Parse(json);
    }

    /// <summary>
    /// For objects, properties whose names differ only in case keep the first, so {"a":1,"A":2}
    /// becomes {a:1}. Token types not listed fall back to compact JSON text.
    /// </summary>
    public static object? ConvertToken(JToken token)
    {
        return token.Type switch
        {
            JTokenType.Null => null,
            JTokenType.Comment or JTokenType.String or JTokenType.Uri => token.ToObject<string>(),
            JTokenType.Boolean => token.ToObject<bool>(),
            JTokenType.Integer => token.ToObject<long>(),
            JTokenType.Float => token.ToObject<double>(),
            JTokenType.Date => token.ToObject<DateTime>(),
            JTokenType.TimeSpan => token.ToObject<TimeSpan>(),
            JTokenType.Array => token.Children().Select(ConvertToken).ToList(),
            JTokenType.Object => token.Children<JProperty>().DistinctBy(property => property.Name, StringComparer.OrdinalIgnoreCase).ToDictionary(property => property.Name, property => ConvertToken(property.Value), StringComparer.OrdinalIgnoreCase),
            _ => token.ToString(Formatting.None)
        };
    }
}
