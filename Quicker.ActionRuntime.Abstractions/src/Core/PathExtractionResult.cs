/*
 * Path operations return this type, and Ok and Fail hand their argument straight to the base
 * generic helpers.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 路径操作结果。
/// </summary>
public sealed class PathExtractionResult : OperationResultBase
{
    /// <summary>
    /// outputs may be omitted, which passes null.
    /// </summary>
    public static PathExtractionResult Ok(Dictionary<string, object> outputs = null) => Ok<PathExtractionResult>(outputs);
    public static PathExtractionResult Fail(string message) => Fail<PathExtractionResult>(message);
}
