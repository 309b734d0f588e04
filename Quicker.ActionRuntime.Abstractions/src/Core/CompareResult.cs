/*
 * Comparison outcomes use this result, built through the base generic factories.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// It has no members of its own beyond the two factories.
/// </summary>
public sealed class CompareResult : OperationResultBase
{
    public static CompareResult Ok(Dictionary<string, object> outputs = null) => Ok<CompareResult>(outputs);
    public static CompareResult Fail(string message) => Fail<CompareResult>(message);
}
