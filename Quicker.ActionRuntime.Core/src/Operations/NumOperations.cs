/*
 * Numeric helpers for actions. Expressions go to the runtime context to be evaluated, while
 * formatting and rounding first turn any supported input into a double through one shared
 * converter. Each shortcut builds a request and forwards it to its request overload, which holds
 * all the behavior.
 */
using System.Globalization;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

public static class NumOperations
{
    public static object? Compute(IRuntimeContext context, string expression, bool useVariables = true)
        => Compute(new NumComputeRequest { Context = context, Expression = expression, UseVariables = useVariables });

    /// <summary>
    /// Throws ArgumentNullException for a missing context and ArgumentException for a null or empty
    /// expression; the context does the evaluation itself.
    /// </summary>
    public static object? Compute(NumComputeRequest request)
    {
        ArgumentNullException.ThrowIfNull(request.Context);
        ArgumentException.ThrowIfNullOrEmpty(request.Expression);
        return request.Context.EvalExpression(request.Expression, request.UseVariables);
    }

    public static object? Eval(IRuntimeContext context, string expression)
        => Eval(new NumEvalRequest { Context = context, Expression = expression });

    /// <summary>
    /// Same as Compute, except that variables are always allowed.
    /// </summary>
    public static object? Eval(NumEvalRequest request)
        => Compute(new NumComputeRequest
        {
            Context = request.Context,
            Expression = request.Expression,
            UseVariables = true
        });

    public static string FormatNumber(object? number, string format = "G")
        => FormatNumber(new NumFormatRequest { Number = number, Format = format });

    public static string FormatNumber(NumFormatRequest request)
        => ToDouble(request.Number).ToString(request.Format, CultureInfo.InvariantCulture);

    public static object RoundNumber(object number, int decimals = 0, string method = "Round")
        => RoundNumber(new NumRoundRequest { Number = number, Decimals = decimals, Method = method });

    /// <summary>
    /// Ceiling, floor and truncate scale by 10^decimals, e.g. "floor" with 2.347 and 2 decimals
    /// gives floor(234.7)/100 = 2.34. Any other method name, "Round" included, rounds halves away
    /// from zero. With decimals the result stays a double; without, it is already whole and comes
    /// back as a long.
    /// </summary>
    public static object RoundNumber(NumRoundRequest request)
    {
        var value = ToDouble(request.Number);
        double result = request.Method.ToLowerInvariant() switch
        {
            "truncate" => Truncate(value, request.Decimals),
            "ceiling" => Math.Ceiling(value * Math.Pow(10, request.Decimals)) / Math.Pow(10, request.Decimals),
            "floor" => Math.Floor(value * Math.Pow(10, request.Decimals)) / Math.Pow(10, request.Decimals),
            _ => Math.Round(value, request.Decimals, MidpointRounding.AwayFromZero)
        };
        return request.Decimals > 0 ? result : (object)Convert.ToInt64(result);
    }

    private static double Truncate(double number, int decimals)
    {
        var factor = Math.Pow(10, decimals);
        return Math.Truncate(number * factor) / factor;
    }

    /// <summary>
    /// Null and unrecognized types become 0. Strings and other formattable values are parsed with
    /// invariant culture, so a non-numeric string throws FormatException.
    /// </summary>
    private static double ToDouble(object? value)
        => value switch
        {
            null => 0,
            double d => d,
            float f => f,
            long l => l,
            int i => i,
            string s => double.Parse(s, CultureInfo.InvariantCulture),
            IFormattable f => double.Parse(f.ToString(null, CultureInfo.InvariantCulture) ?? "0", CultureInfo.InvariantCulture),
            _ => 0
        };
}
