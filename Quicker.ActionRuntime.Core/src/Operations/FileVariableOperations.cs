/*
 * Maps a text operation key to a FileOperationKind and carries out that file-system action on
 * expanded paths, reporting outcomes as FileOperationResult values rather than exceptions. Execute
 * first hands the request to a registered IFileOperations service if one resolves. Only when none
 * is registered does it reject unsupported kinds, expand both paths through RuntimePathHelper and
 * dispatch to a private helper. Any exception a helper throws is caught there and turned into a
 * failure carrying the exception message. The copy and move helpers share CopyFile, which recurses
 * through CopyDirectory when the source is a folder.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

public static class FileVariableOperations
{
    /// <summary>
    /// Matching ignores case and surrounding whitespace, so " CopyTo " gives CopyTo. Null becomes
    /// an empty key and, like any unknown key, maps to Unsupported; the shell and recycle keys map
    /// there too but get their own message in Execute.
    /// </summary>
    public static FileOperationKind ParseOperation(string? operationKey)
    {
        return (operationKey ?? string.Empty).Trim().ToLowerInvariant() switch
        {
            "deletefile" => FileOperationKind.DeleteFile,
            "deleteemptyfolder" => FileOperationKind.DeleteEmptyFolder,
            "makedir" => FileOperationKind.MakeDir,
            "createfile" => FileOperationKind.CreateFile,
            "copyto" => FileOperationKind.CopyTo,
            "copyinto" => FileOperationKind.CopyInto,
            "copyfile" => FileOperationKind.CopyFile,
            "movefile" => FileOperationKind.MoveFile,
            "moveinto" => FileOperationKind.MoveInto,
            "rename" or "moveto" => FileOperationKind.Rename,
            "enumfiles" => FileOperationKind.EnumFiles,
            "enumdirs" => FileOperationKind.EnumDirs,
            "copyintowithshell" or "moveintowithshell" or "recycle" or "recyclenoui" => FileOperationKind.Unsupported,
            _ => FileOperationKind.Unsupported
        };
    }

    public static FileOperationResult Execute(FileOperationRequest request)
    {
        // A resolved service receives the whole request, so the null check and all local handling
        // below run only when no service is registered.
        if (RuntimeServices.TryResolve<IFileOperations>(out var ops))
            return ops.Execute(request);

        ArgumentNullException.ThrowIfNull(request);

        if (request.Operation == FileOperationKind.Unsupported)
        {
            // The raw OperationKey is used here, not the trimmed lowercase form, so the shell and
            // recycle message appears only when the key was already lowercase and unpadded; any
            // other spelling gets the generic message.
            var key = request.OperationKey ?? "(empty)";
            if (key is "copyintowithshell" or "moveintowithshell" or "recycle" or "recyclenoui")
                return FileOperationResult.Fail($"操作类型 {key} 在 ActionRuntime 中尚未支持。");
            return FileOperationResult.Fail($"不支持的操作类型：{key}");
        }

        // Null paths become empty strings before expansion, and destPath is expanded even for
        // operations that use only the source.
        var path = RuntimePathHelper.ExpandPath(request.SourcePath ?? string.Empty);
        var destPath = RuntimePathHelper.ExpandPath(request.DestPath ?? string.Empty);

        try
        {
            return request.Operation switch
            {
                FileOperationKind.DeleteFile => DeleteFile(path),
                FileOperationKind.DeleteEmptyFolder => DeleteEmptyFolder(path),
                FileOperationKind.MakeDir => MakeDir(path),
                FileOperationKind.CreateFile => CreateFile(path),
                FileOperationKind.CopyTo => CopyTo(path, destPath, request.Overwrite),
                FileOperationKind.CopyInto => CopyInto(path, destPath, request.Overwrite),
                FileOperationKind.CopyFile => CopyFile(path, destPath, request.Overwrite),
                FileOperationKind.MoveFile => MoveFile(path, destPath, request.Overwrite),
                FileOperationKind.MoveInto => MoveInto(path, destPath, request.Overwrite),
                FileOperationKind.Rename => Rename(path, destPath, request.Overwrite),
                FileOperationKind.EnumFiles => EnumFiles(path, request),
                FileOperationKind.EnumDirs => EnumDirs(path, request),
                _ => FileOperationResult.Fail($"不支持的操作类型：{request.OperationKey ?? "(empty)"}")
            };
        }
        catch (Exception ex)
        {
            // Only the message is kept; the exception type and stack trace are dropped.
            return FileOperationResult.Fail(ex.Message);
        }
    }

    private static FileOperationResult DeleteFile(string path)
    {
        FileOperations.DeleteFile(path);
        return FileOperationResult.Ok();
    }

    private static FileOperationResult DeleteEmptyFolder(string path)
    {
        // Without the recursive flag this fails on a non-empty folder, and that failure returns
        // through the catch in Execute.
        Directory.Delete(path);
        return FileOperationResult.Ok();
    }

    private static FileOperationResult MakeDir(string path)
    {
        Directory.CreateDirectory(path);
        return FileOperationResult.Ok();
    }

    private static FileOperationResult CreateFile(string path)
    {
        // Missing parent folders are created first so File.Create can succeed; disposing the
        // stream at once leaves an empty file, truncating one that already exists.
        RuntimePathHelper.EnsureParentDirectory(path);
        using var stream = File.Create(path);
        return FileOperationResult.Ok();
    }

    private static FileOperationResult CopyTo(string path, string destPath, bool overwrite)
    {
        // The destination is the full target file name here, and File.Copy fails for a folder
        // source, unlike CopyFile.
        RuntimePathHelper.EnsureParentDirectory(destPath);
        File.Copy(path, destPath, overwrite);
        return FileOperationResult.Ok();
    }

    private static FileOperationResult CopyInto(string path, string destDirectory, bool overwrite)
    {
        Directory.CreateDirectory(destDirectory);
        // For example, copying C:\a\b.txt into D:\out targets D:\out\b.txt.
        var targetPath = Path.Combine(destDirectory, Path.GetFileName(path));
        return CopyFile(path, targetPath, overwrite);
    }

    private static FileOperationResult CopyFile(string path, string destPath, bool overwrite)
    {
        if (Directory.Exists(path))
        {
            CopyDirectory(path, destPath, overwrite);
        }
        else
        {
            RuntimePathHelper.EnsureParentDirectory(destPath);
            File.Copy(path, destPath, overwrite);
        }

        return FileOperationResult.Ok();
    }

    private static FileOperationResult MoveFile(string path, string destPath, bool overwrite)
    {
        // The move is a copy followed by a delete, so if the copy throws, the source is left in
        // place.
        CopyFile(path, destPath, overwrite);
        if (Directory.Exists(path))
            Directory.Delete(path, true);
        else
            File.Delete(path);
        return FileOperationResult.Ok();
    }

    private static FileOperationResult MoveInto(string path, string destDirectory, bool overwrite)
    {
        Directory.CreateDirectory(destDirectory);
        var targetPath = Path.Combine(destDirectory, Path.GetFileName(path));
        return MoveFile(path, targetPath, overwrite);
    }

    private static FileOperationResult Rename(string path, string destPath, bool overwrite)
    {
        if (Directory.Exists(path))
        {
            // With overwrite set, an existing destination folder is deleted recursively before the
            // move.
            if (Directory.Exists(destPath) && !overwrite)
                return FileOperationResult.Fail($"目标已存在：{destPath}");
            if (Directory.Exists(destPath))
                Directory.Delete(destPath, true);
            Directory.Move(path, destPath);
            return FileOperationResult.Ok();
        }

        RuntimePathHelper.EnsureParentDirectory(destPath);
        // This check returns a readable failure instead of the exception File.Move would throw
        // when the target exists.
        if (File.Exists(destPath) && !overwrite)
            return FileOperationResult.Fail($"目标已存在：{destPath}");
        File.Move(path, destPath, overwrite);
        return FileOperationResult.Ok();
    }

    private static FileOperationResult EnumFiles(string path, FileOperationRequest request)
    {
        var pattern = request.Pattern ?? "*";
        // The listing runs even when IncludeFileList is false, in which case the result carries no
        // data; a null pattern means "*".
        var files = FileOperations.ListFiles(path, pattern, request.Recursive);
        if (!request.IncludeFileList)
            return FileOperationResult.Ok();

        return FileOperationResult.Ok(new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
        {
            ["files"] = files
        });
    }

    private static FileOperationResult EnumDirs(string path, FileOperationRequest request)
    {
        var pattern = request.Pattern ?? "*";
        var dirs = FileOperations.ListDirectories(path, pattern, request.Recursive);
        if (!request.IncludeDirList)
            return FileOperationResult.Ok();

        // The directory list is stored under the key "files", the same key EnumFiles uses.
        return FileOperationResult.Ok(new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
        {
            ["files"] = dirs
        });
    }

    /// <summary>
    /// Copies every file at one level, then recurses into each subfolder, creating the matching
    /// subfolder under destDir. With overwrite false, an existing file makes File.Copy throw and
    /// leaves the copy partly done.
    /// </summary>
    private static void CopyDirectory(string sourceDir, string destDir, bool overwrite)
    {
        Directory.CreateDirectory(destDir);
        foreach (var file in Directory.GetFiles(sourceDir))
        {
            var destFile = Path.Combine(destDir, Path.GetFileName(file));
            File.Copy(file, destFile, overwrite);
        }

        foreach (var dir in Directory.GetDirectories(sourceDir))
            CopyDirectory(dir, Path.Combine(destDir, Path.GetFileName(dir)), overwrite);
    }
}
