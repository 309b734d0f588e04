/*
 * Gives operation result types shared success, error and case-insensitive output fields, plus
 * protected factories that derived result types call to build instances of themselves.
 */
using System;
using System.Collections.Generic;
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Abstractions.Operations;

public abstract class OperationResultBase : IOperationResult
{
    public bool IsSuccess { get; init; }

    public string? ErrorMessage { get; init; }

    public Dictionary<string, object> Outputs { get; init; } =
        new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// A supplied outputs dictionary is used as-is and keeps its own key comparer; only a null
    /// argument gets a fresh case-insensitive one.
    /// </summary>
    protected static T Ok<T>(Dictionary<string, object>? outputs = null)
        where T : OperationResultBase, new()
        => new T
        {
            IsSuccess = true,
            Outputs = outputs ?? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
        };

    protected static T Fail<T>(string message)
        where T : OperationResultBase, new()
        => new T { IsSuccess = false, ErrorMessage = message };
}
