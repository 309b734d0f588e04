/*
 * Runs dotnet test as a child process and merges its stdout and stderr into one result.
 * FindTestsProjectPath first tries an environment variable, then walks up from the search roots
 * shared with CompilerVerifySamplePaths, and returns a path that can be passed to Run with an
 * optional filter.
 */
using System.Diagnostics;
using System.Text;

namespace Quicker.ActionRuntime.Integration.Verify;

public static class DotNetTestRunner
{
    public sealed class RunResult
    {
        public required int ExitCode { get; init; }

        public required string Output { get; init; }

        /// <summary>
        /// Passed depends only on the exit code, so a missing project or a timeout counts as a
        /// failure, because both are reported as 1.
        /// </summary>
        public bool Passed => ExitCode == 0;
    }

    public static RunResult Run(string testProjectPath, string? filter = null, int timeoutMs = 900_000)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(testProjectPath);
        // A missing project comes back as a failed result, not as an exception. Only a blank path
        // or a process that fails to start throws.
        if (!File.Exists(testProjectPath))
        {
            return new RunResult
            {
                ExitCode = 1,
                Output = $"Test project not found: {testProjectPath}",
            };
        }

        var startInfo = new ProcessStartInfo
        {
            FileName = "dotnet",
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        // ArgumentList passes each argument separately, so paths with spaces need no manual
        // quoting. The '-v q' pair sets quiet verbosity.
        startInfo.ArgumentList.Add("test");
        startInfo.ArgumentList.Add(testProjectPath);
        startInfo.ArgumentList.Add("--nologo");
        startInfo.ArgumentList.Add("-v");
        startInfo.ArgumentList.Add("q");
        if (!string.IsNullOrWhiteSpace(filter))
        {
            startInfo.ArgumentList.Add("--filter");
            startInfo.ArgumentList.Add(filter);
        }

        using var process = Process.Start(startInfo);

        if (process == null)
        {
            throw new InvalidOperationException("Failed to start dotnet test.");
        }

        var outputBuilder = new StringBuilder();
        // The stdout and stderr handlers can run at the same time, so the shared builder is
        // locked. Lines from the two streams appear in the order they arrive.
        process.OutputDataReceived += (_, eventArgs) =>
        {
            if (eventArgs.Data != null)
            {
                lock (outputBuilder)
                {
                    outputBuilder.AppendLine(eventArgs.Data);
                }
            }
        };
        process.ErrorDataReceived += (_, eventArgs) =>
        {
            if (eventArgs.Data != null)
            {
                lock (outputBuilder)
                {
                    outputBuilder.AppendLine(eventArgs.Data);
                }
            }
        };

        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        // On timeout, the whole process tree is killed and any kill failure is ignored. The
        // partial output plus a timeout note is then returned with exit code 1.
        if (!process.WaitForExit(timeoutMs))
        {
            try
            {
                process.Kill(entireProcessTree: true);
            }
            catch
            {
                // Best-effort cleanup.
            }

            return new RunResult
            {
                ExitCode = 1,
                Output = outputBuilder.ToString() + Environment.NewLine + $"dotnet test timed out after {timeoutMs} ms.",
            };
        }

        // The parameterless wait lets the asynchronous readers finish draining the redirected
        // output before the builder is read.
        process.WaitForExit();

        return new RunResult
        {
            ExitCode = process.ExitCode,
            Output = outputBuilder.ToString(),
        };
    }

    public static string? FindTestsProjectPath(string? startDirectory = null)
    {
        // The environment override is used only if that file exists. Otherwise each search root is
        // walked up at most 12 levels, looking for the tests project under
        // tests/Quicker.ActionRuntime.Tests.
        var fromEnvironment = Environment.GetEnvironmentVariable("ACTION_RUNTIME_TESTS_PROJECT");
        if (!string.IsNullOrWhiteSpace(fromEnvironment) && File.Exists(fromEnvironment))
        {
            return Path.GetFullPath(fromEnvironment);
        }

        foreach (var directory in CompilerVerifySamplePaths.EnumerateSearchRoots(startDirectory))
        {
            var current = directory;
            for (var step = 0; step < 12 && current != null; step++, current = current.Parent)
            {
                var candidate = Path.Combine(
                    current.FullName,
                    "tests",
                    "Quicker.ActionRuntime.Tests",
                    "Quicker.ActionRuntime.Tests.csproj");
                if (File.Exists(candidate))
                {
                    return candidate;
                }
            }
        }

        return null;
    }
}
