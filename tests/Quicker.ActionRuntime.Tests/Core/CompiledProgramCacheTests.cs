/*
 * Checks the compiled-program cache: one compile per distinct step list, hits for repeats, no
 * entry kept for a failed compile, and a reset through Clear. A second test shows that moving a
 * step between the if branch, the else branch and after the if gives a different cache entry. A
 * third test warms the runtime's cache for a main program and its sub-program and then runs it on
 * the compiled path.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Compilation;
using static Quicker.ActionRuntime.Tests.Core.CoreTestPrograms;
using CoreRuntime = Quicker.ActionRuntime.Core.ActionRuntime;

namespace Quicker.ActionRuntime.Tests.Core;

/// <summary>
/// Shares the "CompiledCache" collection with other tests that use compiled programs, so xUnit runs
/// them one after another.
/// </summary>
[Collection("CompiledCache")]
public class CompiledProgramCacheTests
{
    /// <summary>
    /// A fresh Guid in the input makes every call a different program, so no entry left by an
    /// earlier test can match it.
    /// </summary>
    internal static List<ActionStep> UniqueSteps() =>
        [Step("sys:assign", new() { ["input"] = Guid.NewGuid().ToString("N") }, new() { ["output"] = "id" })];

    [Fact]
    public void CompilesOnceThenHitsUntilCleared()
    {
        var cache = new CompiledProgramCache();
        var steps = UniqueSteps();
        // A sub-program step with an empty name cannot be compiled, which gives a failing program
        // for the cache to handle.
        var noName = new List<ActionStep> { Step("sys:subprogram", new() { ["subProgram"] = "" }) };

        Assert.True(cache.GetOrCompile(steps).IsSuccess);
        Assert.True(cache.GetOrCompile(steps).IsSuccess);
        Assert.False(cache.GetOrCompile(noName).IsSuccess);
        Assert.False(cache.GetOrCompile(noName).IsSuccess);
        // Trace: steps compile once and hit once; noName fails twice and is compiled both times,
        // so compiles = 2, hits = 1, and only the successful program is stored.
        Assert.Equal((2, 1, 1), (cache.CompileCount, cache.MemoryHitCount, cache.EntryCount));

        cache.Clear();
        // Clear empties the entries and also resets the compile counter to zero.
        Assert.Equal((0, 0), (cache.EntryCount, cache.CompileCount));
        Assert.True(cache.GetOrCompile(steps).IsSuccess);
        Assert.Equal(1, cache.CompileCount);
    }

    [Fact]
    public void AStepInTheElseBranchOrAfterTheIfIsAnotherProgramThanOneInTheIfBranch()
    {
        var cache = new CompiledProgramCache();
        var child = UniqueSteps()[0];
        var after = UniqueSteps()[0];
        ActionStep If(List<ActionStep>? then, List<ActionStep>? otherwise) => Step("sys:if", new() { ["condition"] = true }, null, then, otherwise);
        // Six programs that differ only in where child and after sit; if any two shared a cache
        // key, fewer than six compiles would be counted.
        List<ActionStep>[] programs = [[If([child], null)], [If(null, [child])], [If([child], null), after], [If([child, after], null)], [If(null, [child]), after], [If(null, [child, after])]];

        Assert.All(programs, steps => Assert.True(cache.GetOrCompile(steps).IsSuccess));
        Assert.Equal(programs.Length, cache.CompileCount);
    }

    [Fact]
    public void WarmCompiledProgramCacheCompilesMainAndSubProgramsOnce()
    {
        var program = new XAction
        {
            Steps = UniqueSteps(),
            SubPrograms = [new SubProgram { Name = "sub", Steps = UniqueSteps() }],
        };
        var runtime = new CoreRuntime();

        // The return value counts the programs compiled by this call: the main program plus one
        // sub-program gives 2, and a second call finds both cached and gives 0.
        Assert.Equal(2, runtime.WarmCompiledProgramCache(program));
        Assert.Equal(0, runtime.WarmCompiledProgramCache(program));
        var result = runtime.ExecuteAuto(new ActionExecutionPackage { Program = program });
        Assert.Equal(RuntimeExecutionMode.DynamicCompiled, result.ExecutionMode);
        // The run output equals the Guid text put in by UniqueSteps, so the compiled program ran
        // and produced the expected value.
        Assert.Equal(program.Steps[0].InputParams["input"].Value, result.OutputVars!["id"]);
    }
}
