/*
 * Runs small step programs through the shared test runner and checks the output variables each
 * value step writes. It covers assignment, expression evaluation, number formatting and rounding,
 * base conversion, random numbers, GUIDs and comparisons. Each test builds its steps with the Step
 * helper and runs them once, then reads OutputVars by the output names given in those steps.
 */
using Quicker.ActionRuntime.Abstractions.Models;
using static Quicker.ActionRuntime.Tests.Core.CoreTestPrograms;

namespace Quicker.ActionRuntime.Tests.Core;

public class ValueStepTests
{
    [Fact]
    public void AssignComputeAndEvalExpressionUseVariables()
    {
        // With n = 7, the "$=n" assignment keeps the long 7 rather than text, and "{n} * 2 + 1"
        // gives 15. The dollar form upper-cases s and appends n, giving "HELLO7". The expr
        // variable's text "{n} - 1" is itself evaluated as the expression, giving 6, and the
        // ternary picks "big" because 7 > 5.
        var result = Run(new XAction
        {
            Steps =
            [
                Step("sys:assign", new() { ["input"] = "hello" }, new() { ["output"] = "s" }),
                Step("sys:assign", new() { ["input"] = "$=n" }, new() { ["output"] = "copy" }),
                Step("sys:compute", new() { ["expression"] = "{n} * 2 + 1" }, new() { ["output"] = "braced" }),
                Step("sys:compute", new() { ["expression"] = "$={s}.ToUpper() + {n}" }, new() { ["output"] = "dollar" }),
                Step("sys:compute", new() { ["expression"] = Var("expr") }, new() { ["output"] = "fromVar" }),
                Step("sys:evalexpression", new() { ["expression"] = "{n} > 5 ? \"big\" : \"small\"" }, new() { ["output"] = "eval" }),
            ],
        }, new() { ["n"] = 7L, ["expr"] = "{n} - 1" });

        Assert.True(result.IsSuccess, result.ErrorMessage);
        var vars = result.OutputVars!;
        Assert.Equal("hello", vars["s"]);
        Assert.Equal(7L, vars["copy"]);
        Assert.Equal(15L, Convert.ToInt64(vars["braced"]));
        Assert.Equal("HELLO7", vars["dollar"]);
        Assert.Equal(6L, Convert.ToInt64(vars["fromVar"]));
        Assert.Equal("big", vars["eval"]);
    }

    [Fact]
    public void NumberRandomGuidAndCompareStepsWriteTheirOutputs()
    {
        var result = Run(
            Step("sys:numberprocess", new() { ["operation"] = "toString", ["srcNumber"] = "3.14159", ["formatString"] = "F2" }, new() { ["output"] = "fmt" }),
            Step("sys:numberprocess", new() { ["operation"] = "toInteger", ["srcNumber"] = "2.5" }, new() { ["output"] = "rounded" }),
            Step("sys:numberprocess", new() { ["operation"] = "toInteger", ["srcNumber"] = "3.55", ["decimals"] = 1, ["roundingMethod"] = "floor" }, new() { ["output"] = "floored" }),
            Step("sys:numberprocess", new() { ["operation"] = "baseConversion", ["srcNumberStr"] = "ff", ["srcBase"] = 16, ["dstBase"] = 2 }, new() { ["output"] = "bin" }),
            Step("sys:randomNum", new() { ["min"] = 5, ["max"] = 6 }, new() { ["output"] = "rnd" }),
            Step("sys:newGuid", new() { ["format"] = "N" }, new() { ["output"] = "guid" }),
            Step("sys:numCompare", new() { ["type"] = "greaterThanOrEqual", ["param1"] = "10", ["param2"] = "9.5" }, new() { ["value"] = "ge" }),
            Step("sys:strCompare", new() { ["type"] = "startsWith", ["param1"] = "Hello", ["param2"] = "he" }, new() { ["value"] = "starts" }),
            Step("sys:strCompare", new() { ["type"] = "startsWith", ["param1"] = "Hello", ["param2"] = "he", ["case"] = true }, new() { ["value"] = "startsCase" }));

        Assert.True(result.IsSuccess, result.ErrorMessage);
        var vars = result.OutputVars!;
        Assert.Equal("3.14", vars["fmt"]);
        // The expected 3 for "2.5" shows that halves round away from zero, not to the even 2.
        // Floor with one decimal turns 3.55 into the double 3.5, and "ff" in base 16 is 255, which
        // is "11111111" in base 2.
        Assert.Equal(3L, vars["rounded"]);
        Assert.Equal(3.5, vars["floored"]);
        Assert.Equal("11111111", vars["bin"]);
        Assert.InRange(Assert.IsType<long>(vars["rnd"]), 5, 6);
        Assert.Matches("^[0-9a-f]{32}$", (string)vars["guid"]);
        // Comparison steps write to the "value" output. startsWith ignores case unless "case" is
        // true, so "Hello" starts with "he" only in the first check.
        Assert.Equal(true, vars["ge"]);
        Assert.Equal(true, vars["starts"]);
        Assert.Equal(false, vars["startsCase"]);
    }
}
