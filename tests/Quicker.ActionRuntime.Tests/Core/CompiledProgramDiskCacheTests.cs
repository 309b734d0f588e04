/*
 * Checks that the compiled-program cache can store compiled assemblies in a folder and load them
 * again, keep working when the folder cannot be written, and purge entries that are out of date.
 * Each test gets its own temporary folder, created when the instance is made and deleted on
 * Dispose. The first test uses two caches on one folder to act like two processes and runs the
 * program that was loaded from disk.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Core.Compilation;
using CoreRuntime = Quicker.ActionRuntime.Core.ActionRuntime;

namespace Quicker.ActionRuntime.Tests.Core;

public sealed class CompiledProgramDiskCacheTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own folder.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("compile-cache").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void ANewCacheOnTheSameFolderLoadsTheStoredAssemblyInsteadOfCompiling()
    {
        var steps = CompiledProgramCacheTests.UniqueSteps();
        var first = new CompiledProgramCache(diskStore: new CompiledProgramDiskCacheStore(_dir));
        Assert.True(first.GetOrCompile(steps).IsSuccess);
        // One compile and one stored entry after the first request.
        Assert.Equal((1, 1), (first.CompileCount, first.DiskEntryCount));

        // As in a new process: nothing in memory, the same folder.
        var second = new CompiledProgramCache(diskStore: new CompiledProgramDiskCacheStore(_dir));
        var loaded = second.GetOrCompile(steps);

        // The second cache finds the stored assembly: no compile, one disk hit.
        Assert.Equal((0, 1), (second.CompileCount, second.DiskHitCount));
        var result = new CoreRuntime().ExecuteCompiled(new ActionExecutionPackage { Program = new() { Steps = steps } }, loaded.Runner!);
        Assert.Equal(steps[0].InputParams["input"].Value, result.OutputVars!["id"]);
    }

    [Fact]
    public void AFolderThatCannotBeWrittenStillGivesTheCompiledProgram()
    {
        // The store is built on a real folder, which is then replaced by a file of the same name
        // so any write to it fails.
        var root = Path.Combine(_dir, "cache");
        var store = new CompiledProgramDiskCacheStore(root);
        Directory.Delete(root);
        File.WriteAllText(root, "a file where the folder was");

        var compiled = new CompiledProgramCache(diskStore: store).GetOrCompile(CompiledProgramCacheTests.UniqueSteps());

        // A failing disk write still returns the program compiled in memory.
        Assert.True(compiled.IsSuccess);
        Assert.NotNull(compiled.Runner);
    }

    [Fact]
    public void PurgeRemovesStaleEntriesAndKeepsValidOnes()
    {
        var store = new CompiledProgramDiskCacheStore(_dir);
        Assert.True(new CompiledProgramCache(diskStore: store).GetOrCompile(CompiledProgramCacheTests.UniqueSteps()).IsSuccess);
        // ORPHAN.dll has no metadata file; OLD has metadata with old format and codegen versions
        // and a fingerprint that matches nothing.
        File.WriteAllBytes(Path.Combine(_dir, "ORPHAN.dll"), [1]);
        File.WriteAllBytes(Path.Combine(_dir, "OLD.dll"), [1]);
        File.WriteAllText(Path.Combine(_dir, "OLD.meta.json"), """{"FormatVersion":1,"CodegenVersion":1,"Fingerprint":"OLD","TypeName":"T"}""");

        // Both stale entries are removed, so the count is 2, and the entry compiled above stays.
        Assert.Equal(2, store.PurgeStaleEntries());
        Assert.Equal(1, store.EntryCount);
        Assert.False(File.Exists(Path.Combine(_dir, "OLD.meta.json")));
    }
}
