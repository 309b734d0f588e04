/*
 * Public face of an action runtime: the step keys it can run, a plain run, and an automatic run that
 * compiles the program when it can and interprets it otherwise.
 */
namespace Quicker.ActionRuntime.Abstractions;

/// <summary>
/// Runs action execution packages.
/// </summary>
public interface IActionRuntime
{
    /// <summary>Step keys of the registered step modules.</summary>
    IReadOnlyCollection<string> RegisteredStepKeys { get; }

    RuntimeExecutionResult Execute(ActionExecutionPackage package);

    /// <summary>Runs compiled when every step of the program compiles, else interpreted.</summary>
    RuntimeExecutionResult ExecuteAuto(ActionExecutionPackage package);
}
