/*
 * Compiles a one-step program and checks what ExtractRunnerBody pulls from the generated C#. The
 * statements stay and the engine's return is left out, while empty input gives a fixed
 * placeholder. A brace inside a string literal does not end the body.
 */
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.ScriptCompiler;
using static Quicker.ActionRuntime.Tests.Core.CoreTestPrograms;

namespace Quicker.ActionRuntime.Tests.ScriptCompiler;

public class CSharpRunnerBodySnippetTests
{
    [Fact]
    public void RunnerBodyKeepsStatementsAndDropsEngineReturns()
    {
        var program = new XAction { Steps = [Step("sys:assign", new() { ["input"] = "007" }, new() { ["output"] = "code" })] };
        var compiled = new ActionToScriptCompiler().Compile(program);

        // The JavaScript keeps its return of exported variables; the extracted C# body on the next
        // line shows that return removed.
        Assert.Contains("return { code: ctx.vars.code };", compiled.Script);
        Assert.Equal("ctx.vars.code = \"007\";", CSharpScriptRunnerBuilder.ExtractRunnerBody(compiled.CSharpScript!));
        Assert.Equal("(no C# output)", CSharpScriptRunnerBuilder.ExtractRunnerBody(""));

        // A brace inside a text does not end the body.
        var brace = new ActionToScriptCompiler().Compile(new XAction { Steps = [Step("sys:assign", new() { ["input"] = "}" }, new() { ["output"] = "code" })] });
        Assert.Equal("ctx.vars.code = \"}\";", CSharpScriptRunnerBuilder.ExtractRunnerBody(brace.CSharpScript!));
    }
}
