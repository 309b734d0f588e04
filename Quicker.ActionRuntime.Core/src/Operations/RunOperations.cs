/*
 * Starts a program, document or command and reports what the request asked for: process id, main
 * window handle and title, console output and exit code. Unless a host service is registered,
 * Execute expands the path, tries fallback paths and splits a command line typed into the path.
 * StartProcess and its helpers then build the start info, and the outputs are collected into a
 * case-insensitive dictionary. Redirected output, credentials and environment variables each
 * switch UseShellExecute off. Every exception becomes a failure result naming the file.
 */
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

public static class RunOperations
{
    private const string StoreAppPrefix = "StoreApp:";
    /// <summary>
    /// 10,000 × 60 × 60 = 36,000,000 ms, ten hours: the longest CaptureConsoleOutput waits for
    /// exit.
    /// </summary>
    private const int ExitWaitTimeoutMs = 10_000 * 60 * 60;

    public static RunResult Execute(RunRequest request)
    {
        if (RuntimeServices.TryResolve<IRunOperations>(out var service))
            return service.Execute(request);

        ArgumentNullException.ThrowIfNull(request);
        var fileName = RuntimePathHelper.ExpandPath(request.Path).Trim();
        if (string.IsNullOrEmpty(fileName))
            return RunResult.Fail("路径或命令不能为空。");

        var arguments = ExpandArguments(request.Arguments);
        var alternativePath = request.AlternativePath;

        if (IsUwpStoreAppPath(fileName))
            return RunResult.Fail("UWP StoreApp paths require Quicker desktop and are not supported in ActionRuntime.");

        // Fallback paths are tried first; the path is split into a command line only if the result
        // still does not exist.
        fileName = ResolveExecutablePath(fileName, alternativePath);
        SplitInlineCommand(ref fileName, ref arguments);

        var needRedirectingOutput = request.IncludeStdout || request.IncludeStderr || request.IncludeStdoutOnly;
        // A process object is needed only when something must be read from it or waited on;
        // otherwise starting is the whole result.
        var needStart = request.IncludePid
                        || request.IncludeMainWinHandle
                        || request.IncludeMainWinTitle
                        || request.IncludeExitCode
                        || needRedirectingOutput
                        || request.WaitExit;

        try
        {
            using var process = StartProcess(request, fileName, arguments, needRedirectingOutput);
            if (!needStart)
                return RunResult.Ok();

            // Process.Start may return no process, e.g. when the shell hands a document to an
            // already running program. StartProcess has already thrown for the wait options, so
            // this covers the remaining outputs.
            if (process == null)
                return RunResult.Fail("无法获得进程对象，所以无法得到Pid。");

            var outputs = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
            if (request.IncludePid)
                outputs["pid"] = process.Id;
            if (request.IncludeMainWinHandle || request.IncludeMainWinTitle)
            {
                // Gives the new program a moment to create its main window; the handle and title
                // can still be zero and empty.
                Thread.Sleep(50);
                if (request.IncludeMainWinHandle)
                    outputs["mainWinHandle"] = (int)process.MainWindowHandle;
                if (request.IncludeMainWinTitle)
                    outputs["mainWinTitle"] = process.MainWindowTitle;
            }

            // Capturing also waits for exit, for up to ten hours, so the waits below usually find
            // the process finished.
            if (needRedirectingOutput)
                CaptureConsoleOutput(process, request, outputs);

            if (request.WaitExit && !process.HasExited)
                process.WaitForExit();
            // ExitCode is readable only after exit, so this waits without a limit even when
            // WaitExit is off.
            if (request.IncludeExitCode)
            {
                if (!process.HasExited)
                    process.WaitForExit();
                outputs["exitCode"] = process.ExitCode;
            }

            return RunResult.Ok(outputs);
        }
        catch (Exception ex)
        {
            return RunResult.Fail("运行 " + fileName + " 失败：\r\n" + ex.Message);
        }
    }

    /// <summary>
    /// True for names starting with "StoreApp:" and for names ending in "!App" that do not go
    /// through shell:appsFolder. For example, "Pkg_abc!App" is rejected, while
    /// "shell:appsFolder\Pkg_abc!App" is left to the shell.
    /// </summary>
    internal static bool IsUwpStoreAppPath(string path)
        => path.StartsWith(StoreAppPrefix, StringComparison.OrdinalIgnoreCase)
           || (path.EndsWith("!App", StringComparison.OrdinalIgnoreCase)
               && !path.Contains("shell:appsFolder", StringComparison.OrdinalIgnoreCase));

    private static string ExpandArguments(string? arguments)
    {
        if (string.IsNullOrEmpty(arguments))
            return string.Empty;
        return arguments.Contains('%') ? Environment.ExpandEnvironmentVariables(arguments) : arguments;
    }

    /// <summary>
    /// Keeps the primary path when it exists or no alternatives are given. Otherwise alternatives
    /// are read one per line, trimmed, unquoted and expanded, and the first existing one wins. If
    /// none exists, the original name is returned so the start error names it.
    /// </summary>
    private static string ResolveExecutablePath(string fileName, string? alternativePaths)
    {
        if (PathExists(fileName) || string.IsNullOrWhiteSpace(alternativePaths))
            return fileName;

        foreach (var candidate in alternativePaths.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var expanded = RuntimePathHelper.ExpandPath(candidate.Trim().Trim('"'));
            if (PathExists(expanded))
                return expanded;
        }
        return fileName;
    }

    /// <summary>
    /// Splits a whole command line typed as the path into a file and arguments. This happens only
    /// when no arguments were given, the name contains a space, is not a quicker: link and is not
    /// an existing path, so an existing path with spaces stays whole.
    /// </summary>
    private static void SplitInlineCommand(ref string fileName, ref string arguments)
    {
        if (!string.IsNullOrEmpty(arguments)
            || string.IsNullOrEmpty(fileName)
            || !fileName.Contains(' ')
            || fileName.StartsWith("quicker:", StringComparison.OrdinalIgnoreCase)
            || PathExists(fileName))
            return;

        var raw = fileName;
        if (raw.StartsWith('"'))
        {
            // "C:\My Tools\a.exe" -v gives the file C:\My Tools\a.exe and the arguments -v; with
            // only an opening quote nothing changes.
            if (raw.Count(c => c == '"') >= 2)
            {
                var closingQuoteIndex = raw.IndexOf('"', 1);
                fileName = raw.Substring(1, closingQuoteIndex - 1);
                if (raw.Length > closingQuoteIndex + 1)
                    arguments = raw.Substring(closingQuoteIndex + 1).TrimStart();
            }
            return;
        }

        // Unquoted names split at the first space: "notepad a.txt" gives notepad and a.txt.
        var spaceIndex = raw.IndexOf(' ');
        fileName = raw.Substring(0, spaceIndex);
        arguments = raw.Substring(spaceIndex).TrimStart();
    }

    /// <summary>
    /// Credentials and environment variables are applied after the redirection choice and can
    /// switch UseShellExecute off even when no output is redirected.
    /// </summary>
    private static Process? StartProcess(RunRequest request, string fileName, string arguments, bool redirectOutput)
    {
        var startInfo = new ProcessStartInfo(fileName, arguments)
        {
            WindowStyle = ParseWindowStyle(request.WindowStyle)
        };

        ApplyWorkingDirectory(startInfo, fileName, request.SetWorkingDir);

        // Redirection requires UseShellExecute off, and the window is hidden because its output is
        // read rather than shown.
        if (redirectOutput)
        {
            ApplyOutputEncoding(startInfo, request.OutputEncoding);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardError = true;
            startInfo.RedirectStandardOutput = true;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
        }
        else
        {
            startInfo.UseShellExecute = true;
        }

        if (!string.IsNullOrWhiteSpace(request.Username))
        {
            startInfo.UserName = request.Username;
            startInfo.PasswordInClearText = request.Password;
            startInfo.UseShellExecute = false;
        }

        if (request.RunAsAdmin)
            startInfo.Verb = "runas";

        ApplyEnvironmentVariables(startInfo, request.EnvVariables);

        var process = Process.Start(startInfo);
        // Without a process object there is nothing to wait on, so a requested wait throws here;
        // otherwise null is returned.
        if (process == null)
        {
            if (request.WaitInputIdle || request.WaitExit)
                throw new InvalidOperationException("没有获得进程对象（可能不是exe程序），所以无法进行等待。");
            return null;
        }

        if (request.WaitInputIdle)
        {
            try
            {
                // Throws for processes without a message loop, such as console programs, and that
                // error is rewrapped with an explanation.
                process.WaitForInputIdle();
            }
            catch (Exception ex)
            {
                process.Dispose();
                throw new InvalidOperationException("等待启动完成出错，该进程可能不支持此操作。" + ex.Message);
            }
        }

        // With redirected output the waiting is left to CaptureConsoleOutput, which reads the
        // pipes while it waits. Waiting here first could stall a child whose output buffer fills.
        if (request.WaitExit && !redirectOutput)
            process.WaitForExit();

        return process;
    }

    /// <summary>
    /// An existing resolved directory is used as is, a missing rooted one falls back to the
    /// desktop, and a missing relative one leaves the default. With nothing resolved, including for
    /// "0" and "false", an existing file's own folder is used.
    /// </summary>
    private static void ApplyWorkingDirectory(ProcessStartInfo startInfo, string fileName, string? setWorkingDir)
    {
        var resolved = ResolveWorkingDirectory(fileName, setWorkingDir);
        if (!string.IsNullOrEmpty(resolved))
        {
            if (Directory.Exists(resolved))
            {
                startInfo.WorkingDirectory = resolved;
                return;
            }
            if (Path.IsPathRooted(resolved))
            {
                startInfo.WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                return;
            }
        }
        else if (string.IsNullOrEmpty(startInfo.WorkingDirectory) && File.Exists(fileName))
        {
            startInfo.WorkingDirectory = Path.GetDirectoryName(fileName)!;
        }
    }

    private static string? ResolveWorkingDirectory(string fileName, string? setWorkingDir)
    {
        if (string.IsNullOrWhiteSpace(setWorkingDir))
            return null;

        // "0" and "false" give no directory, and "1" and "true" give the program's folder when the
        // file exists. Anything else is expanded as a path.
        if (setWorkingDir == "0" || setWorkingDir.Equals("false", StringComparison.OrdinalIgnoreCase))
            return null;

        if (setWorkingDir == "1" || setWorkingDir.Equals("true", StringComparison.OrdinalIgnoreCase))
        {
            return string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName) ? null : Path.GetDirectoryName(fileName);
        }

        return RuntimePathHelper.ExpandPath(setWorkingDir);
    }

    /// <summary>
    /// Only the numeric value of a defined ProcessWindowStyle is accepted, e.g. "3" gives
    /// Maximized, while "7", "max" or an empty value give Normal.
    /// </summary>
    private static ProcessWindowStyle ParseWindowStyle(string? windowStyle)
    {
        if (string.IsNullOrWhiteSpace(windowStyle))
            return ProcessWindowStyle.Normal;

        return int.TryParse(windowStyle, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
               && Enum.IsDefined(typeof(ProcessWindowStyle), value)
            ? (ProcessWindowStyle)value
            : ProcessWindowStyle.Normal;
    }

    private static void ApplyOutputEncoding(ProcessStartInfo startInfo, string outputEncoding)
    {
        // "utf8" selects UTF-8 for both streams; anything else uses the OEM code page of the
        // current culture, which .NET provides only through CodePagesEncodingProvider.
        var oemCodePage = CultureInfo.CurrentCulture.TextInfo.OEMCodePage;
        var encoding = outputEncoding.Equals("utf8", StringComparison.OrdinalIgnoreCase)
            ? Encoding.UTF8
            : CodePagesEncodingProvider.Instance.GetEncoding(oemCodePage) ?? Encoding.GetEncoding(oemCodePage);
        startInfo.StandardOutputEncoding = encoding;
        startInfo.StandardErrorEncoding = encoding;
    }

    private static void ApplyEnvironmentVariables(ProcessStartInfo startInfo, string? envVariables)
    {
        if (string.IsNullOrWhiteSpace(envVariables))
            return;

        // The child's environment can only be set with UseShellExecute off.
        startInfo.UseShellExecute = false;
        foreach (var line in envVariables.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
        {
            if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("//", StringComparison.Ordinal))
                continue;

            // Each line is NAME=value, and lines starting with // are skipped. The split is at the
            // first '=', so "OPTS=a=b" sets OPTS to "a=b", and the name is not trimmed. A line
            // without '=' throws, and Execute reports that as a failure.
            var parts = line.Split('=', 2);
            if (parts.Length != 2)
                throw new InvalidOperationException("环境变量设置错误：" + line);
            startInfo.Environment[parts[0]] = parts[1];
        }
    }

    private static void CaptureConsoleOutput(Process process, RunRequest request, IDictionary<string, object?> outputs)
    {
        var outputWriter = new StringBuilder();
        var errorWriter = new StringBuilder();

        // Lines arrive through callbacks; a null Data marks the end of a stream and is ignored.
        DataReceivedEventHandler onOutput = (_, e) =>
        {
            if (e.Data != null)
                outputWriter.AppendLine(e.Data);
        };
        DataReceivedEventHandler onError = (_, e) =>
        {
            if (e.Data != null)
                errorWriter.AppendLine(e.Data);
        };

        try
        {
            process.OutputDataReceived += onOutput;
            process.ErrorDataReceived += onError;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Waits for exit; after an exit within the limit, the parameterless wait also waits
            // for the last line callbacks, so they append before the handlers are removed.
            if (process.WaitForExit(ExitWaitTimeoutMs))
                process.WaitForExit();
        }
        finally
        {
            process.OutputDataReceived -= onOutput;
            process.ErrorDataReceived -= onError;
        }

        var stdout = outputWriter.ToString();
        var stderr = errorWriter.ToString();
        // "stdout" falls back to the error text when nothing reached standard output, e.g. a tool
        // that writes only to stderr; "stdoutOnly" is always the raw standard output.
        var combined = string.IsNullOrEmpty(stdout) ? stderr : stdout;

        if (request.IncludeStdout)
            outputs["stdout"] = combined;
        if (request.IncludeStderr)
            outputs["stderr"] = stderr;
        if (request.IncludeStdoutOnly)
            outputs["stdoutOnly"] = stdout;
    }

    private static bool PathExists(string path)
        => !string.IsNullOrEmpty(path) && (File.Exists(path) || Directory.Exists(path));
}
