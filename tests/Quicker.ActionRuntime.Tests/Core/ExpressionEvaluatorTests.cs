/*
 * Checks that the compute step evaluates "$=" expressions over program variables and that an
 * assignment inside an expression is written back to the variable. Two compute steps run in order
 * on the module-only runtime and share the variable names.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Tests.Core;

public class ExpressionEvaluatorTests
{
    [Fact]
    public void ComputeStepEvaluatesDollarExpressionsAndWritesAssignmentsBack()
    {
        // Trace: "a, bb,ccc" splits into "a", " bb", "ccc"; after trimming the lengths are 1, 2,
        // 3, so two are longer than 1. The second expression upper-cases names, writes it back,
        // then returns its length of 9.
        var program = new XAction
        {
            Variables = new List<ActionVariable> { new() { Key = "names", DefaultValue = "a, bb,ccc" } },
            Steps = new List<ActionStep>
            {
                Compute("$={names}.Split(',').Count(s => s.Trim().Length > 1)", "count"),
                Compute("$={names} = {names}.ToUpper(); return {names}.Length;", "length"),
            },
        };

        var result = new Quicker.ActionRuntime.Core.ActionRuntime().ExecuteModulesOnly(new ActionExecutionPackage { Program = program });

        Assert.True(result.IsSuccess, result.ErrorMessage);
        // The results are compared as text because the numeric type the evaluator returns is not
        // fixed here.
        Assert.Equal("2", Convert.ToString(result.OutputVars!["count"]));
        Assert.Equal("9", Convert.ToString(result.OutputVars["length"]));
        // The write-back changed the variable itself, not just the returned value.
        Assert.Equal("A, BB,CCC", result.OutputVars["names"]);
    }

    /// <summary>
    /// Builds a compute step whose result goes to the named variable.
    /// </summary>
    private static ActionStep Compute(string expression, string output) => new()
    {
        StepRunnerKey = "sys:compute",
        InputParams = new Dictionary<string, ActionStepParam> { ["expression"] = new() { Value = expression } },
        OutputParams = new Dictionary<string, string> { ["output"] = output },
    };
}
