/*
 * Enumerations of the runtime contracts: log levels, the execution strategy of a run, and the
 * buttons, icons, results and levels of host message boxes and notifications. Where callers spell
 * one value two ways (OK/Ok, YES/Yes) the second name is an alias.
 */
namespace Quicker.ActionRuntime.Abstractions;

public enum RuntimeLogLevel
{
    Info,
    Warning,
    Error,
}

/// <summary>
/// How a run was executed: by interpreting the step graph, by a given compiled runner, or by a
/// program that the runtime compiled on the fly.
/// </summary>
public enum RuntimeExecutionMode
{
    AstInterpretive = 0,
    Compiled = 1,
    DynamicCompiled = 2,
}

public enum HostMessageButton
{
    Ok = 0,
    OK = Ok,
    OkCancel = 1,
    YesNo = 2,
    YesNoCancel = 3,
}

public enum HostMessageIcon
{
    None,
    Information,
    Question,
    Warning,
    Error,
}

public enum HostMessageResult
{
    None = 0,
    Ok = 1,
    Cancel = 2,
    Yes = 3,
    YES = Yes,
    No = 4,
}

public enum HostNotificationLevel
{
    Information,
    Success,
    Warning,
    Error,
    WindowsToast,
}
