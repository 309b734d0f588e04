/*
 * State-storage operations return this type through factories that forward to the generic helpers
 * on the base class.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 状态存储结果。
/// </summary>
public sealed class StateStorageResult : OperationResultBase
{
    /// <summary>
    /// outputs defaults to null and is passed on as given.
    /// </summary>
    public static StateStorageResult Ok(Dictionary<string, object> outputs = null) => Ok<StateStorageResult>(outputs);
    public static StateStorageResult Fail(string message) => Fail<StateStorageResult>(message);
}
