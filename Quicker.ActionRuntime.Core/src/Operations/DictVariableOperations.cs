/*
 * Carries out dictionary actions on an untyped input. ParseOperation maps a text key to a
 * DictOperationKind, and Execute sends the request to one private handler per kind. Every handler
 * except query-string parsing first needs TryAsDictionary to view the input as an
 * IDictionary<string, object>; a non-generic dictionary is copied, so edits made to it never reach
 * the caller's object. Handlers hand back any payload through BuildValueResult, and an
 * InvalidDataException from parsing becomes a failed result. IgnoreCase is applied through linear
 * scans in GetValue, SetValue and Remove, whatever comparer the dictionary itself has.
 */
using System.Text;
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

public static class DictVariableOperations
{
    /// <summary>
    /// One process-wide lock shared by every SetValue call on every dictionary; reads, removals and
    /// clears do not take it.
    /// </summary>
    private static readonly object DictSetValueLock = new();

    public static DictOperationKind ParseOperation(string operationKey)
    {
        // Null becomes empty and surrounding spaces are dropped, so " get " is Get. Matching is
        // case-sensitive, so "Get" and null both give Unsupported.
        var key = (operationKey ?? string.Empty).Trim();
        return key switch
        {
            "get" => DictOperationKind.Get,
            "set" => DictOperationKind.Set,
            "setOriginValue" => DictOperationKind.SetOriginValue,
            "remove" => DictOperationKind.Remove,
            "clear" => DictOperationKind.Clear,
            "keyList" => DictOperationKind.KeyList,
            "valueList" => DictOperationKind.ValueList,
            "reverse" => DictOperationKind.Reverse,
            "queryStringToDict" => DictOperationKind.QueryStringToDict,
            "dictToQueryString" => DictOperationKind.DictToQueryString,
            "dictToQueryStringNoEncode" => DictOperationKind.DictToQueryStringNoEncode,
            _ => DictOperationKind.Unsupported
        };
    }

    public static DictOperationResult Execute(DictOperationRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Rejected before the input is looked at; the message shows "(empty)" when the key is
        // null.
        if (request.Operation == DictOperationKind.Unsupported)
        {
            return DictOperationResult.Fail($"不支持的词典操作类型，请升级Quicker版本：{request.OperationKey ?? "(empty)"}");
        }

        // Query-string parsing reads request.QueryString and needs no input dictionary, so it runs
        // before the dictionary check that would otherwise fail it.
        if (request.Operation == DictOperationKind.QueryStringToDict)
        {
            try
            {
                return ExecuteQueryStringToDict(request);
            }
            catch (InvalidDataException ex)
            {
                return DictOperationResult.Fail(ex.Message);
            }
        }

        if (!TryAsDictionary(request.Dict, request.IgnoreCase, out var dict))
        {
            return DictOperationResult.Fail("输入的数据不是词典。");
        }

        // Only InvalidDataException becomes a failed result; other exceptions reach the caller,
        // such as the ArgumentException that Reverse raises on duplicate value texts.
        try
        {
            return request.Operation switch
            {
                DictOperationKind.Get => ExecuteGet(dict, request),
                DictOperationKind.Set => ExecuteSet(dict, request, useOriginValue: false),
                DictOperationKind.SetOriginValue => ExecuteSet(dict, request, useOriginValue: true),
                DictOperationKind.Remove => ExecuteRemove(dict, request),
                DictOperationKind.Clear => ExecuteClear(dict),
                DictOperationKind.KeyList => ExecuteKeyList(dict, request),
                DictOperationKind.ValueList => ExecuteValueList(dict, request),
                DictOperationKind.Reverse => ExecuteReverse(dict, request),
                DictOperationKind.DictToQueryString => ExecuteDictToQueryString(dict, request, encode: true),
                DictOperationKind.DictToQueryStringNoEncode => ExecuteDictToQueryString(dict, request, encode: false),
                _ => DictOperationResult.Fail($"不支持的词典操作类型，请升级Quicker版本：{request.OperationKey ?? "(empty)"}")
            };
        }
        catch (InvalidDataException ex)
        {
            return DictOperationResult.Fail(ex.Message);
        }
    }

    /// <summary>
    /// Splits on '&amp;', then at the first '=' of each part, and unescapes both sides. For
    /// example, "?a=1&amp;b=x%3Dy&amp;c" gives a="1", b="x=y" and c="", and "a=b=c" keeps "b=c" as
    /// the value. The result is always case-sensitive, a repeated key keeps its last value, and '+'
    /// is not turned into a space.
    /// </summary>
    public static Dictionary<string, object> ParseQueryString(string? queryString)
    {
        if (string.IsNullOrEmpty(queryString))
        {
            return new Dictionary<string, object>(StringComparer.Ordinal);
        }

        // Only one leading '?' is dropped, so "?" alone ends up empty and returns an empty
        // dictionary.
        if (queryString.StartsWith('?'))
        {
            queryString = queryString[1..];
        }

        if (queryString.Length == 0)
        {
            return new Dictionary<string, object>(StringComparer.Ordinal);
        }

        var pairs = queryString.Split('&');
        // Text with no '&' and no '=', such as "abc", is rejected, while "a&b" passes and yields
        // two keys with empty values.
        if (pairs.Length == 1 && !pairs[0].Contains('='))
        {
            throw new InvalidDataException("不是合法的查询字符串。");
        }

        var result = new Dictionary<string, object>(StringComparer.Ordinal);
        foreach (var pair in pairs)
        {
            // Skips the empty parts produced by "&&" or by a trailing '&'.
            if (pair.Length == 0)
            {
                continue;
            }

            var idx = pair.IndexOf('=');
            if (idx < 0)
            {
                result[Uri.UnescapeDataString(pair)] = string.Empty;
                continue;
            }

            var key = Uri.UnescapeDataString(pair[..idx]);
            var value = Uri.UnescapeDataString(pair[(idx + 1)..]);
            result[key] = value;
        }

        return result;
    }

    /// <summary>
    /// Joins pairs in the dictionary's enumeration order and always writes '=', so a null value
    /// gives "key=". With escaping, {a: "x y", b: null} becomes "a=x%20y&amp;b=", which
    /// ParseQueryString reads back as a="x y", b="". Without escaping, any '&amp;' or '=' inside a
    /// key or value is written unchanged.
    /// </summary>
    public static string ToQueryString(IDictionary<string, object> dict, bool encodeKey, bool encodeValue)
    {
        var builder = new StringBuilder();
        var count = 0;
        foreach (var pair in dict)
        {
            if (count > 0)
            {
                builder.Append('&');
            }

            builder.Append(encodeKey ? Uri.EscapeDataString(pair.Key) : pair.Key);
            builder.Append('=');

            var valueText = pair.Value?.ToString() ?? string.Empty;
            builder.Append(encodeValue ? Uri.EscapeDataString(valueText) : valueText);

            count++;
        }

        return builder.ToString();
    }

    private static DictOperationResult ExecuteGet(IDictionary<string, object> dict, DictOperationRequest request)
    {
        var key = request.Key ?? string.Empty;
        var (found, value) = GetValue(dict, key, request.IgnoreCase);
        // A missing key fails, unless ReturnEmptyIfKeyNotExist is set; then it succeeds with a
        // null value.
        if (!found)
        {
            if (request.ReturnEmptyIfKeyNotExist)
            {
                return BuildValueResult(request, null);
            }

            return DictOperationResult.Fail($"键 {key} 不存在。");
        }

        return BuildValueResult(request, value);
    }

    private static DictOperationResult ExecuteSet(IDictionary<string, object> dict, DictOperationRequest request, bool useOriginValue)
    {
        var key = request.Key ?? string.Empty;
        // SetOriginValue stores the object as given, null included; Set stores its ToString()
        // text, and stores null as an empty string.
        var value = useOriginValue ? request.Value : request.Value?.ToString() ?? string.Empty;
        SetValue(dict, key, value, request.IgnoreCase);
        return DictOperationResult.Ok();
    }

    private static DictOperationResult ExecuteRemove(IDictionary<string, object> dict, DictOperationRequest request)
    {
        // A key that is not present is not an error; the result is Ok either way.
        Remove(dict, request.Key ?? string.Empty, request.IgnoreCase);
        return DictOperationResult.Ok();
    }

    private static DictOperationResult ExecuteClear(IDictionary<string, object> dict)
    {
        dict.Clear();
        return DictOperationResult.Ok();
    }

    private static DictOperationResult ExecuteKeyList(IDictionary<string, object> dict, DictOperationRequest request)
    {
        // ToList takes a snapshot, so later edits to the dictionary leave the returned list
        // unchanged.
        return BuildValueResult(request, dict.Keys.ToList());
    }

    private static DictOperationResult ExecuteValueList(IDictionary<string, object> dict, DictOperationRequest request)
    {
        // Values are turned into text; a null value stays null in the list rather than becoming
        // empty.
        return BuildValueResult(request, dict.Values.Select(x => x?.ToString()).ToList());
    }

    private static DictOperationResult ExecuteReverse(IDictionary<string, object> dict, DictOperationRequest request)
    {
        // Each value's text becomes a key that points to the old key, and null values go under "".
        // The new dictionary compares keys case-sensitively, and two values with the same text
        // make ToDictionary throw ArgumentException.
        var reversed = dict.ToDictionary(
            pair => pair.Value?.ToString() ?? string.Empty,
            pair => pair.Key as object);
        return BuildValueResult(request, reversed);
    }

    private static DictOperationResult ExecuteQueryStringToDict(DictOperationRequest request)
    {
        var parsed = ParseQueryString(request.QueryString ?? string.Empty);
        return BuildValueResult(request, parsed);
    }

    private static DictOperationResult ExecuteDictToQueryString(IDictionary<string, object> dict, DictOperationRequest request, bool encode)
    {
        var result = ToQueryString(dict, encodeKey: encode, encodeValue: encode);
        return BuildValueResult(request, result);
    }

    /// <summary>
    /// With IncludeValue off, every handler returns a bare Ok and no data. Otherwise the payload
    /// sits under "value" in a map that accepts the key in any case.
    /// </summary>
    private static DictOperationResult BuildValueResult(DictOperationRequest request, object? value)
    {
        if (!request.IncludeValue)
        {
            return DictOperationResult.Ok();
        }

        return DictOperationResult.Ok(new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
        {
            ["value"] = value
        });
    }

    /// <summary>
    /// With ignoreCase, entries are scanned in enumeration order and the first case-insensitive
    /// match wins, whatever the dictionary's comparer. Without it, the dictionary's own TryGetValue
    /// decides, so its comparer applies.
    /// </summary>
    private static (bool Found, object? Value) GetValue(IDictionary<string, object> dict, string key, bool ignoreCase)
    {
        if (ignoreCase)
        {
            foreach (var pair in dict)
            {
                if (pair.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    return (true, pair.Value);
                }
            }

            return (false, null);
        }

        if (!dict.TryGetValue(key, out var value))
        {
            return (false, null);
        }

        return (true, value);
    }

    private static void SetValue(IDictionary<string, object> dict, string key, object? value, bool ignoreCase)
    {
        lock (DictSetValueLock)
        {
            // An existing key that matches case-insensitively is overwritten under its stored
            // spelling, so setting "name" when "Name" exists updates "Name" instead of adding a
            // second entry. The loop returns right after the write, so enumeration never continues
            // past the change.
            if (ignoreCase)
            {
                foreach (var pair in dict)
                {
                    if (!pair.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }
                    
                    dict[pair.Key] = value!;
                    return;
                }
                
                // With no match, the key is added in the caller's spelling.
                dict[key] = value!;
                return;
            }

            dict[key] = value!;
        }
    }

    private static void Remove(IDictionary<string, object> dict, string key, bool ignoreCase)
    {
        if (ignoreCase)
        {
            // Finds the matching key first and removes it after the loop, so the dictionary is not
            // changed during enumeration; only the first match is removed.
            string? keyToRemove = null;
            foreach (var pair in dict)
            {
                if (pair.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    keyToRemove = pair.Key;
                    break;
                }
            }

            if (keyToRemove is not null)
            {
                dict.Remove(keyToRemove);
            }

            return;
        }

        dict.Remove(key);
    }

    /// <summary>
    /// Generic string-keyed dictionaries with object values are used as they are, so changes write
    /// through to the caller's object.
    /// </summary>
    private static bool TryAsDictionary(object? value, bool ignoreCase, out IDictionary<string, object> dict)
    {
        dict = null!;
        if (value is null)
        {
            return false;
        }

        if (value is IDictionary<string, object?> objectDict)
        {
            dict = objectDict;
            return true;
        }

        if (value is IDictionary<string, object> legacyObjectDict)
        {
            dict = new LegacyObjectDictionaryAdapter(legacyObjectDict);
            return true;
        }

        // Any other non-generic dictionary, such as a Hashtable or a Dictionary<string, string>,
        // is copied into a new Dictionary<string, object>. Entries whose key is not a string are
        // dropped, so a Dictionary<int, object> becomes empty. With ignoreCase, keys that differ
        // only in case collapse into the last one.
        if (value is not System.Collections.IDictionary raw)
        {
            return false;
        }

        var materialized = new Dictionary<string, object>(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        foreach (System.Collections.DictionaryEntry entry in raw)
        {
            if (entry.Key is string key)
            {
                materialized[key] = entry.Value;
            }
        }

        dict = materialized;
        return true;
    }

    private sealed class LegacyObjectDictionaryAdapter : IDictionary<string, object>
    {
        private readonly IDictionary<string, object> _inner;

        public LegacyObjectDictionaryAdapter(IDictionary<string, object> inner)
        {
            _inner = inner;
        }

        public object this[string key]
        {
            get => _inner[key];
            set => _inner[key] = value;
        }

        public ICollection<string> Keys => _inner.Keys;

        public ICollection<object> Values => _inner.Values.Cast<object>().ToList();

        public int Count => _inner.Count;

        public bool IsReadOnly => _inner.IsReadOnly;

        public void Add(string key, object value)
        {
            _inner.Add(key, value);
        }

        public void Add(KeyValuePair<string, object> item)
        {
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            _inner.Clear();
        }

        public bool Contains(KeyValuePair<string, object> item)
        {
            return TryGetValue(item.Key, out var value) && Equals(value, item.Value);
        }

        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
        {
            foreach (var pair in this)
            {
                array[arrayIndex++] = pair;
            }
        }

        public bool ContainsKey(string key)
        {
            return _inner.ContainsKey(key);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return _inner
                .Select(pair => new KeyValuePair<string, object>(pair.Key, pair.Value))
                .GetEnumerator();
        }

        public bool Remove(string key)
        {
            return _inner.Remove(key);
        }

        public bool Remove(KeyValuePair<string, object> item)
        {
            return Contains(item) && Remove(item.Key);
        }

        public bool TryGetValue(string key, out object value)
        {
            if (_inner.TryGetValue(key, out var innerValue))
            {
                value = innerValue;
                return true;
            }

            value = null!;
            return false;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
