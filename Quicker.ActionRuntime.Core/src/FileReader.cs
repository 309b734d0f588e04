/*
 * Reads and writes text files, builds temp file paths, inspects paths, and runs a set of file and
 * folder operations chosen by name, all through System.IO. ReadText and WriteText check their
 * input and rethrow any failure other than cancellation as an IOException that carries the file
 * name or path. Operate instead catches every exception and returns a failed FileOperationResult
 * holding the message. Append writes hold a process-wide lock per path, and other writes take no
 * lock. Encoding names go through RuntimePathHelper.ResolveEncoding with UTF-8 as the fallback.
 */
using System.Text;
using System.Collections.Concurrent;
using Quicker.ActionRuntime.Abstractions.Operations.File;

namespace Quicker.ActionRuntime.Core;

internal sealed class FileReader : IFileReader
{
    /// <summary>
    /// Static, so all FileReader instances share it. Entries are added on demand and never removed,
    /// so one lock object builds up for each distinct path that is appended to. Keys compare
    /// without regard to case and are also lowercased before lookup.
    /// </summary>
    private static readonly ConcurrentDictionary<string, object> FileLocks = new(StringComparer.OrdinalIgnoreCase);

    public string ReadText(string path, string encoding = null)
    {
        if (string.IsNullOrEmpty(path)) throw new ArgumentException("文件路径不能为空", nameof(path));
        // A missing file is reported as FileNotFoundException here, before the try block, so it is
        // not wrapped in IOException.
        if (!File.Exists(path)) throw new FileNotFoundException("文件不存在：" + path, path);
        // A null, blank, "auto" or unrecognised encoding name gives UTF-8 and does not raise an
        // error.
        var enc = RuntimePathHelper.ResolveEncoding(encoding, Encoding.UTF8);
        try { return File.ReadAllText(path, enc); }
        catch (Exception ex) when (ex is not OperationCanceledException) { throw new IOException($"读取文本文件 {Path.GetFileName(path)} 失败。{ex.Message}", ex); }
    }

    public void WriteText(string path, string content, WriteTextFileOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        // Null content writes an empty file, or appends nothing.
        if (content == null) content = string.Empty;
        if (string.IsNullOrEmpty(path)) throw new ArgumentException("要写入的文件路径为空，请检查配置。", nameof(path));
        // A path naming an existing directory is rejected before any directory is created or data
        // written.
        if (Directory.Exists(path)) throw new IOException("输入的文件路径是一个目录，无法写入文件。");
        // Normalising runs only when NewLineChars is set. For example, "a\r\nb\rc" with "\r\n"
        // becomes "a\r\nb\r\nc".
        if (!string.IsNullOrEmpty(options.NewLineChars)) content = NormalizeNewlines(content, options.NewLineChars);
        // The trailing newline is added after normalising, so it is never rewritten. It is
        // NewLineChars when that is set, otherwise Environment.NewLine.
        if (options.AddNewLine) content += string.IsNullOrEmpty(options.NewLineChars) ? Environment.NewLine : options.NewLineChars;
        var enc = RuntimePathHelper.ResolveEncoding(options.Encoding, Encoding.UTF8);
        // Any resolved UTF8Encoding, the fallback included, is swapped for one that writes no byte
        // order mark unless AddUtf8Bom is set.
        if (enc is UTF8Encoding && !options.AddUtf8Bom) enc = new UTF8Encoding(false);
        try
        {
            // Missing parent folders are created first, so writing to a path in a new folder
            // succeeds.
            RuntimePathHelper.EnsureParentDirectory(path);
            if (options.AppendMode)
            {
                // The existence check and the write share one lock, so concurrent appends to the
                // same path in this process cannot interleave. Non-append writes skip the lock.
                lock (FileLocks.GetOrAdd(path.ToLowerInvariant(), _ => new object()))
                {
                    if (File.Exists(path)) File.AppendAllText(path, content, enc);
                    else File.WriteAllText(path, content, enc);
                }
            }
            else File.WriteAllText(path, content, enc);
        }
        catch (Exception ex) when (ex is not OperationCanceledException) { throw new IOException("写入文件" + path + "出错：" + ex.Message, ex); }
    }

    /// <summary>
    /// Builds a path only and creates no file. An empty extension gives ".txt", and "csv" gives
    /// ".csv". The name is "quicker_" followed by 32 hex digits from the GUID.
    /// </summary>
    public string CreateTempPath(string extension = null)
    {
        var ext = extension;
        if (string.IsNullOrEmpty(ext)) ext = ".txt";
        if (!ext.StartsWith(".", StringComparison.Ordinal)) ext = "." + ext;
        return Path.Combine(Path.GetTempPath(), $"quicker_{Guid.NewGuid():N}{ext}");
    }

    public PathCheckResult CheckPath(string path, PathCheckOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        if (path == null) path = string.Empty;
        // A null, empty or missing path returns a result with Exists, IsFile and IsFolder all
        // false, and leaves the other fields unset.
        if (string.IsNullOrEmpty(path) || !(File.Exists(path) || Directory.Exists(path)))
            return new PathCheckResult { Exists = false, IsFile = false, IsFolder = false };
        if (File.Exists(path))
        {
            var info = new FileInfo(path);
            return new PathCheckResult { Exists = true, IsFile = true, IsFolder = false, FileLength = info.Length, CreateTime = info.CreationTime, EditTime = info.LastWriteTime, IsReadonly = info.Attributes.HasFlag(FileAttributes.ReadOnly), IsHidden = info.Attributes.HasFlag(FileAttributes.Hidden), IsSystem = info.Attributes.HasFlag(FileAttributes.System) };
        }
        var dirInfo = new DirectoryInfo(path);
        // FileLength is -1 for directories, which marks the result as a folder's and not a file's.
        var result = new PathCheckResult { Exists = true, IsFile = false, IsFolder = true, FileLength = -1, CreateTime = dirInfo.CreationTime, EditTime = dirInfo.LastWriteTime, IsReadonly = dirInfo.Attributes.HasFlag(FileAttributes.ReadOnly), IsHidden = dirInfo.Attributes.HasFlag(FileAttributes.Hidden), IsSystem = dirInfo.Attributes.HasFlag(FileAttributes.System) };
        if (options.IncludeDirectoryStats)
        {
            var fileCount = 0;
            long totalLength = 0;
            // Walks the whole subtree and counts every file at any depth. On large trees this can
            // be slow, and an enumeration error (for example, access denied) propagates to the
            // caller.
            foreach (var fileInfo in dirInfo.EnumerateFiles("*", SearchOption.AllDirectories)) { fileCount++; totalLength += fileInfo.Length; }
            // Rebuilds the result with every earlier field copied and the two statistics added.
            result = new PathCheckResult { Exists = result.Exists, IsFile = result.IsFile, IsFolder = result.IsFolder, FileLength = result.FileLength, CreateTime = result.CreateTime, EditTime = result.EditTime, IsReadonly = result.IsReadonly, IsHidden = result.IsHidden, IsSystem = result.IsSystem, FileCount = fileCount, TotalLength = totalLength };
        }
        return result;
    }

    /// <summary>
    /// Operation names match without regard to case. A null operation, path or destination becomes
    /// an empty string. Any exception thrown by an operation becomes a failed result carrying its
    /// message.
    /// </summary>
    public FileOperationResult Operate(FileOperationOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        var op = options.OperationType ?? string.Empty;
        var path = options.Path ?? string.Empty;
        var dstPath = options.DestinationPath ?? string.Empty;
        try
        {
            switch (op.ToLowerInvariant())
            {
                case "deletefile": return DeleteFile(path);
                case "deleteemptyfolder": return DeleteEmptyFolder(path);
                case "makedir": return MakeDir(path);
                case "createfile": return CreateFile(path);
                case "copyto": return CopyTo(path, dstPath, options.Overwrite);
                case "copyinto": return CopyInto(path, dstPath, options.Overwrite);
                case "copyfile": return CopyFile(path, dstPath, options.Overwrite);
                case "movefile": return MoveFile(path, dstPath, options.Overwrite);
                case "moveinto": return MoveInto(path, dstPath, options.Overwrite);
                case "rename": return Rename(path, dstPath, options.Overwrite);
                // "moveto" and "rename" run the same code.
                case "moveto": return Rename(path, dstPath, options.Overwrite);
                case "enumfiles": return EnumFiles(path, options);
                case "enumdirs": return EnumDirs(path, options);
                // These shell and recycle-bin names are recognised but always return a failure
                // result.
                case "copyintowithshell":
                case "moveintowithshell":
                case "recycle":
                case "recyclenoui":
                    return FileOperationResult.Fail("操作类型 " + op + " 在 ActionRuntime 中尚未支持。");
                default:
                    return FileOperationResult.Fail("不支持的操作类型：" + op);
            }
        }
        catch (Exception ex) { return FileOperationResult.Fail(ex.Message); }
    }

    /// <summary>
    /// A missing file fails with a message and does not throw.
    /// </summary>
    private static FileOperationResult DeleteFile(string path) { if (!File.Exists(path)) return FileOperationResult.Fail("文件不存在：" + path); File.Delete(path); return FileOperationResult.Ok(); }
    /// <summary>
    /// Non-recursive delete, so a folder that is not empty throws, and Operate turns that into a
    /// failure.
    /// </summary>
    private static FileOperationResult DeleteEmptyFolder(string path) { Directory.Delete(path); return FileOperationResult.Ok(); }
    private static FileOperationResult MakeDir(string path) { Directory.CreateDirectory(path); return FileOperationResult.Ok(); }
    /// <summary>
    /// File.Create truncates an existing file to zero length. The handle is disposed at once so the
    /// file is not left open.
    /// </summary>
    private static FileOperationResult CreateFile(string path) { RuntimePathHelper.EnsureParentDirectory(path); File.Create(path).Dispose(); return FileOperationResult.Ok(); }
    /// <summary>
    /// Copies files only and creates the destination's parent folder. A directory source throws.
    /// </summary>
    private static FileOperationResult CopyTo(string path, string dstPath, bool overwrite) { RuntimePathHelper.EnsureParentDirectory(dstPath); File.Copy(path, dstPath, overwrite); return FileOperationResult.Ok(); }
    /// <summary>
    /// The destination is treated as a folder and the source name is appended. For example,
    /// C:\a\x.txt into D:\out becomes D:\out\x.txt.
    /// </summary>
    private static FileOperationResult CopyInto(string path, string dstDirectory, bool overwrite) { Directory.CreateDirectory(dstDirectory); var target = Path.Combine(dstDirectory, Path.GetFileName(path)); return CopyFile(path, target, overwrite); }
    /// <summary>
    /// Directory sources are copied recursively into dstPath. Files go through File.Copy, which
    /// throws on an existing target unless overwrite is set.
    /// </summary>
    private static FileOperationResult CopyFile(string path, string dstPath, bool overwrite) { if (Directory.Exists(path)) { CopyDirectory(path, dstPath, overwrite); return FileOperationResult.Ok(); } RuntimePathHelper.EnsureParentDirectory(dstPath); File.Copy(path, dstPath, overwrite); return FileOperationResult.Ok(); }
    /// <summary>
    /// A move is a copy followed by deleting the source, so it also works across volumes. If the
    /// copy throws, the source is left in place.
    /// </summary>
    private static FileOperationResult MoveFile(string path, string dstPath, bool overwrite) { var copied = CopyFile(path, dstPath, overwrite); if (!copied.IsSuccess) return copied; if (Directory.Exists(path)) Directory.Delete(path, true); else File.Delete(path); return FileOperationResult.Ok(); }
    private static FileOperationResult MoveInto(string path, string dstDirectory, bool overwrite) { Directory.CreateDirectory(dstDirectory); var target = Path.Combine(dstDirectory, Path.GetFileName(path)); return MoveFile(path, target, overwrite); }
    /// <summary>
    /// For a directory, overwrite first deletes the whole existing target tree, then moves. For a
    /// file, an existing target without overwrite fails and does not throw.
    /// </summary>
    private static FileOperationResult Rename(string path, string dstPath, bool overwrite) { if (Directory.Exists(path)) { if (Directory.Exists(dstPath) && !overwrite) return FileOperationResult.Fail("目标已存在：" + dstPath); if (Directory.Exists(dstPath)) Directory.Delete(dstPath, true); Directory.Move(path, dstPath); return FileOperationResult.Ok(); } RuntimePathHelper.EnsureParentDirectory(dstPath); if (File.Exists(dstPath) && !overwrite) return FileOperationResult.Fail("目标已存在：" + dstPath); File.Move(path, dstPath, overwrite); return FileOperationResult.Ok(); }
    /// <summary>
    /// Returns full paths. The pattern defaults to "*", and subfolders are searched only when
    /// IncludeSubdirectories is set.
    /// </summary>
    private static FileOperationResult EnumFiles(string path, FileOperationOptions options) { var pattern = options.SearchPattern ?? "*"; var searchOption = options.IncludeSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly; var files = Directory.GetFiles(path, pattern, searchOption); return FileOperationResult.Ok(files.ToList()); }
    private static FileOperationResult EnumDirs(string path, FileOperationOptions options) { var pattern = options.SearchPattern ?? "*"; var searchOption = options.IncludeSubdirectories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly; var dirs = Directory.GetDirectories(path, pattern, searchOption); return FileOperationResult.Ok(dirs.ToList()); }
    /// <summary>
    /// Creates each target level before copying, so empty subfolders are also recreated.
    /// </summary>
    private static void CopyDirectory(string sourceDir, string targetDir, bool overwrite) { Directory.CreateDirectory(targetDir); foreach (var file in Directory.GetFiles(sourceDir)) { var targetFile = Path.Combine(targetDir, Path.GetFileName(file)); File.Copy(file, targetFile, overwrite); } foreach (var dir in Directory.GetDirectories(sourceDir)) CopyDirectory(dir, Path.Combine(targetDir, Path.GetFileName(dir)), overwrite); }
    /// <summary>
    /// CRLF becomes LF first, then lone CR becomes LF, then every LF becomes the target. This order
    /// keeps CRLF from turning into two line breaks.
    /// </summary>
    private static string NormalizeNewlines(string input, string newline) { if (string.IsNullOrEmpty(input)) return input; return input.Replace("\r\n", "\n", StringComparison.Ordinal).Replace('\r', '\n').Replace("\n", newline, StringComparison.Ordinal); }
}
