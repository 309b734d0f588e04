/*
 * Why a run stopped. Callers spell the same meaning in several ways; each meaning has one value and
 * the other spellings are aliases of it: no stop (None, Normal, NoStop, Succeeded), the stop-action
 * step's default stop of this action (StopActionDefault, Stop), the stop of the whole action
 * (ForceStop, AbortedAll), and a failed step (Error and its aliases). NoKilling, MacroOnly,
 * AllSteps and BreakFullMacro are the host's macro stop modes; ActionStopException.IsAbortStop
 * treats the last three as aborting.
 */
namespace Quicker.ActionRuntime.Abstractions.Models;

/// <summary>
/// Stop state of a runtime context and the failure reason of a <see cref="StepResult"/>.
/// </summary>
public enum ActionStopFlag
{
    /// <summary>Not stopped.</summary>
    None = 0,
    Normal = None,
    NoStop = None,
    Succeeded = None,

    /// <summary>The stop-action step stopped this action (default method).</summary>
    StopActionDefault = 1,
    Stop = StopActionDefault,

    /// <summary>The stop-action step stopped the whole action, including calling programs.</summary>
    ForceStop = 2,
    AbortedAll = ForceStop,

    /// <summary>A step failed.</summary>
    Error = 3,
    ManualStop = Error,
    Exception = Error,
    RuntimeError = Error,
    End = Error,
    Fail = Error,
    Failed = Error,
    OperationFailed = Error,
    UserCancel = Error,
    StopFromCode = Error,
    InvalidParameter = Error,

    /// <summary>Stops the script but lets the parent workspace continue.</summary>
    NoKilling = 4,

    /// <summary>Aborts this macro only.</summary>
    MacroOnly = 5,

    /// <summary>Aborts all steps.</summary>
    AllSteps = 6,

    /// <summary>Aborts the full macro.</summary>
    BreakFullMacro = 7,
}
