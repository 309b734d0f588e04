namespace Quicker.ActionRuntime.Core.Compilation;

/// <summary>程序编译缓存观测指标。</summary>
public sealed class CompiledProgramCacheStats
{
    /// <summary>L1 内存缓存条目数。</summary>
    public int MemoryEntryCount { get; init; }

    /// <summary>L1 内存缓存命中次数（累计）。</summary>
    public int MemoryHitCount { get; init; }

    /// <summary>L2 磁盘缓存命中次数（累计）。</summary>
    public int DiskHitCount { get; init; }

    /// <summary>Roslyn 真实编译次数（累计）。</summary>
    public int CompileCount { get; init; }

    /// <summary>磁盘缓存条目数（dll 数量）。</summary>
    public int DiskEntryCount { get; init; }

    /// <summary>L1 内存缓存最大条目数。</summary>
    public int MaxEntries { get; init; }

    /// <summary>L2 磁盘缓存目录；未启用持久缓存时为 null。</summary>
    public string? DiskCacheDirectory { get; init; }
}
