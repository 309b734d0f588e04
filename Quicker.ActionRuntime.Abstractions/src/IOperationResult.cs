/*
 * The common shape of an operation result: a success flag, an error message on failure, and the
 * named outputs a step writes to its connected variables.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations;

/// <summary>
/// 操作结果。
/// </summary>
public interface IOperationResult
{
    bool IsSuccess { get; }

    string? ErrorMessage { get; }

    /// <summary>
    /// 按输出键保存的输出值，键不区分大小写。
    /// </summary>
    Dictionary<string, object> Outputs { get; }
}
