/*
 * Stateless adapter that exposes NumOperations through INumOperations for computing, evaluating,
 * formatting and rounding, each forwarding its request unchanged.
 */
namespace Quicker.ActionRuntime.Core.Operations.Services;

public sealed class NumOperationsService :
    Quicker.ActionRuntime.Abstractions.Operations.Core.INumOperations
{
    public object Compute(
        Quicker.ActionRuntime.Abstractions.Operations.Core.NumComputeRequest request)
    {
        return NumOperations.Compute(request);
    }

    public object Eval(
        Quicker.ActionRuntime.Abstractions.Operations.Core.NumEvalRequest request)
    {
        return NumOperations.Eval(request);
    }

    public string FormatNumber(
        Quicker.ActionRuntime.Abstractions.Operations.Core.NumFormatRequest request)
    {
        return NumOperations.FormatNumber(request);
    }

    /// <summary>
    /// Returns a long when no decimals are kept and a double otherwise.
    /// </summary>
    public object RoundNumber(
        Quicker.ActionRuntime.Abstractions.Operations.Core.NumRoundRequest request)
    {
        return NumOperations.RoundNumber(request);
    }
}
