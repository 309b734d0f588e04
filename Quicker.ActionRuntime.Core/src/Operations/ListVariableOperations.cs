/*
 * Turns an action's list request into an operation on a list of strings and returns a success or
 * failure result holding named outputs. ParseOperation maps a text key to an operation kind, and
 * Execute coerces the input to a List<string>, resolves negative positions, dispatches to one
 * handler and turns index and regex errors into failure results. Handlers that mutate work in
 * place on that list and report only emptiness and length, while sorts, slices and filters build a
 * new list that can be returned as "value". Every handler ends in AppendTailOutputs, so the
 * "isEmpty" and "length" flags behave the same for all operations.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Quicker.ActionRuntime.Core.Operations;

public static class ListVariableOperations
{
    /// <summary>
    /// Operation keys for the file-based sorts, matched by ParseOperation exactly as written.
    /// </summary>
    public const string SortFileSizeAsc = "FileSizeAsc";
    public const string SortFileSizeDesc = "FileSizeDesc";
    public const string SortCreationTimeAsc = "CreationTimeAsc";
    public const string SortCreationTimeDesc = "CreationTimeDesc";
    public const string SortLastAccessTimeAsc = "LastAccessTimeAsc";
    public const string SortLastAccessTimeDesc = "LastAccessTimeDesc";
    public const string SortLastWriteTimeAsc = "LastWriteTimeAsc";
    public const string SortLastWriteTimeDesc = "LastWriteTimeDesc";

    /// <summary>
    /// Trims the key and compares it case-sensitively, so "Append" or a null key both map to
    /// Unsupported.
    /// </summary>
    public static ListOperationKind ParseOperation(string operationKey)
    {
        return (operationKey ?? string.Empty).Trim() switch
        {
            "none" => ListOperationKind.None,
            "getAt" => ListOperationKind.GetAt,
            "append" => ListOperationKind.Append,
            "insertAt" => ListOperationKind.InsertAt,
            "setAt" => ListOperationKind.SetAt,
            "remove" => ListOperationKind.Remove,
            "removeAllByValue" => ListOperationKind.RemoveAllByValue,
            "removeAt" => ListOperationKind.RemoveAt,
            "removeByMatch" => ListOperationKind.RemoveByMatch,
            "removeByNotMatch" => ListOperationKind.RemoveByNotMatch,
            "clear" => ListOperationKind.Clear,
            "sortAsc" => ListOperationKind.SortAsc,
            "sortDesc" => ListOperationKind.SortDesc,
            "sortAscNature" => ListOperationKind.SortAscNature,
            SortFileSizeAsc => ListOperationKind.SortByFileSizeAsc,
            SortFileSizeDesc => ListOperationKind.SortByFileSizeDesc,
            SortCreationTimeDesc => ListOperationKind.SortByCreationTimeDesc,
            SortCreationTimeAsc => ListOperationKind.SortByCreationTimeAsc,
            SortLastAccessTimeDesc => ListOperationKind.SortByLastAccessTimeDesc,
            SortLastAccessTimeAsc => ListOperationKind.SortByLastAccessTimeAsc,
            SortLastWriteTimeDesc => ListOperationKind.SortByLastWriteTimeDesc,
            SortLastWriteTimeAsc => ListOperationKind.SortByLastWriteTimeAsc,
            "reverse" => ListOperationKind.Reverse,
            "sub" => ListOperationKind.Sub,
            "concat" => ListOperationKind.Concat,
            "distinct" => ListOperationKind.Distinct,
            "indexOf" => ListOperationKind.IndexOf,
            "filterByRegex" => ListOperationKind.FilterByRegex,
            "filterByDefault" => ListOperationKind.FilterByDefault,
            "filterByContains" => ListOperationKind.FilterByContains,
            "filterByStarts" => ListOperationKind.FilterByStarts,
            "filterByEnds" => ListOperationKind.FilterByEnds,
            _ => ListOperationKind.Unsupported,
        };
    }

    /// <summary>
    /// Execute reports bad input as a failed result rather than an exception, except for a null
    /// request and for any error other than an out-of-range index or a bad regex pattern.
    /// </summary>
    public static ListOperationResult Execute(ListOperationRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (request.Operation == ListOperationKind.Unsupported)
        {
            return ListOperationResult.Fail("不支持的列表操作类型，请升级Quicker版本：" + (request.OperationKey ?? "(empty)"));
        }

        // When the input already is a List<string>, the same instance is used, so in-place
        // operations change the caller's list.
        if (!TryAsMutableList(request.List, out var list))
        {
            return ListOperationResult.Fail("输入的数据不是列表。");
        }

        // A negative position counts from the end: with 5 items, -1 becomes 4 and -2 becomes 3. A
        // value still below zero, such as -7 on 5 items, is left for the handler to reject.
        var pos = request.Pos;
        if (pos < 0)
        {
            pos = list.Count - (-pos);
        }

        // Indexer, Insert and RemoveAt calls throw ArgumentOutOfRangeException for bad positions,
        // and new Regex throws RegexParseException for bad patterns; both are caught below.
        try
        {
            return request.Operation switch
            {
                ListOperationKind.None => BuildTailOutputs(list, request),
                ListOperationKind.GetAt => ExecuteGetAt(list, pos, request),
                ListOperationKind.Append => ExecuteAppend(list, request),
                ListOperationKind.InsertAt => ExecuteInsertAt(list, pos, request),
                ListOperationKind.SetAt => ExecuteSetAt(list, pos, request),
                ListOperationKind.Remove => ExecuteRemove(list, request),
                ListOperationKind.RemoveAllByValue => ExecuteRemoveAllByValue(list, request),
                ListOperationKind.RemoveAt => ExecuteRemoveAt(list, pos, request),
                ListOperationKind.RemoveByMatch => ExecuteRemoveByMatch(list, request, true),
                ListOperationKind.RemoveByNotMatch => ExecuteRemoveByMatch(list, request, false),
                ListOperationKind.Clear => ExecuteClear(list, request),
                ListOperationKind.SortAsc => ExecuteSort(list, request, ascending: true, natural: false),
                ListOperationKind.SortDesc => ExecuteSort(list, request, ascending: false, natural: false),
                ListOperationKind.SortAscNature => ExecuteSort(list, request, ascending: true, natural: true),
                ListOperationKind.SortByFileSizeAsc => ExecuteFileSort(list, request, ListOperationKind.SortByFileSizeAsc),
                ListOperationKind.SortByFileSizeDesc => ExecuteFileSort(list, request, ListOperationKind.SortByFileSizeDesc),
                ListOperationKind.SortByCreationTimeAsc => ExecuteFileSort(list, request, ListOperationKind.SortByCreationTimeAsc),
                ListOperationKind.SortByCreationTimeDesc => ExecuteFileSort(list, request, ListOperationKind.SortByCreationTimeDesc),
                ListOperationKind.SortByLastAccessTimeAsc => ExecuteFileSort(list, request, ListOperationKind.SortByLastAccessTimeAsc),
                ListOperationKind.SortByLastAccessTimeDesc => ExecuteFileSort(list, request, ListOperationKind.SortByLastAccessTimeDesc),
                ListOperationKind.SortByLastWriteTimeAsc => ExecuteFileSort(list, request, ListOperationKind.SortByLastWriteTimeAsc),
                ListOperationKind.SortByLastWriteTimeDesc => ExecuteFileSort(list, request, ListOperationKind.SortByLastWriteTimeDesc),
                ListOperationKind.Reverse => ExecuteReverse(list, request),
                ListOperationKind.Sub => ExecuteSub(list, pos, request),
                ListOperationKind.Concat => ExecuteConcat(list, request),
                ListOperationKind.Distinct => ExecuteDistinct(list, request),
                ListOperationKind.IndexOf => ExecuteIndexOf(list, request),
                ListOperationKind.FilterByRegex => ExecuteFilterByRegex(list, request),
                ListOperationKind.FilterByDefault => ExecuteFilterByDefault(list, request),
                ListOperationKind.FilterByContains => ExecuteFilterByContains(list, request),
                ListOperationKind.FilterByStarts => ExecuteFilterByStarts(list, request),
                ListOperationKind.FilterByEnds => ExecuteFilterByEnds(list, request),
                _ => ListOperationResult.Fail("不支持的列表操作类型，请升级Quicker版本：" + (request.OperationKey ?? "(empty)")),
            };
        }
        catch (ArgumentOutOfRangeException ex)
        {
            return ListOperationResult.Fail(ex.Message);
        }
        catch (RegexParseException ex)
        {
            return ListOperationResult.Fail(ex.Message);
        }
    }

    /// <summary>
    /// Returns a new list and never reorders the given one; an unknown sort kind returns an
    /// unchanged copy.
    /// </summary>
    public static List<string> SortFiles(IList<string> files, ListOperationKind sortKind)
    {
        // Zero or one path needs no file lookups, so a copy is returned straight away.
        if (files.Count <= 1)
        {
            return files.ToList();
        }

        // OrderBy is stable, so paths with equal keys, such as several missing files, keep their
        // original relative order.
        return sortKind switch
        {
            ListOperationKind.SortByFileSizeAsc => files.OrderBy(GetFileSize).ToList(),
            ListOperationKind.SortByFileSizeDesc => files.OrderByDescending(GetFileSize).ToList(),
            ListOperationKind.SortByCreationTimeAsc => files.OrderBy(GetFileCreationTime).ToList(),
            ListOperationKind.SortByCreationTimeDesc => files.OrderByDescending(GetFileCreationTime).ToList(),
            ListOperationKind.SortByLastAccessTimeAsc => files.OrderBy(GetFileLastAccessTime).ToList(),
            ListOperationKind.SortByLastAccessTimeDesc => files.OrderByDescending(GetFileLastAccessTime).ToList(),
            ListOperationKind.SortByLastWriteTimeAsc => files.OrderBy(GetFileLastWriteTime).ToList(),
            ListOperationKind.SortByLastWriteTimeDesc => files.OrderByDescending(GetFileLastWriteTime).ToList(),
            _ => files.ToList(),
        };
    }

    /// <summary>
    /// Natural ordering compares runs of digits as numbers, so "file2" sorts before "file10".
    /// </summary>
    public static List<string> OrderByLogical(IList<string> items, bool ascending = true)
    {
        var result = items.ToList();
        // Descending swaps the arguments rather than negating the result, which also moves empty
        // strings from the end to the front.
        result.Sort(ascending
            ? LogicalStringComparer.Compare
            : (left, right) => LogicalStringComparer.Compare(right, left));
        return result;
    }

    /// <summary>
    /// Keeps items containing every space-separated keyword, ignoring case; an empty or all-space
    /// pattern returns a copy of the whole list.
    /// </summary>
    public static List<string> FilterStringListDefault(IList<string> list, string pattern, bool orderByScore)
    {
        if (string.IsNullOrEmpty(pattern))
        {
            return list.ToList();
        }

        // Repeated spaces produce no empty keywords, so "a  b" yields exactly ["a", "b"].
        var patterns = pattern.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (patterns.Length == 0)
        {
            return list.ToList();
        }

        if (!orderByScore)
        {
            return list.Where(item => AllPatternsMatch(item, patterns)).ToList();
        }

        // With scoring, non-matching items score 0 and are dropped, and the sort is stable, so
        // equal scores keep list order.
        return list
            .Select(item => new { Item = item, Score = ComputeMatchScore(item, patterns) })
            .Where(entry => entry.Score > 0)
            .OrderByDescending(entry => entry.Score)
            .Select(entry => entry.Item)
            .ToList();
    }

    /// <summary>
    /// The indexer runs only when "value" is requested, so a bad position fails only in that case.
    /// </summary>
    private static ListOperationResult ExecuteGetAt(List<string> list, int pos, ListOperationRequest request)
    {
        var outputs = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        if (request.IncludeValue)
        {
            outputs["value"] = list[pos];
        }

        AppendTailOutputs(outputs, list, request);
        return ListOperationResult.Ok(outputs);
    }

    /// <summary>
    /// A null item is stored as an empty string, as in the other item-based handlers.
    /// </summary>
    private static ListOperationResult ExecuteAppend(List<string> list, ListOperationRequest request)
    {
        list.Add(request.Item ?? string.Empty);
        return BuildTailOutputs(list, request);
    }

    /// <summary>
    /// Position Count appends at the end, while -1 resolves to Count - 1 and inserts before the
    /// last item.
    /// </summary>
    private static ListOperationResult ExecuteInsertAt(List<string> list, int pos, ListOperationRequest request)
    {
        list.Insert(pos, request.Item ?? string.Empty);
        return BuildTailOutputs(list, request);
    }

    private static ListOperationResult ExecuteSetAt(List<string> list, int pos, ListOperationRequest request)
    {
        list[pos] = request.Item ?? string.Empty;
        return BuildTailOutputs(list, request);
    }

    /// <summary>
    /// Removes only the first equal item, and does nothing when none is found.
    /// </summary>
    private static ListOperationResult ExecuteRemove(List<string> list, ListOperationRequest request)
    {
        list.Remove(request.Item ?? string.Empty);
        return BuildTailOutputs(list, request);
    }

    /// <summary>
    /// Removes every item that equals the value exactly, comparing case-sensitively.
    /// </summary>
    private static ListOperationResult ExecuteRemoveAllByValue(List<string> list, ListOperationRequest request)
    {
        var item = request.Item ?? string.Empty;
        list.RemoveAll(entry => string.Equals(entry, item, StringComparison.Ordinal));
        return BuildTailOutputs(list, request);
    }

    /// <summary>
    /// Execute has already shifted negative positions, so the second branch runs only for a
    /// position that stays negative there, and RemoveAt then throws.
    /// </summary>
    private static ListOperationResult ExecuteRemoveAt(List<string> list, int pos, ListOperationRequest request)
    {
        if (pos >= 0)
        {
            list.RemoveAt(pos);
        }
        else
        {
            list.RemoveAt(pos);
        }

        return BuildTailOutputs(list, request);
    }

    /// <summary>
    /// match true removes items the pattern matches; false keeps only matching items.
    /// </summary>
    private static ListOperationResult ExecuteRemoveByMatch(List<string> list, ListOperationRequest request, bool match)
    {
        var pattern = request.Pattern;
        if (string.IsNullOrEmpty(pattern))
        {
            return ListOperationResult.Fail("移除列表元素：正则表达式为空！");
        }

        // The pattern is compiled once before RemoveAll, so an invalid pattern fails before any
        // item is removed.
        var regex = new Regex(pattern);
        if (match)
        {
            list.RemoveAll(entry => regex.IsMatch(entry));
        }
        else
        {
            list.RemoveAll(entry => !regex.IsMatch(entry));
        }

        return BuildTailOutputs(list, request);
    }

    private static ListOperationResult ExecuteClear(List<string> list, ListOperationRequest request)
    {
        list.Clear();
        return BuildTailOutputs(list, request);
    }

    /// <summary>
    /// Sorting builds a new list and leaves the input order untouched, unlike Reverse.
    /// </summary>
    private static ListOperationResult ExecuteSort(List<string> list, ListOperationRequest request, bool ascending, bool natural)
    {
        // The plain sorts use the default culture-aware string comparer, while the natural sort
        // uses the logical comparer.
        var sorted = natural
            ? OrderByLogical(list, ascending)
            : ascending
                ? list.OrderBy(item => item).ToList()
                : list.OrderByDescending(item => item).ToList();

        var outputs = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        if (request.IncludeValue)
        {
            outputs["value"] = sorted;
        }

        AppendTailOutputs(outputs, sorted, request);
        return ListOperationResult.Ok(outputs);
    }

    /// <summary>
    /// File sorts read attributes from disk for each path at call time.
    /// </summary>
    private static ListOperationResult ExecuteFileSort(List<string> list, ListOperationRequest request, ListOperationKind sortKind)
    {
        var sorted = SortFiles(list, sortKind);
        var outputs = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        if (request.IncludeValue)
        {
            outputs["value"] = sorted;
        }

        AppendTailOutputs(outputs, sorted, request);
        return ListOperationResult.Ok(outputs);
    }

    /// <summary>
    /// Reverses in place, and the reordered list is seen only through the caller's own instance.
    /// </summary>
    private static ListOperationResult ExecuteReverse(List<string> list, ListOperationRequest request)
    {
        list.Reverse();
        return BuildTailOutputs(list, request);
    }

    /// <summary>
    /// Skip with a position past the end yields an empty list, and Take with a zero or negative
    /// Length also yields an empty list, so slices never throw. For example, position 1 and Length
    /// 2 on [a,b,c,d] give [b,c].
    /// </summary>
    private static ListOperationResult ExecuteSub(List<string> list, int pos, ListOperationRequest request)
    {
        var result = list.Skip(pos).Take(request.Length).ToList();
        return BuildValueResult(result, request);
    }

    /// <summary>
    /// The second input accepts the same shapes as the first, but a value that is not a list fails
    /// the whole operation.
    /// </summary>
    private static ListOperationResult ExecuteConcat(List<string> list, ListOperationRequest request)
    {
        var right = TryAsList(request.List2);
        if (right == null)
        {
            return ListOperationResult.Fail("输入的数据不是列表。");
        }

        return BuildValueResult(ListOperations.Concat(list, right), request);
    }

    /// <summary>
    /// Keeps the first occurrence of each value, compared case-sensitively, in original order.
    /// </summary>
    private static ListOperationResult ExecuteDistinct(List<string> list, ListOperationRequest request)
    {
        return BuildValueResult(list.Distinct().ToList(), request);
    }

    private static ListOperationResult ExecuteIndexOf(List<string> list, ListOperationRequest request)
    {
        var outputs = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        if (request.IncludeIndex)
        {
            // Exact, case-sensitive match on the first occurrence; -1 when absent.
            outputs["index"] = list.IndexOf(request.Item ?? string.Empty);
        }

        AppendTailOutputs(outputs, list, request);
        return ListOperationResult.Ok(outputs);
    }

    /// <summary>
    /// Unlike the keyword filters, an empty pattern is an error here rather than a pass-through.
    /// </summary>
    private static ListOperationResult ExecuteFilterByRegex(List<string> list, ListOperationRequest request)
    {
        var pattern = request.Pattern;
        if (string.IsNullOrEmpty(pattern))
        {
            return ListOperationResult.Fail("正则表达式为空！");
        }

        var regex = new Regex(pattern);
        var result = list.Where(entry => regex.IsMatch(entry)).ToList();
        return BuildFilterResult(list, result, request);
    }

    private static ListOperationResult ExecuteFilterByDefault(List<string> list, ListOperationRequest request)
    {
        var filter = request.Item ?? string.Empty;
        // An empty filter keeps every item without splitting into keywords.
        var result = string.IsNullOrEmpty(filter)
            ? list.ToList()
            : FilterStringListDefault(list, filter, request.OrderByScore);

        return BuildFilterResult(list, result, request);
    }

    /// <summary>
    /// Case-insensitive substring test; an empty filter matches every item.
    /// </summary>
    private static ListOperationResult ExecuteFilterByContains(List<string> list, ListOperationRequest request)
    {
        var filter = request.Item ?? string.Empty;
        var result = list.Where(entry => entry.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        return BuildFilterResult(list, result, request);
    }

    /// <summary>
    /// Case-insensitive prefix test; an empty filter matches every item.
    /// </summary>
    private static ListOperationResult ExecuteFilterByStarts(List<string> list, ListOperationRequest request)
    {
        var filter = request.Item ?? string.Empty;
        var result = list.Where(entry => entry.StartsWith(filter, StringComparison.OrdinalIgnoreCase)).ToList();
        return BuildFilterResult(list, result, request);
    }

    private static ListOperationResult ExecuteFilterByEnds(List<string> list, ListOperationRequest request)
    {
        var filter = request.Item ?? string.Empty;
        var result = list.Where(entry => entry.EndsWith(filter, StringComparison.OrdinalIgnoreCase)).ToList();
        return BuildFilterResult(list, result, request);
    }

    /// <summary>
    /// "length" and "isEmpty" describe the filtered list, not the source.
    /// </summary>
    private static ListOperationResult BuildFilterResult(IList<string> source, IList<string> result, ListOperationRequest request)
    {
        var outputs = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        if (request.IncludeValue)
        {
            outputs["value"] = result.ToList();
        }

        if (request.IncludeFilterOutItems)
        {
            // Except yields distinct values, so a removed value repeated in the source appears
            // once, and any value kept by the filter is excluded entirely.
            outputs["filterOutItems"] = source.Except(result).ToList();
        }

        AppendTailOutputs(outputs, result, request);
        return ListOperationResult.Ok(outputs);
    }

    /// <summary>
    /// Shared by slice, concat and distinct, which return a new list and leave the input unchanged.
    /// </summary>
    private static ListOperationResult BuildValueResult(IList<string> result, ListOperationRequest request)
    {
        var outputs = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        if (request.IncludeValue)
        {
            outputs["value"] = result.ToList();
        }

        AppendTailOutputs(outputs, result, request);
        return ListOperationResult.Ok(outputs);
    }

    /// <summary>
    /// Used by operations whose only outputs are the emptiness and length of the list after the
    /// change.
    /// </summary>
    private static ListOperationResult BuildTailOutputs(List<string> list, ListOperationRequest request)
    {
        return ListOperationResult.Ok(AppendTailOutputs(new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase), list, request));
    }

    /// <summary>
    /// Writes only the flags the request asks for, into the given dictionary, and returns that same
    /// dictionary for chaining.
    /// </summary>
    private static Dictionary<string, object?> AppendTailOutputs(Dictionary<string, object?> outputs, IList<string> list, ListOperationRequest request)
    {
        if (request.IncludeIsEmpty)
        {
            outputs["isEmpty"] = list.Count == 0;
        }

        if (request.IncludeLength)
        {
            outputs["length"] = list.Count;
        }

        return outputs;
    }

    /// <summary>
    /// Produces a List&lt;string&gt; that the handlers can change.
    /// </summary>
    private static bool TryAsMutableList(object? value, out List<string> list)
    {
        switch (value)
        {
            // Only an exact List<string> is shared; any other shape is copied, so changes do not
            // reach the caller's object.
            case List<string> exactList:
                list = exactList;
                return true;
            default:
                var materialized = TryAsList(value);
                if (materialized == null)
                {
                    list = null!;
                    return false;
                }

                // An array or other IList<string> is copied into a new List<string>, because its
                // size may be fixed.
                list = materialized as List<string> ?? materialized.ToList();
                return true;
        }
    }

    /// <summary>
    /// Accepts string lists, string sequences and untyped collections, converting each element with
    /// ToString and null elements to empty strings; anything else returns null.
    /// </summary>
    private static IList<string>? TryAsList(object? value)
    {
        if (value is IList<string> stringList)
        {
            return stringList;
        }

        if (value is IEnumerable<string> stringEnumerable)
        {
            return stringEnumerable.ToList();
        }

        if (value is System.Collections.IList rawList)
        {
            var result = new List<string>(rawList.Count);
            foreach (var item in rawList)
            {
                result.Add(item?.ToString() ?? string.Empty);
            }

            return result;
        }

        // A lone string is excluded, so it is rejected rather than being split into characters.
        if (value is System.Collections.IEnumerable rawEnumerable and not string)
        {
            var result = new List<string>();
            foreach (var item in rawEnumerable)
            {
                result.Add(item?.ToString() ?? string.Empty);
            }

            return result;
        }

        return null;
    }

    /// <summary>
    /// Returns true for an empty keyword array, because All holds over no elements.
    /// </summary>
    private static bool AllPatternsMatch(string text, string[] patterns)
    {
        return patterns.All(pattern => text.Contains(pattern, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Adds, for each keyword, the distance from its first match to the end of the text, so earlier
    /// and more matches score higher. For "report.txt" (length 10) with ["rep","txt"], "rep" at 0
    /// adds 10 and "txt" at 7 adds 3, giving 13.
    /// </summary>
    private static int ComputeMatchScore(string text, string[] patterns)
    {
        if (!AllPatternsMatch(text, patterns))
        {
            return 0;
        }

        var score = 0;
        foreach (var pattern in patterns)
        {
            var idx = text.IndexOf(pattern, StringComparison.OrdinalIgnoreCase);
            if (idx >= 0)
            {
                // Math.Max keeps each term at least 1, so a full match always scores above 0.
                score += Math.Max(1, text.Length - idx);
            }
        }

        return score;
    }

    /// <summary>
    /// A missing path takes int.MaxValue as its size, so it sorts after files smaller than that in
    /// ascending order.
    /// </summary>
    private static long GetFileSize(string path) => File.Exists(path) ? new FileInfo(path).Length : int.MaxValue;

    /// <summary>
    /// Missing paths take DateTime.MaxValue, placing them last in ascending order and first in
    /// descending order; the same holds for the two date helpers below.
    /// </summary>
    private static DateTime GetFileCreationTime(string path) => File.Exists(path) ? new FileInfo(path).CreationTime : DateTime.MaxValue;

    private static DateTime GetFileLastAccessTime(string path) => File.Exists(path) ? new FileInfo(path).LastAccessTime : DateTime.MaxValue;

    private static DateTime GetFileLastWriteTime(string path) => File.Exists(path) ? new FileInfo(path).LastWriteTime : DateTime.MaxValue;

    /// <summary>
    /// Wraps the Windows shell function StrCmpLogicalW, which compares digit runs by numeric value
    /// and ignores case.
    /// </summary>
    private static class LogicalStringComparer
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int StrCmpLogicalW(string left, string right);

        public static int Compare(string? left, string? right)
        {
            // Null or empty strings rank after non-empty ones, so an ascending natural sort puts
            // blanks at the end.
            if (string.IsNullOrEmpty(left) && !string.IsNullOrEmpty(right))
            {
                return 1;
            }

            if (string.IsNullOrEmpty(right) && !string.IsNullOrEmpty(left))
            {
                return -1;
            }

            // Reached when both or neither string is empty; its sign gives the order.
            return StrCmpLogicalW(left!, right!);
        }
    }
}
