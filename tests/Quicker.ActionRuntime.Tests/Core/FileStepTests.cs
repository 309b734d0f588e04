/*
 * Checks the file steps on a per-test temporary folder: writing, appending, reading, testing
 * paths, copying, listing, deleting, creating temp names, splitting and joining paths, and zip
 * round trips. The steps in each program run in order and depend on what earlier steps left on
 * disk. A last test shows that reading a missing file ends the run with an error.
 */
using Quicker.ActionRuntime.Abstractions.Models;
using static Quicker.ActionRuntime.Tests.Core.CoreTestPrograms;

namespace Quicker.ActionRuntime.Tests.Core;

public sealed class FileStepTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test has its own folder, deleted in Dispose.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("core-file-steps").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void WriteReadCheckAndOperateOnFiles()
    {
        var file = Path.Combine(_dir, "sub", "a.txt");
        // The first write goes into a "sub" folder that does not exist yet, so the write step has
        // to create it.
        var result = Run(new XAction
        {
            Steps =
            [
                Step("sys:WriteTextFile", new() { ["filePath"] = file, ["content"] = "one", ["addNewLine"] = true, ["newLineChars"] = "\n" }),
                Step("sys:WriteTextFile", new() { ["filePath"] = Var("file"), ["content"] = "two", ["appendMode"] = true }),
                Step("sys:readFile", new() { ["path"] = file }, new() { ["txt"] = "text", ["isSuccess"] = "readOk" }),
                Step("sys:checkPathExists", new() { ["path"] = file }, new() { ["isExists"] = "exists", ["isFile"] = "isFile", ["fileLength"] = "len" }),
                Step("sys:checkPathExists", new() { ["path"] = Path.Combine(_dir, "sub") }, new() { ["isFolder"] = "isFolder", ["fileCount"] = "count" }),
                Step("sys:fileOperation", new() { ["type"] = "copyInto", ["path"] = file, ["dstPath"] = Path.Combine(_dir, "copy") }),
                Step("sys:fileOperation", new() { ["type"] = "enumFiles", ["path"] = _dir, ["isAll"] = true, ["searchPattern"] = "*.txt" }, new() { ["files"] = "files" }),
                Step("sys:fileOperation", new() { ["type"] = "deleteFile", ["path"] = file }, new() { ["isSuccess"] = "deleted" }),
                Step("sys:checkPathExists", new() { ["path"] = file }, new() { ["isExists"] = "existsAfter" }),
                Step("sys:GenTempFilePath", new() { ["ext"] = "json" }, new() { ["filePath"] = "temp" }),
            ],
        }, new() { ["file"] = file });

        // Trace: "one" plus the "\n" newline, then "two" appended through the path held in initial
        // variable "file", gives "one\ntwo", which is 7 bytes.
        Assert.True(result.IsSuccess, result.ErrorMessage);
        var vars = result.OutputVars!;
        Assert.Equal(("one\ntwo", true), (vars["text"], vars["readOk"]));
        Assert.Equal((true, true, 7L), (vars["exists"], vars["isFile"], vars["len"]));
        // The folder holds one file because the copy has not been made yet at that step.
        Assert.Equal((true, 1), (vars["isFolder"], vars["count"]));
        // The recursive *.txt search finds a.txt and the copy in "copy", so two files.
        Assert.Equal(2, ((IEnumerable<string>)vars["files"]).Count());
        Assert.Equal((true, false), (vars["deleted"], vars["existsAfter"]));
        Assert.Equal(".json", Path.GetExtension((string)vars["temp"]));
        // GenTempFilePath only returns a name with the .json extension; it does not create the
        // file.
        Assert.False(File.Exists((string)vars["temp"]));
    }

    [Fact]
    public void PathExtractionAndZip()
    {
        var folder = Path.Combine(_dir, "docs");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "r.txt"), "zip me");
        var zip = Path.Combine(_dir, "docs.zip");
        // pathBreak keeps every dot in the name except the last extension in the stem; pathReplace
        // keeps the .txt extension while swapping the folder and base name.
        var result = Run(
            Step("sys:pathExtraction", new() { ["type"] = "pathBreak", ["path"] = "/x/y/report.tar.gz" }, new() { ["name"] = "name", ["nameNoExt"] = "stem", ["directory"] = "dir", ["extension"] = "ext" }),
            Step("sys:pathExtraction", new() { ["type"] = "changeExtension", ["path"] = "/x/a.txt", ["newExtension"] = ".md" }, new() { ["resultPath"] = "changed" }),
            Step("sys:pathExtraction", new() { ["type"] = "pathMerge", ["path"] = "/x", ["path2"] = "y", ["path3"] = "z.txt" }, new() { ["resultPath"] = "merged" }),
            Step("sys:pathExtraction", new() { ["type"] = "pathReplace", ["path"] = "/x/a.txt", ["newDir"] = "/q", ["newFileNameWithoutExt"] = "b" }, new() { ["resultPath"] = "replaced" }),
            Step("sys:zip", new() { ["type"] = "zip", ["sourcePath"] = folder, ["targetZipFile"] = zip }),
            Step("sys:zip", new() { ["type"] = "unzip", ["sourceZipFile"] = zip, ["outputPath"] = Path.Combine(_dir, "out") }));

        Assert.True(result.IsSuccess, result.ErrorMessage);
        var vars = result.OutputVars!;
        Assert.Equal(("report.tar.gz", "report.tar", "/x/y", ".gz"), (vars["name"], vars["stem"], vars["dir"], vars["ext"]));
        Assert.Equal(("/x/a.md", "/x/y/z.txt", "/q/b.txt"), (vars["changed"], vars["merged"], vars["replaced"]));
        // The search looks through all subfolders so the check holds whether or not the archive
        // stores files under a folder.
        Assert.Single(Directory.GetFiles(Path.Combine(_dir, "out"), "r.txt", SearchOption.AllDirectories));
    }

    [Fact]
    public void ReadingAMissingFileEndsTheRunWithAnError()
    {
        // No stopIfFail is given, so the failed read ends the run.
        var result = Run(Step("sys:readFile", new() { ["path"] = Path.Combine(_dir, "missing.txt") }, new() { ["txt"] = "text" }));

        Assert.False(result.IsSuccess);
        // The error message names the missing file.
        Assert.Contains("missing.txt", result.ErrorMessage);
    }
}
