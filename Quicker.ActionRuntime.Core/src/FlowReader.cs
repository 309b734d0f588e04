/*
 * Provides two thin adapters over one RuntimeContext. FlowReader handles flow control:
 * interruptible delays, break and continue flags, stopping the action, counted and item loops, and
 * sub-program calls. ExprReader handles variable assignment and expression evaluation with typed
 * results. Each adapter keeps the scope it was built with, and RuntimeContext creates a fresh pair
 * for every scope, so flags and assignments land on that scope. Repeat checks
 * LoopControlHelper.ShouldExitLoop each time the consumer resumes it, so a loop body must set its
 * flags before it asks for the next value.
 */
#nullable enable
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Flow;
using Quicker.ActionRuntime.Abstractions.Operations.Expr;
using Quicker.ActionRuntime.Core.Modules.Flow;
using Quicker.ActionRuntime.Core.Routing;
using static Quicker.ActionRuntime.Core.Compilation.CompiledSubProgramSupport;

namespace Quicker.ActionRuntime.Core;

internal sealed class FlowReader : IFlowReader
{
    /// <summary>
    /// Set once by the constructor and used by every member without a null check.
    /// </summary>
    private RuntimeContext? _context;

    public FlowReader(RuntimeContext context)
    {
        _context = context;
    }
    /// <summary>
    /// Waits in slices of at most 20 ms and polls the stop flag between slices, so a stop ends the
    /// wait early. For example, delayMs = 50 sleeps 20, 20 and 20 ms until TickCount64 passes the
    /// end time, which can overshoot by up to one slice.
    /// </summary>
    public void DelayMs(int delayMs)
    {
        if (delayMs <= 0)
        {
            return;
        }

        var endTime = Environment.TickCount64 + delayMs;
        while (endTime > Environment.TickCount64)
        {
            if (_context!.IsShouldStopAction())
            {
                // A stop that is not an abort stop only ends the wait, and the caller then sees it
                // through IsShouldStopAction. An abort stop is rethrown as ActionStopException.
                if (!ActionStopException.IsAbortStop(_context!.StopFlag))
                {
                    break;
                }

                _context!.AsRuntime().ThrowIfAbortStop();
                return;
            }

            System.Threading.Thread.Sleep(Math.Min(20, delayMs));
        }
    }

    public void Break()
    {
        _context!.SetBreakFlag();
    }

    public void Continue()
    {
        _context!.SetContinueFlag();
    }

    /// <summary>
    /// Shows ShowMessage only when it is not blank, as an error if ReturnError is set and as
    /// information otherwise.
    /// </summary>
    public void Stop(StopActionOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        if (!string.IsNullOrWhiteSpace(options.ShowMessage))
        {
            if (options.ReturnError)
            {
                _context!.HostServices.ShowError(options.ShowMessage);
            }
            else
            {
                _context!.HostServices.ShowInformation(options.ShowMessage);
            }
        }

        // Return value and error are recorded before the stop, because context.Stop throws for
        // abort flags and would skip these assignments.
        _context!.ReturnResult = options.ReturnValue;
        _context!.ReturnError = options.ReturnError;
        // Any casing of "forcestop" selects ForceStop. Every other method, including null, uses
        // the default stop.
        if (string.Equals(options.Method, "forcestop", StringComparison.OrdinalIgnoreCase))
        {
            _context!.Stop(ActionStopFlag.ForceStop, "停止整个动作");
            return;
        }

        _context!.Stop(ActionStopFlag.StopActionDefault, "停止动作（默认）");
    }

    /// <summary>
    /// Yields count indices offset by start, with -1 meaning endless and any lower count yielding
    /// nothing. For example, count = 3, start = 1, delayMs = 100 yields 1, 2 and 3, with a 100 ms
    /// wait after 1 and 2 only.
    /// </summary>
    public IEnumerable<long> Repeat(long count, long start = 0, int delayMs = 0)
    {
        if (count < -1)
        {
            yield break;
        }

        for (long i = 0; i < count || count == -1; i++)
        {
            yield return i + start;
            // Runs when the consumer asks for the next value, after its body has handled the value
            // just yielded.
            if (LoopControlHelper.ShouldExitLoop(_context!))
            {
                yield break;
            }

            // Skips the wait after the last index. For an endless loop (count = -1) it always
            // waits.
            if (i < count - 1 || count < 0)
            {
                if (delayMs > 0)
                {
                    DelayMs(delayMs);
                }
            }
        }
    }

    public IEnumerable<object?> Each(string[] items)
    {
        foreach (var item in items)
        {
            yield return item;
        }
    }

    /// <summary>
    /// Conversion of arbitrary input into a sequence is left to EachStepModule.ToEnumerable.
    /// </summary>
    public IEnumerable<object?> Each(object? input)
    {
        return EachStepModule.ToEnumerable(input).Cast<object?>();
    }

    public void CallSub(string name, Dictionary<string, object?>? inputs = null, IReadOnlyList<string>? outs = null, Dictionary<string, string>? outputMap = null)
    {
        // A non-null error becomes a stop on this scope, which throws when its flag is an abort
        // stop.
        var error = TryExecute(_context!, name, inputs, outs, outputMap);
        if (error != null)
        {
            _context!.Stop(error.StopFlag, error.Message);
        }
    }
}

internal sealed class ExprReader : IExprReader
{
    private RuntimeContext? _context;

    public ExprReader(RuntimeContext context)
    {
        _context = context;
    }
    public void Assign(string varKey, object? value)
    {
        _context!.SetVar(varKey, value);
    }

    public object? Compute(string expression, bool evalVariables = true)
    {
        return _context!.EvalExpression(expression, evalVariables);
    }

    public object? Eval(string expression)
    {
        return _context!.EvalExpression(expression);
    }

    /// <summary>
    /// Convert.ToBoolean returns false for a null result.
    /// </summary>
    public bool Bool(string expression)
    {
        return Convert.ToBoolean(_context!.EvalExpression(StripExprPrefix(expression)));
    }

    public long I64(string expression)
    {
        // A null result becomes 0 instead of failing the conversion.
        return Convert.ToInt64(_context!.EvalExpression(StripExprPrefix(expression)) ?? 0L);
    }

    public double Num(string expression)
    {
        return Convert.ToDouble(_context!.EvalExpression(StripExprPrefix(expression)) ?? 0d);
    }

    public string Str(string expression)
    {
        // A null result or a null conversion becomes an empty string, so Str never returns null.
        return Convert.ToString(_context!.EvalExpression(StripExprPrefix(expression))) ?? string.Empty;
    }

    /// <summary>
    /// Removes a leading "$=" and trims the rest, so "$=  a + 1" becomes "a + 1". Without the
    /// prefix, the text is passed on untouched and untrimmed.
    /// </summary>
    private static string StripExprPrefix(string expression)
    {
        return expression.StartsWith("$=", StringComparison.Ordinal) ? expression[2..].Trim() : expression;
    }
}
