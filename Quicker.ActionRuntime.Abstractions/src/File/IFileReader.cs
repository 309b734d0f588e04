/*
 * File access contract: reading and writing text, creating temporary paths, checking paths, and
 * running general file operations described by option objects.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.File;

public interface IFileReader
{
    string ReadText(string path, string? encoding = null);
    void WriteText(string path, string content, WriteTextFileOptions options);
    string CreateTempPath(string? extension = null);
    PathCheckResult CheckPath(string path, PathCheckOptions options);
    FileOperationResult Operate(FileOperationOptions options);
}
