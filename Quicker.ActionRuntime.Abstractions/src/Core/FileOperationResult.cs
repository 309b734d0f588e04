/*
 * File operations report success or failure through this sealed type, which the base generic
 * helpers build.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 文件操作结果。
/// </summary>
public sealed class FileOperationResult : OperationResultBase
{
    public static FileOperationResult Ok(Dictionary<string, object> outputs = null) => Ok<FileOperationResult>(outputs);
    /// <summary>
    /// The message is forwarded unchanged.
    /// </summary>
    public static FileOperationResult Fail(string message) => Fail<FileOperationResult>(message);
}
