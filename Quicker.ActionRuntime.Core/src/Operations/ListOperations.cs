/*
 * Converts an arbitrary value into a list of strings and provides ordinal-comparison list
 * operations on such lists. ToStringList normalizes input; the other methods return a new list or
 * an index and leave their arguments unmodified.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Quicker.ActionRuntime.Core.Operations;

public static class ListOperations
{
    public static IList<string> ToStringList(object value)
    {
        // An existing string list is returned as the same instance, not copied.
        if (value is IList<string> strings)
        {
            return strings;
        }

        if (value is IEnumerable<string> enumerableStrings)
        {
            return enumerableStrings.ToList();
        }

        if (value is IList list)
        {
            var items = new List<string>(list.Count);
            foreach (var item in list)
            {
                // Null elements become empty strings, so the result has the same count as the
                // source.
                items.Add(item?.ToString() ?? string.Empty);
            }

            return items;
        }

        // Strings are excluded so a lone string is not split into characters; null and other
        // non-enumerables reach the throw.
        if (value is IEnumerable enumerable && value is not string)
        {
            var items = new List<string>();
            foreach (var item in enumerable)
            {
                items.Add(item?.ToString() ?? string.Empty);
            }

            return items;
        }

        throw new InvalidOperationException("Expected a list value.");
    }

    public static IList<string> Sort(IList<string> items, bool ignoreCase = false)
    {
        var result = items.ToList();
        result.Sort(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        return result;
    }

    public static IList<string> Unique(IList<string> items)
        => items.Distinct(StringComparer.Ordinal).ToList();

    public static IList<string> Slice(IList<string> items, int start, int? count = null)
    {
        // A negative start counts from the end: with 5 items, start -2 becomes 3 and the default
        // count yields the last two items; start -10 clamps to 0.
        if (start < 0)
        {
            start = Math.Max(0, items.Count + start);
        }

        if (start >= items.Count)
        {
            return new List<string>();
        }

        var safeCount = count ?? (items.Count - start);
        // The count is clamped into the remaining length, so a negative count gives an empty list.
        safeCount = Math.Max(0, Math.Min(safeCount, items.Count - start));
        return items.Skip(start).Take(safeCount).ToList();
    }

    public static IList<string> Concat(IList<string> first, IList<string> second)
    {
        var result = new List<string>(first);
        result.AddRange(second);
        return result;
    }

    public static IList<string> Append(IList<string> items, string value)
    {
        var result = items.ToList();
        result.Add(value);
        return result;
    }

    public static int IndexOf(IList<string> items, string value)
    {
        for (var i = 0; i < items.Count; i++)
        {
            if (string.Equals(items[i], value, StringComparison.Ordinal))
            {
                return i;
            }
        }

        return -1;
    }

    public static IList<string> RemoveAt(IList<string> items, int index)
    {
        var result = items.ToList();
        // The check runs on the copy, so an invalid index throws before anything is returned.
        if (index < 0 || index >= result.Count)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        result.RemoveAt(index);
        return result;
    }

    public static IList<string> Reverse(IList<string> items)
        => items.Reverse().ToList();
}
