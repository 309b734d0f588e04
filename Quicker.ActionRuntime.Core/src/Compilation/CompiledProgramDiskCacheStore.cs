/*
 * Stores each entry as a pair of files, <fingerprint>.dll and <fingerprint>.meta.json, in one flat
 * directory. Save writes both under temporary names and then moves them into place. TryLoad
 * accepts an entry only when both files exist and the meta matches the format version, codegen
 * version and fingerprint; it then builds a runner from the bytes. PurgeStaleEntries deletes pairs
 * whose meta fails these checks and dll files left without a valid meta.
 */
using System.Text.Json;
using Quicker.ActionRuntime.Abstractions.Compilation;

namespace Quicker.ActionRuntime.Core.Compilation;

/// <summary>程序编译结果的持久磁盘缓存（L2）。</summary>
public sealed class CompiledProgramDiskCacheStore
{
    /// <summary>
    /// Entries written with another value are rejected by TryLoad and deleted by PurgeStaleEntries.
    /// </summary>
    public const int FormatVersion = 1;

    private readonly string _rootDirectory;

    public CompiledProgramDiskCacheStore(string rootDirectory)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(rootDirectory);
        _rootDirectory = Path.GetFullPath(rootDirectory);
        Directory.CreateDirectory(_rootDirectory);
    }

    public string RootDirectory => _rootDirectory;

    public int EntryCount
    {
        get
        {
            if (!Directory.Exists(_rootDirectory))
                return 0;
            // Counts dll files only, so a dll without its meta is still counted; the directory is
            // scanned on every read.
            return Directory.EnumerateFiles(_rootDirectory, "*.dll", SearchOption.TopDirectoryOnly).Count();
        }
    }

    /// <summary>清理无效或孤立的磁盘缓存条目；返回删除的文件组数。</summary>
    public int PurgeStaleEntries()
    {
        if (!Directory.Exists(_rootDirectory))
            return 0;

        var removed = 0;
        var validFingerprints = new HashSet<string>(StringComparer.Ordinal);

        foreach (var metaPath in Directory.EnumerateFiles(_rootDirectory, "*.meta.json", SearchOption.TopDirectoryOnly))
        {
            // Strips two extensions: "x.meta.json" becomes "x.meta" and then "x".
            var fingerprint = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(metaPath));
            if (string.IsNullOrWhiteSpace(fingerprint))
                continue;

            if (IsValidMetaFile(metaPath, fingerprint))
            {
                validFingerprints.Add(fingerprint);
                continue;
            }

            removed += DeleteEntryFiles(fingerprint);
        }

        // The second pass deletes dll files whose meta is missing or was found invalid above.
        foreach (var dllPath in Directory.EnumerateFiles(_rootDirectory, "*.dll", SearchOption.TopDirectoryOnly))
        {
            var fingerprint = Path.GetFileNameWithoutExtension(dllPath);
            if (string.IsNullOrWhiteSpace(fingerprint) || validFingerprints.Contains(fingerprint))
                continue;

            removed += DeleteEntryFiles(fingerprint);
        }

        return removed;
    }

    private bool IsValidMetaFile(string metaPath, string fingerprint)
    {
        try
        {
            var json = File.ReadAllText(metaPath);
            var meta = JsonSerializer.Deserialize<CompiledProgramDiskCacheMeta>(json);
            // Applies the same checks as TryLoad, and also requires a type name and an existing
            // dll.
            if (meta == null || meta.FormatVersion != FormatVersion || meta.CodegenVersion != CompiledProgramCodegenVersion.Current)
                return false;
            if (!string.Equals(meta.Fingerprint, fingerprint, StringComparison.Ordinal))
                return false;
            if (string.IsNullOrWhiteSpace(meta.TypeName))
                return false;

            var dllPath = GetDllPath(fingerprint);
            return File.Exists(dllPath);
        }
        catch
        {
            // Any read or parse error counts as invalid, so the entry is deleted.
            return false;
        }
    }

    private int DeleteEntryFiles(string fingerprint)
    {
        var removed = 0;
        foreach (var path in new[] { GetDllPath(fingerprint), GetMetaPath(fingerprint) })
        {
            if (!File.Exists(path))
                continue;

            File.Delete(path);
            removed++;
        }

        // Returns 1 per fingerprint that had at least one file deleted, so the purge total counts
        // groups rather than files. Exceptions from File.Delete propagate.
        return removed > 0 ? 1 : 0;
    }

    public bool TryLoad(string fingerprint, out DiskCacheEntry entry)
    {
        // entry is null whenever this returns false.
        entry = null!;
        if (string.IsNullOrWhiteSpace(fingerprint))
            return false;

        var dllPath = GetDllPath(fingerprint);
        var metaPath = GetMetaPath(fingerprint);
        if (!File.Exists(dllPath) || !File.Exists(metaPath))
            return false;

        CompiledProgramDiskCacheMeta? meta;
        byte[] bytes;
        try
        {
            var json = File.ReadAllText(metaPath);
            meta = JsonSerializer.Deserialize<CompiledProgramDiskCacheMeta>(json);
            // A version or fingerprint mismatch is a miss. The caller then compiles, and Save
            // overwrites both files.
            if (meta == null || meta.FormatVersion != FormatVersion || meta.CodegenVersion != CompiledProgramCodegenVersion.Current)
                return false;
            if (!string.Equals(meta.Fingerprint, fingerprint, StringComparison.Ordinal))
                return false;

            bytes = File.ReadAllBytes(dllPath);
        }
        catch
        {
            // Any read or parse exception becomes a miss.
            return false;
        }

        // A dll that cannot be turned into a runner is also a miss.
        if (!RoslynProgramCompiler.TryCreateRunner(bytes, meta.TypeName, out var runner, out _))
            return false;

        entry = new DiskCacheEntry(runner!, meta.TypeName!, bytes, meta.UnsupportedStepKeys);
        return true;
    }

    public void Save(string fingerprint, byte[] assemblyBytes, string typeName, IReadOnlyList<string>? unsupportedStepKeys = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(fingerprint);
        ArgumentNullException.ThrowIfNull(assemblyBytes);
        ArgumentException.ThrowIfNullOrWhiteSpace(typeName);

        Directory.CreateDirectory(_rootDirectory);

        var dllPath = GetDllPath(fingerprint);
        var metaPath = GetMetaPath(fingerprint);
        // A fresh suffix on each call keeps two concurrent saves of one fingerprint from writing
        // the same temporary file.
        var tempSuffix = "." + Guid.NewGuid().ToString("N") + ".tmp";
        var tempDll = dllPath + tempSuffix;
        var tempMeta = metaPath + tempSuffix;

        File.WriteAllBytes(tempDll, assemblyBytes);

        var meta = new CompiledProgramDiskCacheMeta
        {
            FormatVersion = FormatVersion,
            CodegenVersion = CompiledProgramCodegenVersion.Current,
            Fingerprint = fingerprint,
            TypeName = typeName,
            UnsupportedStepKeys = unsupportedStepKeys?.ToArray() ?? []
        };
        File.WriteAllText(tempMeta, JsonSerializer.Serialize(meta));

        // Each file gets its final name only after it is fully written. The dll is moved before
        // the meta, so on a first save the meta never exists without its dll.
        File.Move(tempDll, dllPath, overwrite: true);
        File.Move(tempMeta, metaPath, overwrite: true);
    }

    private string GetDllPath(string fingerprint) =>
        Path.Combine(_rootDirectory, fingerprint + ".dll");

    private string GetMetaPath(string fingerprint) =>
        Path.Combine(_rootDirectory, fingerprint + ".meta.json");

    /// <summary>
    /// Shape of the meta JSON, serialised with System.Text.Json default settings.
    /// </summary>
    private sealed class CompiledProgramDiskCacheMeta
    {
        public int FormatVersion { get; init; }

        public int CodegenVersion { get; init; }

        public string Fingerprint { get; init; } = string.Empty;

        public string TypeName { get; init; } = string.Empty;

        public string[] UnsupportedStepKeys { get; init; } = [];
    }

    public sealed class DiskCacheEntry
    {
        public DiskCacheEntry(ICompiledProgramRunner runner, string typeName, byte[] assemblyBytes, IReadOnlyList<string>? unsupportedStepKeys = null)
        {
            Runner = runner;
            TypeName = typeName;
            AssemblyBytes = assemblyBytes;
            // A null list of keys becomes an empty list.
            UnsupportedStepKeys = unsupportedStepKeys ?? [];
        }

        public ICompiledProgramRunner Runner { get; }

        public string TypeName { get; }

        public byte[] AssemblyBytes { get; }

        /// <summary>Step keys the stored program hands back to the interpreter.</summary>
        public IReadOnlyList<string> UnsupportedStepKeys { get; }
    }
}
