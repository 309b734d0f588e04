/*
 * Runs text steps through Run from CoreTestPrograms and checks their outputs: splitting, joining,
 * replacing, formatting, regex and JSON extraction, substring and padding, counters, character
 * codes and hashes. A final test checks that an invalid regex pattern fails the run before any
 * later step writes its output.
 */
using System.Security.Cryptography;
using static Quicker.ActionRuntime.Tests.Core.CoreTestPrograms;

namespace Quicker.ActionRuntime.Tests.Core;

public class TextStepTests
{
    [Fact]
    public void SplitReplaceJoinAndFormatTransformText()
    {
        // multiSeparator splits on each separator in ",\n;", and empty pieces are dropped, so
        // "a,,b;c" gives a, b and c. The "\\t" separator is the two characters backslash and t,
        // which escapeSeparator turns into a tab. @"\\n" keeps a literal backslash before n in the
        // result. Batch lines "a|1" and "b|||2" turn "a-b-c" into "1-2-c". D3 needs a number, and
        // $=7 supplies one, giving "id-007".
        var result = Run(
            Step("sys:splitString", new() { ["data"] = "a,,b;c", ["separator"] = ",\n;", ["multiSeparator"] = true }, new() { ["output"] = "parts" }),
            Step("sys:joinList", new() { ["list"] = Var("parts"), ["separator"] = "\\t", ["escapeSeparator"] = true }, new() { ["output"] = "joined" }),
            Step("sys:joinList", new() { ["list"] = Var("parts"), ["separator"] = @"\\n", ["escapeSeparator"] = true }, new() { ["output"] = "joinedBackslash" }),
            Step("sys:strReplace", new() { ["input"] = "Hello World", ["old"] = "world", ["new"] = "There", ["ignoreCase"] = true }, new() { ["output"] = "single" }),
            Step("sys:strReplace", new() { ["input"] = "a-b-c", ["type"] = "batch", ["batchReplaceData"] = "a|1\nb|||2" }, new() { ["output"] = "batch" }),
            Step("sys:strReplace", new() { ["input"] = "x12y345", ["old"] = @"\d+", ["new"] = "#", ["useRegex"] = true }, new() { ["output"] = "regex" }),
            Step("sys:formatString", new() { ["formatString"] = "{0}-{1:D3}", ["p0"] = "id", ["p1"] = "$=7" }, new() { ["output"] = "formatted" }));

        Assert.True(result.IsSuccess, result.ErrorMessage);
        var vars = result.OutputVars!;
        Assert.Equal(["a", "b", "c"], (IEnumerable<string>)vars["parts"]);
        Assert.Equal("a\tb\tc", vars["joined"]);
        Assert.Equal(@"a\nb\nc", vars["joinedBackslash"]);
        Assert.Equal("Hello There", vars["single"]);
        Assert.Equal("1-2-c", vars["batch"]);
        Assert.Equal("x#y#", vars["regex"]);
        Assert.Equal("id-007", vars["formatted"]);
    }

    [Fact]
    public void RegexAndJsonExtractionWriteConnectedOutputs()
    {
        // With getGroup "1", match1 and match2 hold the two capture groups of the first match, "a"
        // and "1". Without it, matches lists every match and match2 is the second match, "22".
        // With no match, isSuccess is false and match1 is empty. In the JSON step, n comes back as
        // a long, and [*] gives a list of the tag values.
        var result = Run(
            Step("sys:regexExtract", new() { ["data"] = "a=1, b=22", ["pattern"] = @"(\w)=(\d+)", ["getGroup"] = "1" }, new() { ["match1"] = "key", ["match2"] = "num", ["isSuccess"] = "found" }),
            Step("sys:regexExtract", new() { ["data"] = "a=1, b=22", ["pattern"] = @"\d+" }, new() { ["matches"] = "all", ["match2"] = "second" }),
            Step("sys:regexExtract", new() { ["data"] = "abc", ["pattern"] = @"\d" }, new() { ["isSuccess"] = "none", ["match1"] = "empty" }),
            Step("sys:jsonExtract", new() { ["data"] = """{"user":{"name":"Ann","tags":["x","y"]},"n":3}""", ["p0"] = "user.name", ["p1"] = "n", ["p2"] = "user.tags[*]" },
                new() { ["v0"] = "name", ["v1"] = "n", ["v2"] = "tags" }));

        Assert.True(result.IsSuccess, result.ErrorMessage);
        var vars = result.OutputVars!;
        Assert.Equal(("a", "1", true), (vars["key"], vars["num"], vars["found"]));
        Assert.Equal(["1", "22"], (IEnumerable<string>)vars["all"]);
        Assert.Equal("22", vars["second"]);
        Assert.Equal((false, ""), (vars["none"], vars["empty"]));
        Assert.Equal(("Ann", 3L), (vars["name"], vars["n"]));
        Assert.Equal(["x", "y"], ((IEnumerable<object>)vars["tags"]).Select(Convert.ToString));
    }

    [Fact]
    public void StringProcessCountersCharInfoAndHashes()
    {
        // substring from index 2 of "abcdef" gives "cdef", and padLeft to width 3 with '0' turns
        // "7" into "007". In "ab 中\ncd" the counter expects 2 lines and 7 characters (a, b, space,
        // 中, newline, c, d), one of them Chinese. "A" is code 65, which is 41 in hex.
        var result = Run(
            Step("sys:stringProcess", new() { ["data"] = "abcdef", ["method"] = "substring", ["start"] = 2 }, new() { ["output"] = "sub" }),
            Step("sys:stringProcess", new() { ["data"] = "7", ["method"] = "padLeft", ["totalWidth"] = 3, ["paddingChar"] = "0" }, new() { ["output"] = "padded" }),
            Step("sys:textCounter", new() { ["content"] = "ab 中\ncd" }, new() { ["line"] = "lines", ["char"] = "chars", ["cnChar"] = "cn" }),
            Step("sys:charInfo", new() { ["char"] = "A" }, new() { ["unicodeNum"] = "code", ["unicodeHex"] = "hex" }),
            Step("sys:enc", new() { ["operation"] = "hash_md5", ["input"] = "abc" }, new() { ["output"] = "md5" }),
            Step("sys:enc", new() { ["operation"] = "hash_hmac", ["input"] = "abc", ["key"] = "k" }, new() { ["hex"] = "hmac" }));

        Assert.True(result.IsSuccess, result.ErrorMessage);
        var vars = result.OutputVars!;
        Assert.Equal(("cdef", "007"), (vars["sub"], vars["padded"]));
        Assert.Equal((2, 7, 1), (vars["lines"], vars["chars"], vars["cn"]));
        Assert.Equal((65, "41"), (vars["code"], vars["hex"]));
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", vars["md5"]);
        // The expected HMAC is computed here with HMACSHA256, key "k" and data "abc", as lowercase
        // hex.
        Assert.Equal(Convert.ToHexStringLower(HMACSHA256.HashData("k"u8, "abc"u8)), vars["hmac"]);
    }

    [Fact]
    public void BadRegexEndsTheRunWithAnError()
    {
        // "(" is an unbalanced group, so the extract step fails and the following assign must not
        // run.
        var result = Run(
            Step("sys:regexExtract", new() { ["data"] = "abc", ["pattern"] = "(" }, new() { ["match1"] = "m" }),
            Step("sys:assign", new() { ["input"] = "x" }, new() { ["output"] = "after" }));

        Assert.False(result.IsSuccess);
        Assert.False(string.IsNullOrEmpty(result.ErrorMessage));
        Assert.False(result.OutputVars!.ContainsKey("after"));
    }
}
