/*
 * What a running step sees of its run: identity and input of the run, the typed readers that
 * compiled code calls (flow, expressions, UI, text, files, HTTP, system/Quicker/action info),
 * variables, expression evaluation, stop/break/continue state, and running further steps. A child
 * scope for a sub-program has its own program and variables and points to its Parent.
 */
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Expr;
using Quicker.ActionRuntime.Abstractions.Operations.File;
using Quicker.ActionRuntime.Abstractions.Operations.Flow;
using Quicker.ActionRuntime.Abstractions.Operations.Info;
using Quicker.ActionRuntime.Abstractions.Operations.Network;
using Quicker.ActionRuntime.Abstractions.Operations.Text;
using Quicker.ActionRuntime.Abstractions.Operations.Ui;

namespace Quicker.ActionRuntime.Abstractions;

/// <summary>
/// Runtime context handed to step modules and compiled programs.
/// </summary>
public interface IRuntimeContext
{
    string ExecutionId { get; }
    string ActionId { get; }
    string ActionTitle { get; }
    bool IsDebugging { get; }

    /// <summary>The action's input parameter text (also the variable <c>quicker_in_param</c>).</summary>
    string InputParam { get; }

    IRuntimeExecutionHostState HostState { get; }

    ISystemInfoReader SystemInfo { get; }
    IQuickerInfoReader QuickerInfo { get; }
    IActionInfoReader ActionInfo { get; }
    IFlowReader Flow { get; }
    IExprReader Expr { get; }
    IUiReader Ui { get; }
    ITextReader Text { get; }
    IFileReader File { get; }
    IHttpReader Http { get; }

    /// <summary>The program (action or sub-program) this scope runs.</summary>
    IXProgram CurrentProgram { get; }

    /// <summary>The calling scope of a sub-program scope; null at the top level.</summary>
    IRuntimeContext? Parent { get; }

    ActionStopFlag StopFlag { get; }
    bool BreakFlag { get; set; }
    bool ContinueFlag { get; set; }
    string? ReturnResult { get; set; }
    bool ReturnError { get; set; }

    IRuntimeLogger Logger { get; }
    IHostServices HostServices { get; }

    /// <summary>Typed operation services registered for the run.</summary>
    IOperationsAccessor Operations { get; }

    /// <summary>Finds a sub-program by name in this scope's program and the enclosing ones.</summary>
    SubProgram? FindSubProgram(string name);

    /// <summary>Typed variables of the running compiled program; null when none is bound.</summary>
    ICompiledProgramVars? CompiledVars { get; }

    /// <summary>Loads <paramref name="vars"/> from this context and binds it; returns it.</summary>
    ICompiledProgramVars BindCompiledVars(ICompiledProgramVars vars);

    /// <summary>Saves the bound compiled variables back to this context and unbinds them.</summary>
    void FlushCompiledVars();

    object? GetVar(string key);

    /// <summary>The starting value of the declared variable (its default, else its type's empty value); null when undeclared.</summary>
    object? GetVarDefault(string key);

    void SetVar(string key, object? value);

    IDictionary<string, object?> GetVariables();

    object? EvalExpression(string expression, bool useVariables = true);

    /// <summary>Replaces <c>{var}</c> tokens of a <c>$$</c> template; other text is returned unchanged.</summary>
    string? Interpolate(string? template);

    void Stop(ActionStopFlag flag, string? reason);

    void Exit();
    void Exit(string? returnValue, bool returnError = false, string? showMessage = null, string method = "default");
    void Exit(StopActionOptions options);

    void SetBreakFlag();
    void SetContinueFlag();
    void ClearBreakFlag();
    void ClearContinueFlag();
    bool IsShouldStopAction();
    bool IsShouldBreak();

    /// <summary>Runs a nested step list (if/loop/group bodies) in this scope.</summary>
    void RunChildSteps(IList<ActionStep> steps);

    /// <summary>Runs one step through its module.</summary>
    void RunStep(ActionStep step);
}
