using Jint.Native;
using Quicker.ActionRuntime.Core.Operations;
using Quicker.ActionRuntime.Scripting.Internal;

namespace Quicker.ActionRuntime.Scripting.Api;

/// <summary>
/// Flow control helpers for script actions.
/// /// </summary>
public sealed class ScriptFlowApi
{
    private readonly ScriptContextFacade _ctx;

    internal ScriptFlowApi(ScriptContextFacade ctx)
    {
        _ctx = ctx;
    }

    /// <summary>Coerce a generic value into list items。/// </summary>
    public IEnumerable<object?> CoerceItems(object? input)
    {
        return _ctx.CoerceItems(input);
    }

    /// <summary>Run an action for each item in a list。/// </summary>
    public void Each(object items, JsValue action)
    {
        var index = 0;
        foreach (var item in ScriptFlowHelper.ToEnumerable(items))
        {
            _ctx.InvokeCallback(action, item, index);
            index++;
        }
    }

    /// <summary>Run an action a fixed number of times。/// </summary>
    public void Times(int count, JsValue action)
    {
        if (count <= 0)
        {
            return;
        }

        for (var i = 0; i < count; i++)
        {
            _ctx.InvokeCallback(action, i);
        }
    }

    /// <summary>Run a delay for a fixed number of times。/// </summary>
    public void TimesDelay(int count, int delayMs)
    {
        if (count <= 0 || delayMs <= 0)
        {
            return;
        }

        for (var i = 0; i < count; i++)
        {
            _ctx.Delay(delayMs);
        }
    }

    /// <summary>Assign each item to the output variable (and optionally the item variable) and return the last one.</summary>
    public string EachAssignLast(object items, string outputVar, string? itemVar = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(outputVar);

        var last = string.Empty;
        foreach (var item in ScriptFlowHelper.ToEnumerable(items))
        {
            last = item?.ToString() ?? string.Empty;
            if (!string.IsNullOrWhiteSpace(itemVar))
            {
                _ctx.Vars[itemVar] = item;
            }

            _ctx.Vars[outputVar] = last;
        }

        return last;
    }

    /// <summary>Repeat a notification a fixed number of times。/// </summary>
    public void TimesNotify(int count, string message)
    {
        if (count <= 0)
        {
            return;
        }

        for (var i = 0; i < count; i++)
        {
            _ctx.Notify(message);
        }
    }

    /// <summary>Assign a value to a variable a fixed number of times.</summary>
    public void TimesAssign(int count, string outputVar, object? value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(outputVar);

        if (count <= 0)
        {
            return;
        }

        for (var i = 0; i < count; i++)
        {
            _ctx.Vars[outputVar] = value;
        }
    }

    /// <summary>Add a delta to a numeric variable a fixed number of times.</summary>
    public void TimesAdd(int count, string outputVar, double delta)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(outputVar);

        if (count <= 0)
        {
            return;
        }

        _ctx.Vars.TryGetValue(outputVar, out var current);
        var total = Convert.ToDouble(current ?? 0);
        for (var i = 0; i < count; i++)
        {
            total += delta;
            _ctx.Vars[outputVar] = total;
        }
    }

    /// <summary>Multiply a numeric variable by a factor a fixed number of times.</summary>
    public void TimesMultiply(int count, string outputVar, double factor)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(outputVar);

        if (count <= 0)
        {
            return;
        }

        _ctx.Vars.TryGetValue(outputVar, out var current);
        var total = Convert.ToDouble(current ?? 0);
        for (var i = 0; i < count; i++)
        {
            total *= factor;
            _ctx.Vars[outputVar] = total;
        }
    }

    /// <summary>Process each item by action name, assigning each result to the output variable, and return the last result.</summary>
    public string EachProcessInput(object input, string method, string outputVar, string? itemVar = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(outputVar);

        var last = string.Empty;
        var processMethod = method.ToUpperInvariant();
        foreach (var item in ScriptFlowHelper.ToEnumerable(input))
        {
            if (!string.IsNullOrWhiteSpace(itemVar))
            {
                _ctx.Vars[itemVar] = item;
            }

            var text = item?.ToString() ?? string.Empty;
            last = StringProcessOperations.Process(text, processMethod, null);
            _ctx.Vars[outputVar] = last;
        }

        return last;
    }

    /// <summary>Run one action when the condition holds, otherwise the optional else action.</summary>
    public object? When(bool condition, JsValue thenAction, JsValue elseAction = null)
    {
        if (condition)
        {
            return _ctx.InvokeCallback(thenAction);
        }

        if (elseAction is not null && elseAction != JsValue.Undefined && elseAction != JsValue.Null)
        {
            return _ctx.InvokeCallback(elseAction);
        }

        return null;
    }
}
