/*
 * Reads and writes text files, reports whether a path is a file or a folder, lists entries and
 * builds temp file paths. Every public operation first asks RuntimeServices for an
 * IFileTextBackend, and when one is registered the whole call is handed to it. Only otherwise does
 * it use the local file system, expanding the path with RuntimePathHelper.ExpandPath. Appends to
 * the same path are serialized through a per-path lock, while reads and plain writes take no lock.
 */
using System.Collections.Concurrent;
using System.Text;

namespace Quicker.ActionRuntime.Core.Operations;

public sealed class ReadTextOptions
{
    public string? EncodingName { get; init; }
}

public sealed class WriteTextOptions
{
    public string? EncodingName { get; init; }

    public bool AppendMode { get; init; }

    public bool AddNewLine { get; init; }

    /// <summary>
    /// When set, WriteText rewrites every line break in the content to these characters and also
    /// uses them for AddNewLine.
    /// </summary>
    public string? NewLineChars { get; init; }

    /// <summary>
    /// Only matters when the resolved encoding is a UTF8Encoding; without it, such text is written
    /// with no byte order mark.
    /// </summary>
    public bool AddUtf8Bom { get; init; }
}

public sealed class PathExistsInfo
{
    public bool IsExists { get; init; }

    public bool IsFile { get; init; }

    public bool IsFolder { get; init; }

    /// <summary>
    /// Length in bytes for a file, -1 for a folder, and 0 when nothing exists at the path.
    /// </summary>
    public long FileLength { get; init; }
}

public static class FileOperations
{
    /// <summary>
    /// One lock object per path, matched case-insensitively and created on the first append to that
    /// path.
    /// </summary>
    private static readonly ConcurrentDictionary<string, object> FileLocks = new(StringComparer.OrdinalIgnoreCase);

    public static string ReadText(string path, ReadTextOptions? options = null)
    {
        if (RuntimeServices.TryResolve<IFileTextBackend>(out var backend))
        {
            return backend.ReadText(path, options);
        }

        var fullPath = RuntimePathHelper.ExpandPath(path);
        if (string.IsNullOrEmpty(fullPath))
        {
            throw new InvalidOperationException("文件路径不能为空");
        }

        if (!File.Exists(fullPath))
        {
            throw new FileNotFoundException($"文件不存在：{fullPath}", fullPath);
        }

        // UTF-8 is used when no encoding name is given. Any read failure is rethrown as
        // InvalidOperationException that names only the file and keeps the original as the inner
        // exception.
        var encoding = RuntimePathHelper.ResolveEncoding(options?.EncodingName, Encoding.UTF8);

        try
        {
            return File.ReadAllText(fullPath, encoding);
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"读取文本文件 {Path.GetFileName(fullPath)} 失败。{ex.Message}", ex);
        }
    }

    public static void WriteText(string path, string? content, WriteTextOptions? options = null)
    {
        if (RuntimeServices.TryResolve<IFileTextBackend>(out var backend))
        {
            backend.WriteText(path, content, options);
            return;
        }

        options ??= new WriteTextOptions();
        var fullPath = RuntimePathHelper.ExpandPath(path);
        if (string.IsNullOrEmpty(fullPath))
        {
            throw new InvalidOperationException("要写入的文件路径为空，请检查配置。");
        }

        // A path that names an existing folder is refused before any content is prepared.
        if (Directory.Exists(fullPath))
        {
            throw new InvalidOperationException("输入的文件路径是一个目录，无法写入文件。");
        }

        // Normalizing comes before the added newline, so that newline is not rewritten; for
        // example, "a\r\nb" with NewLineChars "\n" and AddNewLine gives "a\nb\n". Without
        // NewLineChars, AddNewLine appends Environment.NewLine, and null content becomes just that
        // newline.
        if (!string.IsNullOrEmpty(options.NewLineChars))
        {
            content = NormalizeNewlines(content, options.NewLineChars);
        }

        if (options.AddNewLine)
        {
            content += string.IsNullOrEmpty(options.NewLineChars) ? Environment.NewLine : options.NewLineChars;
        }

        var encoding = RuntimePathHelper.ResolveEncoding(options.EncodingName, Encoding.UTF8);
        // Encoding.UTF8 writes a byte order mark, so a UTF-8 encoding is swapped for one without
        // it unless AddUtf8Bom is set.
        if (encoding is UTF8Encoding && !options.AddUtf8Bom)
        {
            encoding = new UTF8Encoding(false);
        }

        // Failures while creating the parent folder or while writing are both rethrown as
        // InvalidOperationException carrying the full path.
        try
        {
            RuntimePathHelper.EnsureParentDirectory(fullPath);
            if (options.AppendMode)
            {
                // The existence check and the write both happen inside the per-path lock, so two
                // appends to one path in this process cannot interleave or both take the create
                // branch.
                lock (FileLocks.GetOrAdd(fullPath.ToLowerInvariant(), _ => new object()))
                {
                    if (File.Exists(fullPath))
                    {
                        File.AppendAllText(fullPath, content ?? string.Empty, encoding);
                    }
                    else
                    {
                        File.WriteAllText(fullPath, content ?? string.Empty, encoding);
                    }
                }
            }
            else
            {
                File.WriteAllText(fullPath, content ?? string.Empty, encoding);
            }
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"写入文件{fullPath}出错：{ex.Message}", ex);
        }
    }

    /// <summary>
    /// Builds a name only and creates no file. "txt", ".txt" and "" all end in ".txt", giving
    /// "quicker_" plus 32 hex digits inside the system temp folder.
    /// </summary>
    public static string CreateTempPath(string ext = "txt")
    {
        if (RuntimeServices.TryResolve<IFileTextBackend>(out var backend))
        {
            return backend.CreateTempPath(ext);
        }

        if (string.IsNullOrEmpty(ext))
        {
            ext = ".txt";
        }

        if (!ext.StartsWith(".", StringComparison.Ordinal))
        {
            ext = "." + ext;
        }

        var tempFileName = $"quicker_{Guid.NewGuid():N}{ext}";
        return Path.Combine(Path.GetTempPath(), tempFileName);
    }

    public static PathExistsInfo CheckExists(string path)
    {
        if (RuntimeServices.TryResolve<IFileTextBackend>(out var backend))
        {
            return backend.CheckExists(path);
        }

        var fullPath = RuntimePathHelper.ExpandPath(path);
        // An empty path, or nothing at the path, gives all flags false and FileLength 0.
        if (string.IsNullOrEmpty(fullPath) || (!File.Exists(fullPath) && !Directory.Exists(fullPath)))
        {
            return new PathExistsInfo();
        }

        if (File.Exists(fullPath))
        {
            var fileInfo = new FileInfo(fullPath);
            return new PathExistsInfo
            {
                IsExists = true,
                IsFile = true,
                FileLength = fileInfo.Length
            };
        }

        return new PathExistsInfo
        {
            IsExists = true,
            IsFolder = true,
            FileLength = -1
        };
    }

    public static Dictionary<string, object?> CheckExistsMap(string path)
    {
        // Returns the same facts as CheckExists, flattened into a map whose keys can be looked up
        // in any case.
        var result = CheckExists(path);
        return new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
        {
            ["isExists"] = result.IsExists,
            ["isFile"] = result.IsFile,
            ["isFolder"] = result.IsFolder,
            ["fileLength"] = result.FileLength
        };
    }

    public static void DeleteFile(string path)
    {
        if (RuntimeServices.TryResolve<IFileTextBackend>(out var backend))
        {
            backend.DeleteFile(path);
            return;
        }

        var fullPath = RuntimePathHelper.ExpandPath(path);
        // A missing file is an error here, not a silent no-op.
        if (!File.Exists(fullPath))
        {
            throw new FileNotFoundException($"文件不存在：{fullPath}", fullPath);
        }

        File.Delete(fullPath);
    }

    public static string[] ListFiles(string directory, string pattern = "*", bool recursive = false)
    {
        if (RuntimeServices.TryResolve<IFileTextBackend>(out var backend))
        {
            return backend.ListFiles(directory, pattern, recursive);
        }

        var fullPath = RuntimePathHelper.ExpandPath(directory);
        var searchOption = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
        // Passes straight to Directory.GetFiles, so a missing folder throws
        // DirectoryNotFoundException, and recursive mode walks all subfolders.
        return Directory.GetFiles(fullPath, pattern, searchOption);
    }

    public static string[] ListDirectories(string directory, string pattern = "*", bool recursive = false)
    {
        if (RuntimeServices.TryResolve<IFileTextBackend>(out var backend))
        {
            return backend.ListDirectories(directory, pattern, recursive);
        }

        var fullPath = RuntimePathHelper.ExpandPath(directory);
        var searchOption = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
        return Directory.GetDirectories(fullPath, pattern, searchOption);
    }

    /// <summary>
    /// Folds CRLF first so it does not become two breaks, then lone CR, then replaces every LF; for
    /// example, "a\r\nb\rc" with "\r\n" becomes "a\r\nb\r\nc".
    /// </summary>
    private static string? NormalizeNewlines(string? input, string newline)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }

        return input
            .Replace("\r\n", "\n")
            .Replace("\r", "\n")
            .Replace("\n", newline);
    }
}
