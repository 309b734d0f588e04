/*
 * Checks the flow steps: if and simpleIf branching, repeat with continue and break, each over a
 * text list, groups, stop with a return value, and sub-programs with inputs and outputs. Programs
 * run on the module-only runtime with initial variables, and results are read from OutputVars. A
 * variable that is never assigned does not appear in OutputVars, which is how skipped branches are
 * detected.
 */
using Quicker.ActionRuntime.Abstractions.Models;
using static Quicker.ActionRuntime.Tests.Core.CoreTestPrograms;

namespace Quicker.ActionRuntime.Tests.Core;

public class FlowStepTests
{
    /// <summary>
    /// Writes a value to a variable through the assign step.
    /// </summary>
    private static ActionStep Assign(string varKey, object value) =>
        Step("sys:assign", new() { ["input"] = value }, new() { ["output"] = varKey });

    [Fact]
    public void IfRunsTheBranchItsConditionPicks()
    {
        // With n = 5: "$={n} > 3" is true, giving a = "then"; a condition bound to variable no =
        // false takes the else branch; "$={n} < 3" is false, so c is never set; the literal "true"
        // sets d; "{n} > 9" does not hold, so e is never set.
        var result = Run(new XAction
        {
            Steps =
            [
                Step("sys:if", new() { ["condition"] = "$={n} > 3" }, null, [Assign("a", "then")], [Assign("a", "else")]),
                Step("sys:if", new() { ["condition"] = Var("no") }, null, [Assign("b", "then")], [Assign("b", "else")]),
                Step("sys:simpleIf", new() { ["condition"] = "$={n} < 3" }, null, [Assign("c", "yes")]),
                Step("sys:simpleIf", new() { ["condition"] = "true" }, null, [Assign("d", "yes")]),
                Step("sys:simpleIf", new() { ["condition"] = "{n} > 9" }, null, [Assign("e", "yes")]),
            ],
        }, new() { ["n"] = 5L, ["no"] = false });

        Assert.True(result.IsSuccess, result.ErrorMessage);
        Assert.Equal("then", result.OutputVars!["a"]);
        Assert.Equal("else", result.OutputVars["b"]);
        Assert.False(result.OutputVars.ContainsKey("c"));
        Assert.Equal("yes", result.OutputVars["d"]);
        Assert.False(result.OutputVars.ContainsKey("e"));
    }

    [Fact]
    public void RepeatWritesItsIndexAndHonoursContinueAndBreak()
    {
        // Passes 1..5: continue skips 2, break ends the loop at 4, so only 1 and 3 are added.
        var result = Run(new XAction
        {
            Steps =
            [
                Step("sys:repeat", new() { ["count"] = 5, ["startIndex"] = 1 }, new() { ["count"] = "i" },
                [
                    Step("sys:simpleIf", new() { ["condition"] = "$={i} == 2" }, null, [Step("sys:continue")]),
                    Step("sys:simpleIf", new() { ["condition"] = "$={i} == 4" }, null, [Step("sys:break")]),
                    Step("sys:compute", new() { ["expression"] = "{sum} + {i}" }, new() { ["output"] = "sum" }),
                ]),
            ],
        }, new() { ["sum"] = 0L });

        Assert.True(result.IsSuccess, result.ErrorMessage);
        Assert.Equal(4L, Convert.ToInt64(result.OutputVars!["sum"]));
        // The index keeps the value of the pass on which break ran.
        Assert.Equal(4L, Convert.ToInt64(result.OutputVars["i"]));
    }

    [Fact]
    public void EachRunsItsGroupOncePerItem()
    {
        // "a,b,c" is split on commas into three items; the group holds a delay and a compute step
        // and reports its own success.
        var result = Run(new XAction
        {
            Steps =
            [
                Step("sys:each", new() { ["input"] = "a,b,c" }, new() { ["item"] = "x", ["count"] = "idx" },
                [
                    Step("sys:comment"),
                    Step("sys:group", null, new() { ["isSuccess"] = "groupOk" },
                    [
                        Step("sys:delay", new() { ["delayMs"] = 1 }),
                        Step("sys:compute", new() { ["expression"] = "{acc} + {x}" }, new() { ["output"] = "acc" }),
                    ]),
                ]),
            ],
        }, new() { ["acc"] = "" });

        Assert.True(result.IsSuccess, result.ErrorMessage);
        Assert.Equal("abc", result.OutputVars!["acc"]);
        // The index variable ends at 2, the zero-based position of the last item.
        Assert.Equal(2, Convert.ToInt32(result.OutputVars["idx"]));
        Assert.Equal(true, result.OutputVars["groupOk"]);
    }

    [Fact]
    public void StopEndsTheLoopAndTheActionWithItsReturnValue()
    {
        // stop runs on the first pass of the loop, before the assignment to b, and also skips the
        // assignment to c after the loop.
        var result = Run(
            Assign("a", "1"),
            Step("sys:repeat", new() { ["count"] = 3 }, null, [Step("sys:stop", new() { ["return"] = "done" }), Assign("b", "x")]),
            Assign("c", "x"));

        // The value given to stop becomes the action's return result.
        Assert.Equal("done", result.ReturnResult);
        Assert.Equal("1", result.OutputVars!["a"]);
        Assert.False(result.OutputVars.ContainsKey("b"));
        Assert.False(result.OutputVars.ContainsKey("c"));
    }

    [Fact]
    public void SubProgramGetsItsInputsAndHandsBackItsOutputs()
    {
        // Trace: "var:a" = "$=x" evaluates to 2, "var:b" = "$=3" to 3; the sub-program computes
        // sum = 5, and "var:sum" copies it back into total.
        var program = new XAction
        {
            Steps =
            [
                Step("sys:subprogram", new() { ["subProgram"] = "add", ["var:a"] = "$=x", ["var:b"] = "$=3" },
                    new() { ["var:sum"] = "total", ["isSuccess"] = "ok" }),
            ],
            SubPrograms =
            [
                new SubProgram
                {
                    // The subProgram input finds the sub-program by this name.
                    Name = "add",
                    Variables = [new ActionVariable { Key = "a" }, new ActionVariable { Key = "b" }, new ActionVariable { Key = "sum", IsOutput = true }],
                    Steps = [Step("sys:compute", new() { ["expression"] = "{a} + {b}" }, new() { ["output"] = "sum" })],
                },
            ],
        };

        var result = Run(program, new() { ["x"] = 2L });

        Assert.True(result.IsSuccess, result.ErrorMessage);
        Assert.Equal(5L, Convert.ToInt64(result.OutputVars!["total"]));
        Assert.Equal(true, result.OutputVars["ok"]);
    }
}
