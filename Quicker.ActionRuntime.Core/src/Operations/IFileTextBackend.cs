/*
 * Declares the file-system operations a backend must supply: reading and writing text with
 * optional options, existence checks, temp path creation, deletion, and listing files or
 * directories, which by default matches pattern "*" without recursion.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.File;

namespace Quicker.ActionRuntime.Core.Operations;

public interface IFileTextBackend
{
    string ReadText(string path, ReadTextOptions? options = null);
    void WriteText(string path, string content, WriteTextOptions? options = null);
    PathExistsInfo CheckExists(string path);
    string CreateTempPath(string ext = "txt");
    void DeleteFile(string path);
    string[] ListFiles(string directory, string pattern = "*", bool recursive = false);
    string[] ListDirectories(string directory, string pattern = "*", bool recursive = false);
}
