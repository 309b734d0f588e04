/*
 * Creates one process-wide cache the first time Shared is read, through a Lazy instance. The
 * directory is resolved only then, so later environment changes have no effect.
 */
namespace Quicker.ActionRuntime.Core.Compilation;

/// <summary>进程级编译缓存单例。</summary>
public static class CompiledProgramCacheHost
{
    private static readonly Lazy<CompiledProgramCache> SharedLazy = new(CreateShared);

    /// <summary>全局共享缓存；首次访问时按环境变量决定是否挂载磁盘缓存。</summary>
    public static CompiledProgramCache Shared => SharedLazy.Value;

    private static CompiledProgramCache CreateShared()
    {
        var directory = CompiledProgramCachePaths.ResolveDirectory();
        if (string.IsNullOrWhiteSpace(directory))
            return new CompiledProgramCache(diskStore: null);

        var diskStore = new CompiledProgramDiskCacheStore(directory);
        // Stale entries are deleted before the cache can load any of them.
        diskStore.PurgeStaleEntries();
        return new CompiledProgramCache(diskStore: diskStore);
    }
}
