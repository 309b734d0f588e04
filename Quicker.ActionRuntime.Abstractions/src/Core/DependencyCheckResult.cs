/*
 * Typed result for dependency checks: Ok forwards an optional outputs dictionary and Fail forwards
 * a message to the base generic helpers.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 依赖检查结果。
/// </summary>
public sealed class DependencyCheckResult : OperationResultBase
{
    /// <summary>
    /// Passing no outputs forwards null.
    /// </summary>
    public static DependencyCheckResult Ok(Dictionary<string, object> outputs = null) => Ok<DependencyCheckResult>(outputs);
    public static DependencyCheckResult Fail(string message) => Fail<DependencyCheckResult>(message);
}
