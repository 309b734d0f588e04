/*
 * Text-count results come from two factories that forward to the generic Ok and Fail on
 * OperationResultBase.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 文本计数结果。
/// </summary>
public sealed class TextCounterResult : OperationResultBase
{
    /// <summary>
    /// Omitting outputs sends null to the base helper.
    /// </summary>
    public static TextCounterResult Ok(Dictionary<string, object> outputs = null) => Ok<TextCounterResult>(outputs);
    public static TextCounterResult Fail(string message) => Fail<TextCounterResult>(message);
}
