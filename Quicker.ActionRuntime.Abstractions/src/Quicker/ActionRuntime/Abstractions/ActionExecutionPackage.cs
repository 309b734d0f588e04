/*
 * Bundles what a compiled run needs into one mutable object: the program, seed variables, host and
 * operation services, run id, input, options and optional host state.
 */
using System.Collections.Generic;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations;

namespace Quicker.ActionRuntime.Abstractions;

/// <summary>
/// Carries an action program plus host-side dependencies needed by compiled execution.
/// </summary>
public sealed class ActionExecutionPackage
{
    public string ActionId { get; set; }

    public string ActionTitle { get; set; }

    public XAction? Program { get; set; }

    /// <summary>Execution-start seed maps (host string project vars, promoted input vars).</summary>
    public Dictionary<string, object> InitialVars { get; set; }

    public IHostServices HostServices { get; set; }

    public RuntimeOperationsBundle OperationsBundle { get; set; }

    /// <summary>
    /// Defaults to empty rather than null, as does InputParam; the other reference members start
    /// null until set.
    /// </summary>
    public string ExecutionId { get; set; } = "";

    public string InputParam { get; set; } = "";

    public RuntimeExecutionOptions Options { get; set; } = new();

    public IRuntimeExecutionHostState? HostState { get; set; }
}
