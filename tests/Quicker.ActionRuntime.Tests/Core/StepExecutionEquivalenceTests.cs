/*
 * Checks that the compiled execution path gives the same outcome and output variables as the
 * module interpreter, for a set of sample programs picked by family name. Each theory case builds
 * its program and runs it first with ExecuteModulesOnly as the reference. It then warms the
 * compiled cache and times ExecuteAuto, and also runs Execute. Both compiled results are compared
 * with the reference on success, stop flag, error message, return result and a sorted JSON form of
 * the outputs. Every package registers an HTTP stub that echoes the request, so the outputs of
 * HTTP steps depend only on the URL and timeout each path passes.
 */
using System.Diagnostics;
using Newtonsoft.Json;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using HttpRequestOptions = Quicker.ActionRuntime.Abstractions.Operations.Core.HttpRequestOptions;
using static Quicker.ActionRuntime.Tests.Core.CoreTestPrograms;
using CoreRuntime = Quicker.ActionRuntime.Core.ActionRuntime;

namespace Quicker.ActionRuntime.Tests.Core;

/// <summary>The compiled path (ExecuteAuto) gives the interpreter's (ExecuteModulesOnly) outputs and outcome.</summary>
[Collection("CompiledCache")]
public class StepExecutionEquivalenceTests
{
    /// <summary>
    /// Each case gives a family name, a lower bound in milliseconds for the timed ExecuteAuto run,
    /// and the mode ExecuteAuto must report, which is DynamicCompiled unless given.
    /// valuesAndDefaults asks for 90 ms because its last step is a sys:delay with no inputs, and
    /// that family's comment says the delay defaults to 100 ms. keptFailure is the only case
    /// expected to report AstInterpretive.
    /// </summary>
    [Theory]
    [InlineData("loops", 0)]
    [InlineData("eachBreakContinue", 0)]
    [InlineData("valuesAndDefaults", 90)]
    [InlineData("sameStepTwice", 0)]
    [InlineData("groups", 0)]
    [InlineData("stopInLoop", 0)]
    [InlineData("subProgram", 0)]
    [InlineData("failure", 0)]
    [InlineData("boolInputs", 0)]
    [InlineData("expressionInputs", 0)]
    [InlineData("nativeExpressions", 0)]
    [InlineData("keptFailure", 0, RuntimeExecutionMode.AstInterpretive)]
    public void CompiledRunMatchesInterpreter(string family, int minMs, RuntimeExecutionMode mode = RuntimeExecutionMode.DynamicCompiled)
    {
        // The returned time covers only the ExecuteAuto call, not the interpreter run or the cache
        // warm-up.
        var elapsedMs = AssertSameAsInterpreter(Program(family), mode);
        // The message carries the measured time, so a failure shows how far short the run fell.
        Assert.True(elapsedMs >= minMs, $"{elapsedMs} ms");
    }

    /// <summary>Runs the program the three ways; returns how long ExecuteAuto took (after compiling).</summary>
    internal static long AssertSameAsInterpreter(XAction program, RuntimeExecutionMode expectedMode)
    {
        // One runtime instance serves the reference run, the cache warm-up and both compiled runs.
        var runtime = new CoreRuntime();
        // The interpreter result is the reference that every other run must match.
        var interpreted = runtime.ExecuteModulesOnly(Package(program));
        // Warming runs before the stopwatch starts, so compile time is not counted in the
        // ExecuteAuto duration.
        runtime.WarmCompiledProgramCache(program);
        var watch = Stopwatch.StartNew();
        // Each run gets a new package from Package, so no two runs share a package object.
        var auto = runtime.ExecuteAuto(Package(program));
        watch.Stop();

        // ExecutionMode shows which path ExecuteAuto took. Checking it makes sure the comparison
        // below really covers the mode the case names, not a fallback.
        Assert.Equal(expectedMode, auto.ExecutionMode);
        // ExecuteAuto's result and a plain Execute result are both held to the same reference.
        foreach (var compiled in new[] { auto, runtime.Execute(Package(program)) })
        {
            // The four scalar fields are packed into one tuple, so a mismatch reports all of them
            // at once.
            Assert.Equal(
                (interpreted.IsSuccess, interpreted.StopFlag, interpreted.ErrorMessage, interpreted.ReturnResult),
                (compiled.IsSuccess, compiled.StopFlag, compiled.ErrorMessage, compiled.ReturnResult));
            // Outputs are compared as JSON text, so values match by their serialized form rather
            // than by object identity.
            Assert.Equal(Json(interpreted.OutputVars), Json(compiled.OutputVars));
        }

        // Returns only the ExecuteAuto time. The Execute run that follows the stopwatch is not
        // measured.
        return watch.ElapsedMilliseconds;
    }

    /// <summary>
    /// Builds a new package around the program, registering EchoHttp as the IHttpOperations service
    /// in a new operations bundle.
    /// </summary>
    private static ActionExecutionPackage Package(XAction program) => new()
    {
        Program = program,
        OperationsBundle = new RuntimeOperationsBundle().Register<IHttpOperations>(new EchoHttp()),
    };

    /// <summary>
    /// Copying into a SortedDictionary with OrdinalIgnoreCase makes the JSON independent of key
    /// order and key case. Two keys that differ only in case make the constructor throw on the
    /// duplicate, and a null dictionary makes it throw ArgumentNullException.
    /// </summary>
    private static string Json(IDictionary<string, object?>? vars) =>
        JsonConvert.SerializeObject(new SortedDictionary<string, object?>(vars!, StringComparer.OrdinalIgnoreCase));

    /// <summary>
    /// Declares a variable with only a key and a type; the type is Unspecified when omitted, and no
    /// default value is set.
    /// </summary>
    private static ActionVariable V(string key, ActionVarType type = ActionVarType.Unspecified) => new() { Key = key, Type = type };

    /// <summary>
    /// A sys:assign step that writes value to the variable varKey.
    /// </summary>
    private static ActionStep Assign(string varKey, object value) =>
        Step("sys:assign", new() { ["input"] = value }, new() { ["output"] = varKey });

    /// <summary>
    /// Formats the current value of varKey followed by the value of item and writes the result back
    /// to varKey, so repeated calls build up a string. For example, with s "a" and it "c", s
    /// becomes "ac".
    /// </summary>
    private static ActionStep Append(string varKey, string item) =>
        Step("sys:formatString", new() { ["formatString"] = "{0}{1}", ["p0"] = Var(varKey), ["p1"] = Var(item) }, new() { ["output"] = varKey });

    /// <summary>
    /// A fresh GUID in the "N" format (32 hex digits, no hyphens) names a directory that should not
    /// exist yet. Families create and delete it, and they read missing.txt inside it to get a
    /// failing step. The value is computed once, when the class is first used.
    /// </summary>
    private static readonly string TempDir = Path.Combine(Path.GetTempPath(), "equivalence-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// Maps a family name to a newly built program and throws ArgumentOutOfRangeException for any
    /// other name. Each call returns a fresh XAction, so the separate runs in
    /// AssertSameAsInterpreter never share step objects.
    /// </summary>
    internal static XAction Program(string family) => family switch
    {
        // Nested repeats (index output, typed variables with empty defaults).
        "loops" => new XAction
        {
            Variables = [V("n", ActionVarType.Int), V("i", ActionVarType.Int), V("flag", ActionVarType.Bool), V("d", ActionVarType.Double)],
            Steps =
            [
                Step("sys:repeat", new() { ["count"] = 3 }, new() { ["count"] = "i" },
                [
                    Step("sys:repeat", new() { ["count"] = 2 }, null,
                        [Step("sys:compute", new() { ["expression"] = "{n} + {i}" }, new() { ["output"] = "n" })]),
                ]),
            ],
        },
        // Two sibling each loops; break leaves the first, continue (inside a group) skips in the second.
        "eachBreakContinue" => new XAction
        {
            Variables = [V("s", ActionVarType.String), V("it", ActionVarType.String), V("c")],
            Steps =
            [
                Step("sys:each", new() { ["input"] = "a,b,c" }, new() { ["item"] = "it" },
                    [Step("sys:if", new() { ["condition"] = "$={it} == \"b\"" }, null, [Step("sys:break")]), Append("s", "it")]),
                Step("sys:each", new() { ["input"] = "x,y,z" }, new() { ["item"] = "it", ["count"] = "c" },
                    [Step("sys:group", null, null, [Step("sys:simpleIf", new() { ["condition"] = "$={it} == \"y\"" }, null, [Step("sys:continue")])]), Append("s", "it")]),
            ],
        },
        // Literal text stays text, compute keeps its result type, expressions see current values, delay defaults to 100 ms.
        "valuesAndDefaults" => new XAction
        {
            Variables = [V("s", ActionVarType.String), V("u"), V("txt", ActionVarType.String), V("len"), V("joined"),
                new() { Key = "n", DefaultValue = "4" }, new() { Key = "k", Type = ActionVarType.Int, DefaultValue = "5" }, V("sum")],
            Steps =
            [
                Assign("s", "007"),
                Assign("u", "+5"),
                Assign("txt", "abc"),
                Step("sys:compute", new() { ["expression"] = "{txt}.Length" }, new() { ["output"] = "len" }),
                Step("sys:compute", new() { ["expression"] = "$={txt} + \"-\" + {s}" }, new() { ["output"] = "joined" }),
                Step("sys:evalexpression", new() { ["expression"] = "$={u}.Trim('+')" }, new() { ["output"] = "trimmed" }),
                Step("sys:compute", new() { ["expression"] = "{n} + {k}" }, new() { ["output"] = "sum" }),
                Step("sys:delay"),
            ],
        },
        // Steps whose code declares a local, twice in one block.
        "sameStepTwice" => new XAction
        {
            Variables = [V("j"), V("a"), V("b"), V("e1"), V("e2"), V("m1"), V("m2"), V("h1"), V("h2")],
            Steps =
            [
                Assign("j", """{"x":{"y":7},"z":"q"}"""),
                Step("sys:jsonExtract", new() { ["data"] = Var("j"), ["p0"] = "x.y" }, new() { ["v0"] = "a" }),
                Step("sys:jsonExtract", new() { ["data"] = Var("j"), ["p0"] = "z" }, new() { ["v0"] = "b" }),
                Step("sys:checkPathExists", new() { ["path"] = Path.GetTempPath() }, new() { ["isExists"] = "e1" }),
                Step("sys:checkPathExists", new() { ["path"] = TempDir }, new() { ["isExists"] = "e2" }),
                Step("sys:fileOperation", new() { ["type"] = "makeDir", ["path"] = TempDir }),
                Step("sys:fileOperation", new() { ["type"] = "deleteEmptyFolder", ["path"] = TempDir }),
                Step("sys:MsgBox", new() { ["message"] = "one" }, new() { ["result"] = "m1" }),
                Step("sys:MsgBox", new() { ["message"] = "two" }, new() { ["okOrYes"] = "m2" }),
                Step("sys:http", new() { ["url"] = "http://127.0.0.1/a" }, new() { ["content"] = "h1" }),
                Step("sys:http", new() { ["url"] = "http://127.0.0.1/b", ["expireSeconds"] = 5 }, new() { ["content"] = "h2" }),
            ],
        },
        // skipErr groups (at the top and inside a loop) and a group left early by break.
        "groups" => new XAction
        {
            Variables = [V("err", ActionVarType.String), V("err2", ActionVarType.String), V("a"), V("b")],
            Steps =
            [
                Step("sys:group", new() { ["skipErr"] = true }, new() { ["errorMessage"] = "err" },
                    [Step("sys:readFile", new() { ["path"] = Path.Combine(TempDir, "missing.txt") }, new() { ["txt"] = "a" }), Assign("b", "not reached")]),
                Step("sys:repeat", new() { ["count"] = 2 }, null,
                [
                    Step("sys:group", new() { ["skipErr"] = true }, new() { ["errorMessage"] = "err2" },
                        [Step("sys:readFile", new() { ["path"] = Path.Combine(TempDir, "missing.txt") }, new() { ["txt"] = "a" })]),
                ]),
                Step("sys:group", null, null,
                    [Assign("a", "1"), Step("sys:simpleIf", new() { ["condition"] = true }, null, [Step("sys:break")]), Assign("b", "2")]),
                Assign("c", "after"),
            ],
        },
        // A stop inside a group inside nested loops ends the whole action.
        "stopInLoop" => new XAction
        {
            Steps =
            [
                Assign("a", "1"),
                Step("sys:repeat", new() { ["count"] = 3 }, null,
                [
                    Step("sys:each", new() { ["input"] = "p,q" }, null,
                        [Step("sys:group", null, null, [Step("sys:stop", new() { ["return"] = "done" })]), Assign("b", "x")]),
                    Assign("b", "y"),
                ]),
                Assign("c", "z"),
            ],
        },
        "subProgram" => new XAction
        {
            Variables = [V("x"), V("total"), V("doubled")],
            Steps =
            [
                Assign("x", "$=2"),
                Step("sys:subprogram", new() { ["subProgram"] = "add", ["var:a"] = "$=x", ["var:b"] = "$=3" }, new() { ["var:sum"] = "total", ["isSuccess"] = "ok" }),
                Step("sys:subprogram", new() { ["subProgram"] = "check" }, new() { ["var:e"] = "exists" }),
                // A text value for an Int input: the sub-program computes with the declared type.
                Step("sys:subprogram", new() { ["subProgram"] = "double", ["var:x"] = "21" }, new() { ["var:y"] = "doubled" }),
            ],
            SubPrograms =
            [
                new SubProgram
                {
                    // The sys:subprogram steps select a sub-program by this name through their
                    // subProgram input. Inputs are passed as var:a and var:b, and the result is
                    // read back through var:sum, which needs sum to be marked IsOutput.
                    Name = "add",
                    // The JsonObject variable keeps this sub-program from compiling; its each loop then runs interpreted.
                    Variables = [V("a"), V("b"), new ActionVariable { Key = "sum", IsOutput = true }, V("obj", ActionVarType.JsonObject)],
                    Steps =
                    [
                        Step("sys:compute", new() { ["expression"] = "{a} + {b}" }, new() { ["output"] = "sum" }),
                        Step("sys:each", new() { ["input"] = "x,y" }, null, [Step("sys:compute", new() { ["expression"] = "{sum} * 2" }, new() { ["output"] = "sum" })]),
                    ],
                },
                new SubProgram
                {
                    Name = "check",
                    Variables = [new ActionVariable { Key = "e", IsOutput = true }],
                    Steps = [Step("sys:checkPathExists", new() { ["path"] = $"$=@\"{Path.GetTempPath()}\"" }, new() { ["isExists"] = "e" })],
                },
                new SubProgram
                {
                    Name = "double",
                    Variables = [V("x", ActionVarType.Int), new ActionVariable { Key = "y", IsOutput = true }],
                    Steps = [Step("sys:compute", new() { ["expression"] = "{x} * 2" }, new() { ["output"] = "y" })],
                },
            ],
        },
        // A failing step ends the run with its message; later steps do not run.
        "failure" => new XAction
        {
            Steps =
            [
                Assign("a", "1"),
                Step("sys:fileOperation", new() { ["type"] = "deleteFile", ["path"] = Path.Combine(TempDir, "missing.txt") }),
                Assign("b", "2"),
            ],
        },
        // If on an empty text and on a Bool, regex flags bound to a variable.
        "boolInputs" => new XAction
        {
            Variables = [V("s", ActionVarType.String), new() { Key = "b", Type = ActionVarType.Bool, DefaultValue = "true" }, V("r1"), V("r2"), V("m")],
            Steps =
            [
                Step("sys:if", new() { ["condition"] = Var("s") }, null, [Assign("r1", "then")], [Assign("r1", "else")]),
                Step("sys:if", new() { ["condition"] = Var("b") }, null, [Assign("r2", "then")], [Assign("r2", "else")]),
                Step("sys:regexExtract", new() { ["data"] = "12ab", ["pattern"] = "[A-Z]+", ["ignoreCase"] = Var("b") }, new() { ["match1"] = "m" }),
            ],
        },
        // Inputs from a variable or a $= expression; a JSON path that matches nothing.
        "expressionInputs" => new XAction
        {
            Variables = [new() { Key = "pat", Type = ActionVarType.String, DefaultValue = @"\d+" }, new() { Key = "expr", Type = ActionVarType.String, DefaultValue = "{a} + 1" },
                new() { Key = "a", Type = ActionVarType.Int, DefaultValue = "4" }, V("m1"), V("m2"), V("e"), V("j"), V("sum")],
            Steps =
            [
                Step("sys:regexExtract", new() { ["data"] = "ab12", ["pattern"] = Var("pat") }, new() { ["match1"] = "m1" }),
                Step("sys:regexExtract", new() { ["data"] = "ab34", ["pattern"] = "$={pat}" }, new() { ["match1"] = "m2" }),
                Step("sys:checkPathExists", new() { ["path"] = $"$=@\"{Path.GetTempPath()}\"" }, new() { ["isExists"] = "e" }),
                Step("sys:fileOperation", new() { ["type"] = "makeDir", ["path"] = $"$=@\"{TempDir}\"" }),
                Step("sys:fileOperation", new() { ["type"] = "deleteEmptyFolder", ["path"] = TempDir }),
                Step("sys:jsonExtract", new() { ["data"] = """{"x":1}""", ["p0"] = "" }, new() { ["v0"] = "j" }),
                Step("sys:evalexpression", new() { ["expression"] = Var("expr") }, new() { ["output"] = "sum" }),
            ],
        },
        // Expressions emitted as C# (a bracketed right operand of - and /, text in single quotes); a variable named like a C# keyword.
        "nativeExpressions" => new XAction
        {
            Variables = [new() { Key = "a", Type = ActionVarType.Int, DefaultValue = "10" }, new() { Key = "b", Type = ActionVarType.Int, DefaultValue = "5" },
                new() { Key = "c", Type = ActionVarType.Int, DefaultValue = "3" }, V("d", ActionVarType.Int), V("e", ActionVarType.Int), V("r"), V("event", ActionVarType.String)],
            Steps =
            [
                Step("sys:compute", new() { ["expression"] = "{a} - ({b} - {c})" }, new() { ["output"] = "d" }),
                Step("sys:compute", new() { ["expression"] = "{a} / ({b} / {c})" }, new() { ["output"] = "e" }),
                Step("sys:if", new() { ["condition"] = "$={a} - ({b} - {c}) == 8" }, null, [Assign("r", "then")], [Assign("r", "else")]),
                Assign("event", "abc"),
                Step("sys:if", new() { ["condition"] = "$={event} == 'abc'" }, null, [Assign("r", "quoted")]),
            ],
        },
        // A failing step that keeps its failure in its outputs; the next step runs.
        "keptFailure" => new XAction
        {
            Variables = [V("txt"), V("ok"), V("err"), V("after")],
            Steps =
            [
                Step("sys:readFile", new() { ["path"] = Path.Combine(TempDir, "missing.txt"), ["stopIfFail"] = false }, new() { ["txt"] = "txt", ["isSuccess"] = "ok", ["errorMessage"] = "err" }),
                Assign("after", "done"),
            ],
        },
        _ => throw new ArgumentOutOfRangeException(nameof(family)),
    };

    /// <summary>Answers every request with its URL and timeout.</summary>
    private sealed class EchoHttp : IHttpOperations
    {
        /// <summary>
        /// Reports success with status 200 and content made of the URL, a space and ExpireSeconds.
        /// Any difference in how the two paths fill in the URL or the timeout therefore shows up in
        /// h1 and h2.
        /// </summary>
        public HttpResponseResult Execute(HttpRequestOptions options, Action<string>? logWarning = null) =>
            new() { IsSuccess = true, StatusCode = 200, Content = options.Url + " " + options.ExpireSeconds };

        /// <summary>
        /// Wraps the synchronous answer in a completed task, so sync and async callers get the same
        /// content.
        /// </summary>
        public Task<HttpResponseResult> ExecuteAsync(HttpRequestOptions options, Action<string>? logWarning = null) =>
            Task.FromResult(Execute(options, logWarning));
    }
}
