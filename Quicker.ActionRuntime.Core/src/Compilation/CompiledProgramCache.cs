/*
 * Maps a fingerprint of a step list and its variables to a compiled runner. Each lookup tries
 * memory, then remembered failures, then the optional disk store, and only then compiles through
 * ActionProgramCompiler. Successful runners go into the concurrent dictionaries and an LRU list
 * guarded by _lruSync, which evicts the least recently used entries once the cap is passed. Failed
 * fingerprints are remembered, so they are not compiled again until Clear. WarmFromProgram feeds
 * the main steps and every nested sub-program through the same GetOrCompile path.
 */
using System.Collections.Concurrent;
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Codegen;

namespace Quicker.ActionRuntime.Core.Compilation;

/// <summary>
/// 按指纹缓存已编译的程序 runner。支持 L1（内存）+ L2（磁盘）二级缓存。
/// </summary>
public sealed class CompiledProgramCache
{
    /// <summary>
    /// Cap used when the constructor receives zero or a negative number.
    /// </summary>
    public const int DefaultMaxEntries = 512;

    private readonly ConcurrentDictionary<string, ICompiledProgramRunner> _runners = new(StringComparer.Ordinal);
    /// <summary>
    /// Set of fingerprints whose compile failed; the byte value is never read.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _nonCompilable = new(StringComparer.Ordinal);
    /// <summary>
    /// Step keys each compiled runner reported as unsupported, handed back with every later hit.
    /// </summary>
    private readonly ConcurrentDictionary<string, IReadOnlyList<string>> _unsupportedStepKeys = new(StringComparer.Ordinal);
    /// <summary>
    /// Head is the least recently used fingerprint; _lruNodes finds a node without scanning. Both
    /// collections are touched only under _lruSync, because neither is thread-safe.
    /// </summary>
    private readonly LinkedList<string> _lruOrder = new();
    private readonly Dictionary<string, LinkedListNode<string>> _lruNodes = new(StringComparer.Ordinal);
    private readonly object _lruSync = new();
    private readonly StepCodeEmitterRegistry _registry;
    private readonly CompiledProgramDiskCacheStore? _diskStore;
    private readonly int _maxEntries;
    /// <summary>
    /// Raised with Interlocked; the getters read them without locking.
    /// </summary>
    private int _compileCount;
    private int _memoryHitCount;
    private int _diskHitCount;

    public CompiledProgramCache(
        StepCodeEmitterRegistry? registry = null,
        int maxEntries = DefaultMaxEntries,
        CompiledProgramDiskCacheStore? diskStore = null)
    {
        _registry = registry ?? StepCodeEmitterRegistry.CreateDefault();
        // For example, maxEntries 0 or -5 gives 512.
        _maxEntries = maxEntries > 0 ? maxEntries : DefaultMaxEntries;
        _diskStore = diskStore;
    }

    /// <summary>内存缓存条目数。</summary>
    public int EntryCount => _runners.Count;

    public int MaxEntries => _maxEntries;

    /// <summary>累计触发的 Roslyn 编译次数。</summary>
    public int CompileCount => _compileCount;

    /// <summary>L1 内存缓存命中次数。</summary>
    public int MemoryHitCount => _memoryHitCount;

    /// <summary>L2 磁盘缓存命中次数。</summary>
    public int DiskHitCount => _diskHitCount;

    /// <summary>磁盘缓存条目数（dll 数量）。</summary>
    public int DiskEntryCount => _diskStore?.EntryCount ?? 0;

    /// <summary>磁盘缓存目录；未启用持久缓存时为 null。</summary>
    public string? DiskCacheDirectory => _diskStore?.RootDirectory;

    /// <summary>获取缓存观测指标。</summary>
    public CompiledProgramCacheStats GetStats()
    {
        return new CompiledProgramCacheStats
        {
            MemoryEntryCount = EntryCount,
            MemoryHitCount = MemoryHitCount,
            DiskHitCount = DiskHitCount,
            CompileCount = CompileCount,
            DiskEntryCount = DiskEntryCount,
            DiskCacheDirectory = DiskCacheDirectory,
            MaxEntries = MaxEntries
        };
    }

    /// <summary>清空内存缓存与计数。</summary>
    public void Clear()
    {
        _runners.Clear();
        _nonCompilable.Clear();
        _unsupportedStepKeys.Clear();
        _compileCount = _memoryHitCount = _diskHitCount = 0;
        lock (_lruSync)
        {
            _lruOrder.Clear();
            _lruNodes.Clear();
        }
    }

    /// <summary>指定步骤列表与变量声明（与运行时实例有关），必要时编译。</summary>
    public ProgramCompilationResult GetOrCompile(
        IList<ActionStep> steps,
        IList<ActionVariable>? variables = null,
        string? typeName = null)
    {
        ArgumentNullException.ThrowIfNull(steps);

        // typeName is not part of the fingerprint, so the same steps requested under another type
        // name return the runner already cached.
        var fingerprint = ProgramCompileFingerprint.Compute(steps, variables);
        if (_runners.TryGetValue(fingerprint, out var cached))
        {
            Interlocked.Increment(ref _memoryHitCount);
            Touch(fingerprint);
            return new ProgramCompilationResult { IsSuccess = true, Runner = cached, UnsupportedStepKeys = _unsupportedStepKeys.GetValueOrDefault(fingerprint, []) };
        }

        // A remembered failure returns a result with no runner and does not call the compiler
        // again.
        if (_nonCompilable.ContainsKey(fingerprint))
            return new ProgramCompilationResult { IsSuccess = false };

        // The default name uses the first 12 characters of the fingerprint.
        var compileTypeName = typeName ?? "CompiledProgram_" + fingerprint[..12];

        // L2：尝试从磁盘加载编译好的 assembly
        if (_diskStore != null && _diskStore.TryLoad(fingerprint, out var entry))
        {
            Interlocked.Increment(ref _diskHitCount);
            _runners[fingerprint] = entry.Runner;
            _unsupportedStepKeys[fingerprint] = entry.UnsupportedStepKeys;
            RegisterEntry(fingerprint);
            return new ProgramCompilationResult { IsSuccess = true, Runner = entry.Runner, UnsupportedStepKeys = entry.UnsupportedStepKeys };
        }

        // 磁盘未命中才触发 Roslyn
        Interlocked.Increment(ref _compileCount);
        var result = ActionProgramCompiler.TryCompile(
            new ProgramCompileRequest
            {
                Steps = steps,
                Variables = variables,
                TypeName = compileTypeName
            },
            _registry);

        // Registering here can evict the oldest entries when the cap is passed.
        if (result.IsSuccess && result.Runner != null)
        {
            _runners[fingerprint] = result.Runner;
            _unsupportedStepKeys[fingerprint] = result.UnsupportedStepKeys;
            RegisterEntry(fingerprint);

            // 写磁盘缓存
            if (_diskStore != null &&
                result.AssemblyBytes is { Length: > 0 })
            {
                // TryLoad builds the runner from the type name stored in the meta file, so the
                // name the compiler reports is preferred.
                var persistedTypeName = result.CompiledTypeName ?? compileTypeName;
                try
                {
                    _diskStore.Save(fingerprint, result.AssemblyBytes, persistedTypeName, result.UnsupportedStepKeys);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    // The program compiled; a disk cache that cannot be written only loses the stored copy.
                }
            }
        }
        else
        {
            // Any failure is remembered, including success reported with no runner.
            _nonCompilable[fingerprint] = 0;
        }

        return result;
    }

    /// <summary>后台预编译 <see cref="XAction"/> 主步骤与子程序。</summary>
    /// <remarks>已缓存 miss/成功状态的 program，再次调用直接命中 cache.GetOrCompile 返回。</remarks>
    public int WarmFromProgram(XAction program)
    {
        ArgumentNullException.ThrowIfNull(program);

        // The return value is the net change in memory entries. Hits add nothing, and at capacity
        // each new entry evicts one, so the result can be zero.
        var before = _runners.Count;
        WarmSteps(program.Steps, program.Variables);
        WarmSubPrograms(program.SubPrograms);
        return _runners.Count - before;
    }

    /// <summary>
    /// Moves the fingerprint to the tail; a fingerprint missing from the list is left alone.
    /// </summary>
    private void Touch(string fingerprint)
    {
        lock (_lruSync)
        {
            if (!_lruNodes.TryGetValue(fingerprint, out var node))
                return;
            _lruOrder.Remove(node);
            _lruOrder.AddLast(node);
        }
    }

    /// <summary>
    /// Re-registering a fingerprint moves it to the tail. Afterwards, entries are evicted from the
    /// head while the runner count is above the cap. Example: cap 2 with A and B cached;
    /// registering C makes 3 entries, so A is removed from all three dictionaries.
    /// </summary>
    private void RegisterEntry(string fingerprint)
    {
        lock (_lruSync)
        {
            if (_lruNodes.TryGetValue(fingerprint, out var previous))
            {
                _lruOrder.Remove(previous);
                _lruNodes.Remove(fingerprint);
            }

            var node = _lruOrder.AddLast(fingerprint);
            _lruNodes[fingerprint] = node;

            while (_runners.Count > _maxEntries && _lruOrder.First != null)
            {
                var victim = _lruOrder.First.Value;
                _lruOrder.RemoveFirst();
                _lruNodes.Remove(victim);
                _runners.TryRemove(victim, out _);
                _unsupportedStepKeys.TryRemove(victim, out _);
                _nonCompilable.TryRemove(victim, out _);
            }
        }
    }

    /// <summary>
    /// Recurses as deep as the sub-programs are nested, and warms each one with its own variables.
    /// </summary>
    private void WarmSubPrograms(IList<SubProgram>? subPrograms)
    {
        if (subPrograms == null)
            return;

        foreach (var sub in subPrograms)
        {
            WarmSteps(sub.Steps, sub.Variables);
            WarmSubPrograms(sub.SubPrograms);
        }
    }

    /// <summary>
    /// Null or empty step lists are skipped.
    /// </summary>
    private void WarmSteps(IList<ActionStep>? steps, IList<ActionVariable>? variables = null)
    {
        if (steps == null || steps.Count == 0)
            return;

        GetOrCompile(steps, variables);
    }
}
