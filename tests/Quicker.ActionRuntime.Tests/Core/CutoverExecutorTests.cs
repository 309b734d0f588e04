using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using static Quicker.ActionRuntime.Tests.Core.CoreTestPrograms;

namespace Quicker.ActionRuntime.Tests.Core;

/// <summary>ExecuteAuto takes the compiled path only for a program compiled as a whole, and interprets otherwise.</summary>
[Collection("CompiledCache")]
public class CutoverExecutorTests
{
    private static readonly ActionStep EachWithBreak = Step("sys:each", new() { ["input"] = "a,b,c" }, new() { ["item"] = "it" },
    [
        Step("sys:simpleIf", new() { ["condition"] = "$={it} == \"b\"" }, null, [Step("sys:break")]),
        Step("sys:compute", new() { ["expression"] = "{s} + {it}" }, new() { ["output"] = "s" }),
    ]);

    public static TheoryData<string, RuntimeExecutionMode> Cases => new()
    {
        { "compiled", RuntimeExecutionMode.DynamicCompiled },
        // A step that has a module but no emitter.
        { "noEmitter", RuntimeExecutionMode.AstInterpretive },
        // Code generation throws (a sub-program step without a name); the each body then runs compiled on its own.
        { "codegenFails", RuntimeExecutionMode.AstInterpretive },
    };

    [Theory, MemberData(nameof(Cases))]
    public void ExecuteAutoPicksThePathAndGivesTheInterpretersResult(string name, RuntimeExecutionMode mode)
    {
        ActionStep last = name switch
        {
            "compiled" => Step("sys:assign", new() { ["input"] = "x" }, new() { ["output"] = "t" }),
            "noEmitter" => Step("sys:strCompare", new() { ["type"] = "startsWith", ["param1"] = "Hello", ["param2"] = "He" }, new() { ["value"] = "t" }),
            _ => Step("sys:subprogram", new() { ["subProgram"] = "" }),
        };
        var program = new XAction { Variables = [new ActionVariable { Key = "s", Type = ActionVarType.String }], Steps = [EachWithBreak, last] };

        StepExecutionEquivalenceTests.AssertSameAsInterpreter(program, mode);
    }
}
