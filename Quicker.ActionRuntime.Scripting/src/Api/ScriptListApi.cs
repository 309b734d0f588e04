using Jint.Native;
using Quicker.ActionRuntime.Core.Operations;
using Quicker.ActionRuntime.Scripting.Internal;

namespace Quicker.ActionRuntime.Scripting.Api;

/// <summary>
/// List helpers for script actions.
/// /// </summary>
public sealed class ScriptListApi
{
    private readonly ScriptContextFacade _ctx;

    internal ScriptListApi(ScriptContextFacade ctx)
    {
        _ctx = ctx;
    }

    /// <summary>Return list length。/// </summary>
    public int Length(object? list)
    {
        return ToStringList(list).Count;
    }

    /// <summary>Get one item by index。/// </summary>
    public string At(object? list, int index)
    {
        var items = ToStringList(list);
        if (index < 0 || index >= items.Count)
        {
            throw new ScriptHostException($"List index out of range: {index}");
        }

        return items[index];
    }

    /// <summary>List sort operation。/// </summary>
    public IList<string> Sort(object? list, bool ignoreCase = false)
    {
        return ListOperations.Sort(ToStringList(list), ignoreCase);
    }

    /// <summary>Remove duplicated items。/// </summary>
    public IList<string> Unique(object? list)
    {
        return ListOperations.Unique(ToStringList(list));
    }

    /// <summary>Take a slice from a list。/// </summary>
    public IList<string> Slice(object? list, int start, int? count = null)
    {
        return ListOperations.Slice(ToStringList(list), start, count);
    }

    /// <summary>Concatenate two list values。/// </summary>
    public IList<string> Concat(object? first, object? second)
    {
        return ListOperations.Concat(ToStringList(first), ToStringList(second));
    }

    /// <summary>Append one item to a list。/// </summary>
    public IList<string> Append(object? list, string value)
    {
        return ListOperations.Append(ToStringList(list), value);
    }

    /// <summary>Return index for a value。/// </summary>
    public int IndexOf(object? list, string value)
    {
        return ListOperations.IndexOf(ToStringList(list), value);
    }

    /// <summary>Remove one item by index。/// </summary>
    public IList<string> RemoveAt(object? list, int index)
    {
        try
        {
            return ListOperations.RemoveAt(ToStringList(list), index);
        }
        catch (ArgumentOutOfRangeException)
        {
            throw new ScriptHostException($"List index out of range: {index}");
        }
    }

    /// <summary>Return a reversed list。/// </summary>
    public IList<string> Reverse(object? list)
    {
        return ListOperations.Reverse(ToStringList(list));
    }

    /// <summary>Use Quicker-style string process action name for each item。/// </summary>
    public string ForEachProcess(object? list, string method)
    {
        return ScriptFlowHelper.ProcessEachItem(list, method);
    }

    /// <summary>Join list items with separator。/// </summary>
    public string Join(object? list, string separator = ",")
    {
        return _ctx.Text.Join(list, separator) ?? string.Empty;
    }

    /// <summary>Map each item using a callback。Callback receives (item, index)。/// </summary>
    public IList<string> Map(object? list, JsValue mapper)
    {
        var items = new List<string>();
        var index = 0;
        foreach (var item in ScriptFlowHelper.ToEnumerable(list))
        {
            var result = _ctx.InvokeCallback(mapper, item, index);
            items.Add(result?.ToString() ?? string.Empty);
            index++;
        }

        return items;
    }

    /// <summary>Filter items with a predicate (where / filter)。Callback receives (item, index) and returns bool。/// </summary>
    public IList<string> Filter(object? list, JsValue predicate)
    {
        var items = new List<string>();
        var index = 0;
        foreach (var item in ScriptFlowHelper.ToEnumerable(list))
        {
            var include = _ctx.InvokePredicate(predicate, item, index);
            if (include)
            {
                items.Add(item?.ToString() ?? string.Empty);
            }
            index++;
        }

        return items;
    }

    private static IList<string> ToStringList(object? value)
    {
        return ScriptListHelper.ToStringList(value);
    }
}
