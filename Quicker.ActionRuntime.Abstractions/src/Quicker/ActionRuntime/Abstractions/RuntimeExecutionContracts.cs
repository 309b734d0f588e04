/*
 * Defines what surrounds one run: the options a caller passes in, including callbacks for each log
 * entry and for the start and end of every step; the log entries those callbacks receive; and the
 * final result a host persists. A run is ended early by throwing ActionStopException, whose static
 * IsAbortStop test treats MacroOnly, AllSteps and BreakFullMacro as aborting and every other flag
 * as not.
 */
using System;
using System.Collections.Generic;
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Abstractions;

/// <summary>
/// Controls execution-time behaviors that are independent from the action program itself.
/// </summary>
public sealed class RuntimeExecutionOptions
{
    /// <summary>
    /// When true, action steps should emit debug logs around the built-in if step.
    /// </summary>
    public bool IsDebugging { get; init; }

    /// <summary>Callback invoked for each log entry produced during execution.</summary>
    public Action<RuntimeLogEntry>? LogReceived { get; set; }

    /// <summary>
    /// Optional hooks, where null means no per-step notification; StepEnd also receives the step's
    /// StepResult.
    /// </summary>
    public Action<Models.ActionStep>? StepBegin { get; set; }
    public Action<Models.ActionStep, StepResult>? StepEnd { get; set; }
}

/// <summary>
/// Represents a single runtime log entry ("其它日志" in RE terms).
/// </summary>
public sealed class RuntimeLogEntry
{
    public required RuntimeLogLevel Level { get; init; }

    public required string Message { get; init; }

    /// <summary>
    /// Set to the UTC time when the object is created, so an entry built after its event carries
    /// the later time unless Timestamp is given explicitly.
    /// </summary>
    public DateTimeOffset Timestamp { get; init; } = DateTimeOffset.UtcNow;
}

/// <summary>
/// Carries final runtime state needed by hosts for persistence.
/// </summary>
public sealed class RuntimeExecutionResult
{
    /// <summary>
    /// Required, so every object initializer must set it.
    /// </summary>
    public required string ExecutionId { get; init; }

    public bool IsSuccess { get; init; }

    /// <summary>
    /// When left unset, this is the enum's zero value.
    /// </summary>
    public ActionStopFlag StopFlag { get; init; }

    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Null when not emitted; empty string when Quicker returns an empty value.
    /// </summary>
    public string? ReturnResult { get; init; }

    /// <summary>
    /// Return key/value variables captured from the returning action step.
    /// </summary>
    public Dictionary<string, object>? OutputVars { get; init; }

    /// <summary>
    /// Logs collected during the run ("其它日志"); empty host wrappers do not add entries.
    /// </summary>
    public IReadOnlyList<RuntimeLogEntry> Logs { get; init; } = Array.Empty<RuntimeLogEntry>();

    /// <summary>
    /// Execution strategy that launched <see cref="ExecutionId"/> (in-memory graph or Roslyn C#).
    /// </summary>
    public RuntimeExecutionMode ExecutionMode { get; init; }
}

/// <summary>
/// Thrown by runtime operations to terminate the current action task. The engine
/// converts it into a result whose <see cref="ActionStopFlag"/> matches the original
/// action stop statement, so callers can decide whether to kill an enclosing macro.
/// </summary>
public sealed class ActionStopException : Exception
{
    /// <summary>
    /// The exception carries no stop flag or other state, only this fixed message.
    /// </summary>
    public ActionStopException()
        : base("Action execution stopped.")
    {
    }

    /// <summary>
    /// Stop flags that abort an action task (as opposed to <see cref="ActionStopFlag.None"/> or
    /// <see cref="ActionStopFlag.NoKilling"/> which just lets script continues in the parent workspace).
    /// </summary>
    public static bool IsAbortStop(ActionStopFlag flag) => flag is ActionStopFlag.MacroOnly
        or ActionStopFlag.AllSteps
        or ActionStopFlag.BreakFullMacro;
}
