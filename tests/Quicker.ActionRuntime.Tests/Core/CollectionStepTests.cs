/*
 * Runs small programs through the module-only runtime to check list and dictionary steps,
 * including how a failing operation reports its error. Each program passes its result on to the
 * next step by variable name, so the steps depend on running in order. The final variables are
 * then compared with values traced by hand.
 */
using static Quicker.ActionRuntime.Tests.Core.CoreTestPrograms;

namespace Quicker.ActionRuntime.Tests.Core;

public class CollectionStepTests
{
    [Fact]
    public void ListOperationsChangeTheListVariableInPlaceAndReadIt()
    {
        // Trace: split gives [b,a,c]; append makes [b,a,c,d] with length 4; getAt -1 counts from
        // the end and gives "d"; sortDesc writes d,c,b,a to "sorted"; removeAt -7 is out of range
        // for four items, and with stopIfFail false its error goes to "error" while the run goes
        // on.
        var result = Run(
            Step("sys:splitString", new() { ["data"] = "b,a,c" }, new() { ["output"] = "list" }),
            Step("sys:listOperations", new() { ["type"] = "append", ["list"] = Var("list"), ["item"] = "d" }, new() { ["length"] = "count" }),
            Step("sys:listOperations", new() { ["type"] = "getAt", ["list"] = Var("list"), ["pos"] = -1 }, new() { ["value"] = "last" }),
            Step("sys:listOperations", new() { ["type"] = "sortDesc", ["list"] = Var("list") }, new() { ["value"] = "sorted" }),
            Step("sys:listOperations", new() { ["type"] = "removeAt", ["list"] = Var("list"), ["pos"] = -7, ["stopIfFail"] = false }, new() { ["errorMessage"] = "error" }));

        Assert.True(result.IsSuccess, result.ErrorMessage);
        var vars = result.OutputVars!;
        Assert.Equal((4, "d"), (vars["count"], vars["last"]));
        // The list variable keeps its unsorted order, so sortDesc hands back a sorted result and
        // does not reorder "list".
        Assert.Equal(["b", "a", "c", "d"], (IEnumerable<string>)vars["list"]);
        Assert.Equal(["d", "c", "b", "a"], (IEnumerable<string>)vars["sorted"]);
        Assert.False(string.IsNullOrEmpty((string)vars["error"]));
    }

    [Fact]
    public void DictOperationsBuildSetAndReadADictionary()
    {
        // The leading "?" is dropped and "x%3Dy" is percent-decoded, giving b = "x=y". The last
        // step repeats the missing-key lookup without stopIfFail false, so it ends the run.
        var result = Run(
            Step("sys:dictOperations", new() { ["type"] = "queryStringToDict", ["queryString"] = "?a=1&b=x%3Dy" }, new() { ["value"] = "dict" }),
            Step("sys:dictOperations", new() { ["type"] = "set", ["dict"] = Var("dict"), ["key"] = "c", ["value"] = "3" }),
            Step("sys:dictOperations", new() { ["type"] = "get", ["dict"] = Var("dict"), ["key"] = "b" }, new() { ["value"] = "b" }),
            Step("sys:dictOperations", new() { ["type"] = "keyList", ["dict"] = Var("dict") }, new() { ["value"] = "keys" }),
            Step("sys:dictOperations", new() { ["type"] = "get", ["dict"] = Var("dict"), ["key"] = "missing", ["stopIfFail"] = false }, new() { ["errorMessage"] = "error" }),
            Step("sys:dictOperations", new() { ["type"] = "get", ["dict"] = Var("dict"), ["key"] = "missing" }));

        // The run fails, but OutputVars is still filled with what earlier steps wrote.
        Assert.False(result.IsSuccess);
        var vars = result.OutputVars!;
        // The error captured by the step with stopIfFail false is the same text the failing final
        // step ends the run with.
        Assert.Equal(result.ErrorMessage, vars["error"]);
        Assert.Equal("x=y", vars["b"]);
        // Keys are compared in insertion order: a and b from the query string, then c from set.
        Assert.Equal(["a", "b", "c"], ((IEnumerable<object>)vars["keys"]).Select(Convert.ToString));
    }
}
