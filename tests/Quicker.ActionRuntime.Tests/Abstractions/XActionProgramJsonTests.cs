/*
 * Checks how XActionProgramJson.TryParse turns a JObject into an action program and how it refuses
 * JSON that is not one. The first test feeds one document holding variables, steps nested three
 * deep in if, else and repeat branches, and a sub-program, then walks the parsed tree field by
 * field. The second test gives two objects that lack a usable step list and expects false, a null
 * program and a non-blank error text.
 */
using Newtonsoft.Json.Linq;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Tests.Abstractions;

public class XActionProgramJsonTests
{
    [Fact]
    public void TryParse_ReadsVariablesNestedStepsAndSubPrograms()
    {
        // Key casing is mixed on purpose: "SubPrograms" starts with a capital while every other
        // key does not, so the parser has to match property names regardless of case.
        var json = JObject.Parse("""
            {
              "variables": [ { "key": "total", "type": "Int", "defaultValue": "0", "isOutput": true } ],
              "steps": [
                { "stepRunnerKey": "sys:if", "note": "branch", "delayMs": 5, "stepId": "s1",
                  "inputParams": { "condition": { "value": "$={total} > 2" } },
                  "ifSteps": [
                    { "stepRunnerKey": "sys:repeat", "collapsed": true,
                      "ifSteps": [ { "stepRunnerKey": "sys:assign", "disabled": true,
                                     "inputParams": { "input": { "varKey": "total" } },
                                     "outputParams": { "output": "total" } } ] } ],
                  "elseSteps": [ { "stepRunnerKey": "sys:subprogram" } ] }
              ],
              "SubPrograms": [ { "name": "helper", "steps": [ { "stepRunnerKey": "sys:comment" } ] } ]
            }
            """);

        // The error text becomes the assertion message, so a failed parse shows why it failed.
        Assert.True(XActionProgramJson.TryParse(json, out var program, out var error), error);

        var variable = Assert.Single(program!.Variables);
        // The JSON type "Int" is expected to come back as ActionVarType.Long, so integer variables
        // are widened to 64 bits.
        Assert.Equal(("total", ActionVarType.Long, "0", true), (variable.Key, variable.Type, variable.DefaultValue, variable.IsOutput));
        var ifStep = Assert.Single(program.Steps);
        Assert.Equal(("sys:if", "branch", 5, "s1"), (ifStep.StepRunnerKey, ifStep.Note, ifStep.DelayMs, ifStep.StepId));
        // The parameter was written as "condition" but is read as "CONDITION", so the
        // input-parameter dictionary must look keys up without regard to case.
        Assert.Equal("$={total} > 2", ifStep.InputParams["CONDITION"].Value);
        // A repeat step keeps its loop body in IfSteps, the same list an if step uses for its true
        // branch.
        var repeat = Assert.Single(ifStep.IfSteps!);
        Assert.True(repeat.Collapsed);
        var assign = Assert.Single(repeat.IfSteps!);
        Assert.True(assign.Disabled);
        Assert.Equal("total", assign.InputParams["input"].VarKey);
        // Output keys are also case-insensitive: written "output", read "Output".
        Assert.Equal("total", assign.OutputParams["Output"]);
        Assert.Equal("sys:subprogram", Assert.Single(ifStep.ElseSteps!).StepRunnerKey);
        var sub = Assert.Single(program.SubPrograms);
        Assert.Equal(("helper", "sys:comment"), (sub.Name, Assert.Single(sub.Steps).StepRunnerKey));
    }

    /// <summary>
    /// The first object has no program fields at all; the second has "steps" as a string instead of
    /// an array.
    /// </summary>
    [Theory]
    [InlineData("""{ "executionId": "x", "actionId": "y" }""")]
    [InlineData("""{ "steps": "not a list" }""")]
    public void TryParse_RefusesJsonThatIsNotAProgram(string text)
    {
        // On refusal the out program must be null and the error must hold text, so callers can
        // rely on either one.
        Assert.False(XActionProgramJson.TryParse(JObject.Parse(text), out var program, out var error));
        Assert.Null(program);
        Assert.False(string.IsNullOrWhiteSpace(error));
    }
}
