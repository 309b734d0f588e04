/*
 * Checks that compiling a program to script gives the same outputs as running it directly in
 * ActionRuntime. For each program family, the runtime's output variables are the expectation. The
 * compiled result is run once with its C# script and once with that script left null, and both the
 * output variables and the returned values are compared as normalized text.
 */
using System.Globalization;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.ScriptCompiler;
using static Quicker.ActionRuntime.Tests.Core.CoreTestPrograms;

namespace Quicker.ActionRuntime.Tests.ScriptCompiler;

/// <summary>Compile-then-execute (Roslyn C# and Jint JS) gives ActionRuntime's output variables.</summary>
public class ScriptCompileEquivalenceTests
{
    private static readonly ScriptExecutor Executor = new(null, null);

    [Theory]
    [InlineData("text")]
    [InlineData("extract")]
    [InlineData("flow")]
    [InlineData("literal")]
    public void CompiledScriptMatchesRuntime(string family)
    {
        var program = Program(family);
        var expected = Run(program).OutputVars!;
        var compiled = new ActionToScriptCompiler().Compile(program);
        Assert.NotNull(compiled.CSharpScript);

        // The second pass sets CSharpScript to null, leaving only the JavaScript in Script to run,
        // so one loop covers both forms.
        foreach (var csharp in new[] { compiled.CSharpScript, null })
        {
            // The package holds an empty program, so every output must come from the script
            // itself.
            var run = Executor.Execute(new ScriptExecutionRequest
            {
                Script = compiled.Script,
                CSharpScript = csharp,
                Package = new ActionExecutionPackage { Program = new XAction() },
            });

            Assert.True(run.Result.IsSuccess, run.Result.ErrorMessage);
            // Only keys the runtime produced are compared. A key the script did not set reads as
            // empty text.
            Assert.Equal(Normalize(expected, expected.Keys), Normalize(run.OutputVars!, expected.Keys));
            // Exported variables come back as the script's return values.
            Assert.Equal(Normalize(expected, run.Result.ReturnValues!.Keys), Normalize(run.Result.ReturnValues, run.Result.ReturnValues.Keys));
        }
    }

    /// <summary>
    /// Builds one program per family. In "text", "a,b,c" becomes "a-b-c", then "a-b-c|007",
    /// "a+b+c|007" and finally "A+B+C|007", with "007" kept as text. In the default flow family, n
    /// starts at 1 and doubles three times to 8. The first if then takes "let it be" and the second
    /// chooses "big", and each writes "xbig" then "ybig" to acc, leaving last as "ybig".
    /// </summary>
    private static XAction Program(string family) => family switch
    {
        "text" => new XAction
        {
            Steps =
            [
                Step("sys:assign", new() { ["input"] = "a,b,c" }, new() { ["output"] = "src" }),
                Step("sys:splitString", new() { ["data"] = Var("src"), ["separator"] = "," }, new() { ["output"] = "parts" }),
                Step("sys:joinList", new() { ["list"] = Var("parts"), ["separator"] = "-" }, new() { ["output"] = "joined" }),
                Step("sys:formatString", new() { ["formatString"] = "{0}|{1}", ["p0"] = Var("joined"), ["p1"] = "007" }, new() { ["output"] = "formatted" }),
                Step("sys:strReplace", new() { ["input"] = Var("formatted"), ["old"] = "-", ["new"] = "+" }, new() { ["output"] = "replaced" }),
                Step("sys:stringProcess", new() { ["data"] = Var("replaced"), ["method"] = "toUpper" }, new() { ["output"] = "upper" }),
            ],
        },
        // jsonExtract, regexExtract and the generic runStep fallback (sys:textCounter is not lowered).
        "extract" => new XAction
        {
            Steps =
            [
                Step("sys:assign", new() { ["input"] = "{\"a\":{\"b\":\"x1\"}}" }, new() { ["output"] = "json" }),
                Step("sys:jsonExtract", new() { ["data"] = Var("json"), ["p0"] = "a.b" }, new() { ["v0"] = "b" }),
                Step("sys:regexExtract", new() { ["data"] = "id=42;id=7", ["pattern"] = @"id=(\d+)", ["getGroup"] = "1" }, new() { ["match1"] = "id" }),
                Step("sys:textCounter", new() { ["content"] = Var("json") }, new() { ["char"] = "chars" }),
            ],
        },
        // Literal texts that look numeric: more digits than a JS number holds, and digits replaced in a text.
        "literal" => new XAction
        {
            Steps =
            [
                Step("sys:assign", new() { ["input"] = "9007199254740993" }, new() { ["output"] = "big" }),
                Step("sys:strReplace", new() { ["input"] = "since 2023", ["old"] = "2023", ["new"] = "2024" }, new() { ["output"] = "year" }),
            ],
        },
        // Declared defaults, repeat with a count output, a boolean $= condition, if/else and each.
        _ => new XAction
        {
            Variables = [new() { Key = "n", Type = ActionVarType.Int, DefaultValue = "1" }],
            Steps =
            [
                Step("sys:repeat", new() { ["count"] = 3 }, new() { ["count"] = "i" },
                    [Step("sys:compute", new() { ["expression"] = "{n}*2" }, new() { ["output"] = "n" })]),
                Step("sys:assign", new() { ["input"] = "true" }, new() { ["output"] = "flag" }),
                Step("sys:if", new() { ["condition"] = "$={flag}" }, null,
                    [Step("sys:assign", new() { ["input"] = "let it be" }, new() { ["output"] = "outlet" })]),
                Step("sys:if", new() { ["condition"] = "$={n} > 5" }, null,
                    [Step("sys:assign", new() { ["input"] = "big" }, new() { ["output"] = "size" })],
                    [Step("sys:assign", new() { ["input"] = "small" }, new() { ["output"] = "size" })]),
                Step("sys:each", new() { ["input"] = "x,y" }, new() { ["item"] = "it" },
                [
                    Step("sys:formatString", new() { ["formatString"] = "{0}{1}", ["p0"] = Var("it"), ["p1"] = Var("size") }, new() { ["output"] = "acc" }),
                    Step("sys:assign", new() { ["input"] = Var("acc") }, new() { ["output"] = "last" }),
                ]),
            ],
        },
    };

    /// <summary>
    /// Turns both sides into sorted "key=value" lines over the same keys, looking keys up without
    /// regard to case, and a missing key gives an empty value. ToDictionary throws if two keys
    /// differ only in case.
    /// </summary>
    private static string[] Normalize<T>(IEnumerable<KeyValuePair<string, T>> vars, IEnumerable<string> keys)
    {
        var map = vars.ToDictionary(pair => pair.Key, pair => (object?)pair.Value, StringComparer.OrdinalIgnoreCase);
        return keys.Order(StringComparer.OrdinalIgnoreCase)
            .Select(key => key + "=" + Text(map.GetValueOrDefault(key)))
            .ToArray();
    }

    /// <summary>
    /// Renders every value as one culture-independent text so that both script results compare
    /// equal to the runtime's: booleans in lower case, numbers in the invariant culture, and lists
    /// joined with "|". The string case must stay before IEnumerable, because a string is also a
    /// sequence of characters and would otherwise be joined character by character.
    /// </summary>
    private static string Text(object? value) => value switch
    {
        null => string.Empty,
        bool b => b ? "true" : "false",
        string s => s,
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        System.Collections.IEnumerable list => string.Join("|", list.Cast<object?>().Select(Text)),
        _ => value.ToString() ?? string.Empty,
    };
}
