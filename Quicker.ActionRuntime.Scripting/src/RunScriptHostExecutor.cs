/*
 * Decides whether a script step runs as JavaScript. For shell languages it maps the step's type to
 * a file extension and an interpreter, writes the content to a temp file, and runs that file
 * through RunOperations, capturing stdout, stderr and the exit code. The temp file is deleted once
 * the run ends, whether it succeeded or not.
 */
using System;
using System.IO;
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Core;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Scripting;

/// <summary>
/// 脚本步骤的宿主分流：JS 交给脚本引擎，其它类型（cmd/PowerShell/bash/Python）写入临时文件后经
/// <see cref="RunOperations"/> 运行，输出 <c>stdout</c>/<c>stderr</c>/<c>exitCode</c>，非 0 退出码视为失败。
/// </summary>
internal static class RunScriptHostExecutor
{
    internal static bool ShouldExecuteAsJavaScript(string? type, string content)
    {
        // A blank or missing type counts as JavaScript, and the content argument is never looked
        // at. The match trims and ignores case, so " JS " qualifies.
        return string.IsNullOrWhiteSpace(type)
               || type.Trim().ToLowerInvariant() is "js" or "javascript";
    }

    internal static StepResult ExecuteShell(IRuntimeContext context, ActionStep step, string content)
    {
        var type = StepParamReader.ReadInputString(context, step, "type").Trim();
        // Each entry gives the extension, the interpreter and an argument template whose {0}
        // receives the quoted temp path. For example, type "Py" gives (".py", "python",
        // "\"{0}\""). An unknown type gives empty strings, which the check below catches.
        var (extension, program, arguments) = type.ToLowerInvariant() switch
        {
            "cmd" or "bat" => (".cmd", "cmd.exe", "/c \"{0}\""),
            "powershell" or "ps1" => (".ps1", "powershell", "-NoProfile -ExecutionPolicy Bypass -File \"{0}\""),
            "pwsh" => (".ps1", "pwsh", "-NoProfile -File \"{0}\""),
            "bash" or "sh" => (".sh", "bash", "\"{0}\""),
            "python" or "py" => (".py", "python", "\"{0}\""),
            _ => (string.Empty, string.Empty, string.Empty),
        };
        if (program.Length == 0)
        {
            return StepResult.Failed($"Unsupported script type: {type}");
        }

        var path = FileOperations.CreateTempPath(extension);
        // The file is written before the try, so if the write fails the exception propagates and
        // the finally does not run.
        File.WriteAllText(path, content);
        try
        {
            var result = RunOperations.Execute(new RunRequest
            {
                Path = program,
                Arguments = string.Format(arguments, path),
                OutputEncoding = "utf8",
                IncludeStdout = true,
                IncludeStderr = true,
                IncludeExitCode = true,
            });
            // A run that fails to start or complete is reported before any outputs are written.
            if (!result.IsSuccess)
            {
                return StepResult.Failed(result.ErrorMessage ?? "Script execution failed.");
            }

            // Outputs go to WriteConditionalOutputs before the exit code is checked, so they are
            // written even when the step then fails with a nonzero code.
            StepModuleOutputs.WriteConditionalOutputs(context, step, result);
            var exitCode = Convert.ToInt32(result.Outputs["exitCode"]);
            return exitCode == 0
                ? StepResult.Success
                : StepResult.Failed($"Script returned exit code {exitCode}.");
        }
        finally
        {
            File.Delete(path);
        }
    }
}
