/*
 * Options for stopping an action, defaulting to Method "default", an empty ReturnValue, no error
 * return and no message.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Flow;

using Quicker.ActionRuntime.Abstractions.Operations;
using Quicker.ActionRuntime.Abstractions.Operations.File;

// ========== StopAction ==========

public sealed class StopActionOptions
{
    public string Method { get; init; } = "default";

    public string ReturnValue { get; init; } = "";

    public bool ReturnError { get; init; }

    public string? ShowMessage { get; init; }
}
