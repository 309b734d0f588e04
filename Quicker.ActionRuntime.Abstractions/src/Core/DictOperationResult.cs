/*
 * Dictionary operations return this type, and both factories re-type the generic Ok and Fail on
 * the base class.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 字典操作结果。
/// </summary>
public sealed class DictOperationResult : OperationResultBase
{
    /// <summary>
    /// Omitted outputs arrive at the base helper as null.
    /// </summary>
    public static DictOperationResult Ok(Dictionary<string, object> outputs = null) => Ok<DictOperationResult>(outputs);
    public static DictOperationResult Fail(string message) => Fail<DictOperationResult>(message);
}
