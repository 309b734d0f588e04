/*
 * Outcome of one step module call. Success is a shared instance; Failed carries a message and a
 * failure reason, which stays None when the caller gives none so the engine can pick its own.
 */
namespace Quicker.ActionRuntime.Abstractions.Models;

/// <summary>
/// Result returned by <see cref="IStepModule.Execute"/>.
/// </summary>
public sealed class StepResult
{
    /// <summary>The successful result.</summary>
    public static StepResult Success { get; } = new() { IsSuccess = true };

    public bool IsSuccess { get; init; }

    /// <summary>Failure message; null on success.</summary>
    public string? Message { get; init; }

    /// <summary>Stop flag asked for by a failed step; None lets the engine choose.</summary>
    public ActionStopFlag FailReason { get; init; }

    /// <summary>Creates a failed result.</summary>
    public static StepResult Failed(string message, ActionStopFlag failReason = ActionStopFlag.None) =>
        new() { IsSuccess = false, Message = message, FailReason = failReason };
}
