using System.Globalization;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using CoreRuntime = Quicker.ActionRuntime.Core.ActionRuntime;

namespace Quicker.ActionRuntime.Tests.Core;

/// <summary>Builds small action programs and runs them through <see cref="CoreRuntime.ExecuteModulesOnly"/>.</summary>
internal static class CoreTestPrograms
{
    /// <summary>
    /// A step; each input value is a literal (turned to text) or an <see cref="ActionStepParam"/> such as <see cref="Var"/>;
    /// outputs map the step's output keys to variable names.
    /// </summary>
    public static ActionStep Step(
        string key,
        Dictionary<string, object>? inputs = null,
        Dictionary<string, string>? outputs = null,
        List<ActionStep>? ifSteps = null,
        List<ActionStep>? elseSteps = null)
    {
        var step = new ActionStep { StepRunnerKey = key, IfSteps = ifSteps, ElseSteps = elseSteps };
        foreach (var (name, value) in inputs ?? new())
        {
            step.InputParams[name] = value as ActionStepParam
                ?? new ActionStepParam { Value = Convert.ToString(value, CultureInfo.InvariantCulture) };
        }

        foreach (var (name, varKey) in outputs ?? new())
        {
            step.OutputParams[name] = varKey;
        }

        return step;
    }

    /// <summary>An input bound to the variable <paramref name="key"/>.</summary>
    public static ActionStepParam Var(string key) => new() { VarKey = key };

    public static RuntimeExecutionResult Run(params ActionStep[] steps) => Run(new XAction { Steps = steps.ToList() });

    public static RuntimeExecutionResult Run(
        XAction program,
        Dictionary<string, object>? initialVars = null,
        IHostServices? host = null)
        => new CoreRuntime().ExecuteModulesOnly(new ActionExecutionPackage
        {
            Program = program,
            InitialVars = initialVars,
            HostServices = host,
        });
}
