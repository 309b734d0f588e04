/*
 * Feeds single compiler-style JavaScript lines, wrapped in a main(ctx) function, to the transpiler
 * and checks that the C# contains the expected rewrite. Cases cover string quoting, let and const
 * typing, regex groups read through an indexer, and Number and Math calls. They also cover object
 * literals becoming anonymous objects or dictionaries when a key is not an identifier, @-escaped
 * C# keywords, for-of loops, strict equality, and braces inside strings or comments.
 */
using Quicker.ActionRuntime.ScriptCompiler;

namespace Quicker.ActionRuntime.Tests.ScriptCompiler;

public class JavaScriptToCSharpTranspilerTests
{
    [Theory]
    [InlineData("ctx.vars.outlet = ctx.interpolate('$$let it be {total}');", "ctx.vars.outlet = ctx.Interpolate(\"$$let it be {total}\");")]
    [InlineData("let __i_1 = 0;", "int __i_1 = 0;")]
    [InlineData("const __regex_2 = ctx.text.regexGroups(ctx.vars.s, 'a(b)');", "var __regex_2 = ctx.Text.RegexGroups(ctx.vars.s, \"a(b)\");")]
    [InlineData("ctx.vars.m = __regex_2.match1;", "ctx.vars.m = __regex_2[\"match1\"];")]
    [InlineData("ctx.vars.i = Math.max(0, Number(3) - 1) + Number(0);", "ctx.vars.i = Math.Max(0, Convert.ToDouble(3) - 1) + Convert.ToDouble(0);")]
    [InlineData("ctx.runStep('k', { 'is-ok': 'a', data: ctx.vars.x }, { char: 'v' });", "ctx.RunStep(\"k\", new Dictionary<string, object?> { [\"is-ok\"] = \"a\", [\"data\"] = ctx.vars.x }, new { @char = \"v\" });")]
    [InlineData("ctx.runStep('k', {});", "ctx.RunStep(\"k\");")]
    [InlineData("for (const __item_1 of ctx.coerceItems(ctx.vars.p)) {\n    }", "foreach (var __item_1 in ctx.CoerceItems(ctx.vars.p)) {")]
    [InlineData("return { a: ctx.vars.a };", "return new { a = ctx.vars.a };")]
    [InlineData("ctx.vars.out = ctx.vars.in;\n    return { out: ctx.vars.out };", "ctx.vars.@out = ctx.vars.@in;\n  return new { @out = ctx.vars.@out };")]
    [InlineData("ctx.runStep('k', { data: 'a' + ctx.vars.x + 'b' });", "ctx.RunStep(\"k\", new { data = \"a\" + ctx.vars.x + \"b\" });")]
    [InlineData("ctx.vars.a = '}';\n    ctx.vars.b = 'c';", "ctx.vars.b = \"c\";")]
    [InlineData("// don't close } here\n    ctx.vars.b = 'c';", "ctx.vars.b = \"c\";")]
    [InlineData("ctx.vars.same = ctx.vars.a === ctx.vars.b && ctx.vars.c !== '===';", "ctx.vars.same = ctx.vars.a == ctx.vars.b && ctx.vars.c != \"===\";")]
    public void TranspilesCompilerLine(string javaScript, string expected)
    {
        // Only a substring is checked. In the brace cases the following statement just has to
        // survive, which shows that the "}" in a string or comment did not close main.
        Assert.True(JavaScriptToCSharpTranspiler.TryTranspile("function main(ctx) {\n    " + javaScript + "\n}", out var csharp));
        Assert.Contains(expected, csharp);
    }
}
