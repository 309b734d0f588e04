/*
 * Tests for the script step, run through a runtime that has scripting steps enabled. They cover
 * JavaScript steps that read and write variables and call the ctx helper APIs, steps that call
 * other steps and subprograms, and dates coming back from scripts. They also cover shell scripts
 * chosen by the step's type, recovery after top-level code fails, a C# script comparing decimals,
 * and the failure messages for errors, timeouts and a missing main. Script builds each step and
 * RunScripting runs a program on a new runtime.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Scripting;
using Quicker.ActionRuntime.ScriptCompiler;
using static Quicker.ActionRuntime.Tests.Core.CoreTestPrograms;

namespace Quicker.ActionRuntime.Tests.Scripting;

// Script runs compile into the shared program cache, which CompiledProgramCacheTests counts.
[Collection("CompiledCache")]
public class ScriptStepTests
{
    /// <summary>
    /// Inputs are copied into a new dictionary, so the caller's dictionary is not changed. The code
    /// is set after the copy, so it always replaces any "script" key the caller passed.
    /// </summary>
    private static ActionStep Script(string code, Dictionary<string, object>? inputs = null, Dictionary<string, string>? outputs = null)
    {
        var all = new Dictionary<string, object>(inputs ?? new()) { ["script"] = code };
        return Step("sys:runScript", all, outputs);
    }

    /// <summary>
    /// Each call builds a new runtime, so only the process-wide compiled-program cache carries over
    /// between runs.
    /// </summary>
    private static RuntimeExecutionResult RunScripting(XAction program, Dictionary<string, object>? vars = null)
        => ScriptingRuntimeFactory.CreateRuntime(enableScriptingSteps: true)
            .Execute(new ActionExecutionPackage { Program = program, InitialVars = vars });

    [Fact]
    public void ScriptReadsAndWritesVariablesReturnsValuesAndCallsTheHelperApis()
    {
        // A GUID name keeps the temp file apart from other runs.
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
        // Backslashes are doubled because the path sits inside a JavaScript single-quoted string
        // literal. The $$ raw string keeps the script's single braces literal and interpolates
        // only {{...}}. The filter callback returns '' for the empty item and an object for the
        // others, so only 'a' and 'b' survive and join to "ab".
        var main = Script($$"""
            function main(ctx) {
              ctx.vars.greeting = ctx.text.toUpper(ctx.vars.name);
              ctx.file.writeText('{{file.Replace("\\", "\\\\")}}', ctx.list.join(ctx.list.sort(ctx.text.split('b,c,a', ',')), '-'));
              ctx.log('script ran');
              return {
                sorted: ctx.file.readText('{{file.Replace("\\", "\\\\")}}'),
                sum: ctx.num.eval('$=1+2'),
                md5: ctx.crypto.hash('abc', 'MD5'),
                ext: ctx.path.parse('/tmp/a.txt').extension,
                seconds: ctx.time.diff('2024-01-01 00:00:00', '2024-01-01 00:01:00'),
                kept: ctx.list.filter(['a', '', 'b'], function (x) { return x && { v: x }; }).join('')
              };
            }
            """, outputs: new() { ["isSuccess"] = "ok" });
        // In QuickerExec mode the exec function uses the global quickerGetVar and quickerSetVar
        // instead of ctx, so n = 41 gives next = 42.
        var exec = Script("function exec() { quickerSetVar('next', quickerGetVar('n') + 1); }", new() { ["mode"] = "QuickerExec" });

        var result = RunScripting(new XAction { Steps = [main, exec] }, new() { ["name"] = "bob", ["n"] = 41 });

        Assert.True(result.IsSuccess, result.ErrorMessage);
        var vars = result.OutputVars!;
        Assert.Equal(("BOB", "a-b-c", 3.0, "900150983cd24fb0d6963f7d28e17f72", ".txt"),
            (vars["greeting"], vars["sorted"], Convert.ToDouble(vars["sum"]), vars["md5"], vars["ext"]));
        // Two timestamps one minute apart give 60 seconds.
        Assert.Equal((60.0, "ab"), (Convert.ToDouble(vars["seconds"]), vars["kept"]));
        // The outputs mapping stores the step's isSuccess in "ok".
        Assert.Equal((true, 42.0), (vars["ok"], Convert.ToDouble(vars["next"])));
        Assert.Contains(result.Logs, log => log.Message == "script ran");
        File.Delete(file);
    }

    [Fact]
    public void ScriptRunsAStepAndASubProgramThatHoldsAScriptStep()
    {
        // The values chain as follows: compute gives 20 + 1 = 21, the inner add gives 21 + 1 = 22,
        // and the outer add gives 22 + 1 = 23.
        var program = new XAction
        {
            Steps =
            [
                Script("""
                    function main(ctx) {
                      ctx.vars.a = 20;
                      ctx.runStep('sys:compute', { expression: '{a} + 1' }, { output: 'computed' });
                      ctx.vars.total = ctx.runSp('add', { a: ctx.runSp('add', { a: ctx.vars.computed, b: 1 }), b: 1 });
                    }
                    """),
            ],
            SubPrograms =
            [
                new SubProgram
                {
                    // a and b arrive as inputs, and the output variable sum is what ctx.runSp
                    // returns to the caller.
                    Name = "add",
                    Variables = [new ActionVariable { Key = "a" }, new ActionVariable { Key = "b" }, new ActionVariable { Key = "sum", IsOutput = true }],
                    // Top-level code without main runs afresh on each call (the second call must not redeclare 'sum2').
                    Steps = [Script("let sum2 = Number(ctx.vars.a) + Number(ctx.vars.b); ctx.vars.sum = sum2;")],
                },
            ],
        };

        var result = RunScripting(program);

        Assert.True(result.IsSuccess, result.ErrorMessage);
        Assert.Equal((21.0, 23.0), (Convert.ToDouble(result.OutputVars!["computed"]), Convert.ToDouble(result.OutputVars["total"])));
    }

    [Fact]
    public void ScriptDatesComeBackAsLocalTime()
    {
        // ctx.time.parse returns a script Date that reaches .NET as a local DateTime with the same
        // wall-clock time. It keeps DateTimeKind.Local when passed into a subprogram, which the
        // compute expression prints.
        var result = RunScripting(new XAction
        {
            Steps =
            [
                Script("""
                    function main(ctx) {
                      ctx.vars.t = ctx.time.parse('2024-05-06 07:08:09');
                      ctx.vars.seconds = ctx.time.diff(new Date(2024, 0, 1), '2024-01-01 00:01:00');
                      ctx.vars.shown = ctx.runSp('show', { when: ctx.time.parse('2024-05-06 07:08:09') });
                    }
                    """),
            ],
            SubPrograms =
            [
                new SubProgram
                {
                    Name = "show",
                    Variables = [new ActionVariable { Key = "when" }, new ActionVariable { Key = "at", IsOutput = true }],
                    Steps = [Step("sys:compute", new() { ["expression"] = "$={when}.ToString(\"HH:mm:ss\") + \" \" + {when}.Kind" }, new() { ["output"] = "at" })],
                },
            ],
        });

        Assert.True(result.IsSuccess, result.ErrorMessage);
        var t = Assert.IsType<DateTime>(result.OutputVars!["t"]);
        Assert.Equal(("07:08:09", DateTimeKind.Local, 60.0), (t.ToString("HH:mm:ss"), t.Kind, Convert.ToDouble(result.OutputVars["seconds"])));
        Assert.Equal("07:08:09 Local", result.OutputVars["shown"]);
    }

    [Fact]
    public void NonJavaScriptTypeRunsAsAShellScriptAndFailsOnANonZeroExitCode()
    {
        // The "@" stops cmd from echoing the command line, and "exit /b 3" ends the script with
        // exit code 3.
        var (type, echo, fail) = OperatingSystem.IsWindows() ? ("cmd", "@echo hi", "@exit /b 3") : ("bash", "echo hi", "exit 3");

        var result = RunScripting(new XAction
        {
            Steps =
            [
                Script(echo, new() { ["type"] = type }, new() { ["stdout"] = "out", ["exitCode"] = "code" }),
                Script(fail, new() { ["type"] = type }),
            ],
        });

        // Trim drops the newline that echo adds. The first step's outputs stay set even though the
        // second step fails the run.
        Assert.Equal(("hi", 0), (((string)result.OutputVars!["out"]).Trim(), result.OutputVars["code"]));
        Assert.False(result.IsSuccess);
        Assert.Contains("exit code 3", result.ErrorMessage);
    }

    [Fact]
    public void ScriptWithoutMainRunsAgainAfterItsTopLevelCodeFailed()
    {
        var runtime = ScriptingRuntimeFactory.CreateRuntime(enableScriptingSteps: true);
        // The first run has no s, so reading .length throws. The second run must not fail with a
        // redeclared const n.
        var program = new XAction { Steps = [Script("const n = ctx.vars.s.length; ctx.vars.n = n;")] };

        var failed = runtime.Execute(new ActionExecutionPackage { Program = program });
        var result = runtime.Execute(new ActionExecutionPackage { Program = program, InitialVars = new() { ["s"] = "abc" } });

        Assert.False(failed.IsSuccess);
        Assert.True(result.IsSuccess, result.ErrorMessage);
        Assert.Equal(3.0, Convert.ToDouble(result.OutputVars!["n"]));
    }

    [Fact]
    public void CSharpScriptComparesDecimalVariablesAsNumbers()
    {
        // Calls the executor directly with null dependencies. Script is empty, so only the wrapped
        // C# body runs. The decimals 10m and 9m must compare numerically.
        var run = new ScriptExecutor(null, null).Execute(new ScriptExecutionRequest
        {
            Script = string.Empty,
            CSharpScript = CSharpScriptRunnerBuilder.WrapBody("ctx.vars.gt = ctx.Num.Compare(ctx.vars.ten, ctx.vars.nine, \">\");"),
            Package = new ActionExecutionPackage { Program = new XAction(), InitialVars = new() { ["ten"] = 10m, ["nine"] = 9m } },
        });

        Assert.True(run.Result.IsSuccess, run.Result.ErrorMessage);
        Assert.Equal(true, run.OutputVars!["gt"]);
    }

    /// <summary>
    /// The cases are: a thrown Error's message is reported, an endless loop is stopped by the 200
    /// ms timeout, and requireMain rejects top-level code that has no main.
    /// </summary>
    [Theory]
    [InlineData("function main(ctx) { throw new Error('boom'); }", 30000, false, "boom")]
    [InlineData("function main(ctx) { while (true) {} }", 200, false, "timed out")]
    [InlineData("ctx.vars.x = 1;", 30000, true, "must define function main")]
    public void ScriptFailsTheStepWithItsMessage(string code, int timeoutMs, bool requireMain, string message)
    {
        var result = RunScripting(new XAction
        {
            Steps = [Script(code, new() { ["timeoutMs"] = timeoutMs, ["requireMain"] = requireMain })],
        });

        Assert.False(result.IsSuccess);
        Assert.Contains(message, result.ErrorMessage);
    }
}
