/*
 * Zip and unzip outcomes use this type, created through the base generic factories.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 压缩/解压结果。
/// </summary>
public sealed class ZipResult : OperationResultBase
{
    /// <summary>
    /// outputs is null unless the caller supplies it.
    /// </summary>
    public static ZipResult Ok(Dictionary<string, object> outputs = null) => Ok<ZipResult>(outputs);
    public static ZipResult Fail(string message) => Fail<ZipResult>(message);
}
