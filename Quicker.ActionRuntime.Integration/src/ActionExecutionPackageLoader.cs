/*
 * Turns package JSON into an ActionExecutionPackage. LoadFromFile resolves and reads the file as
 * UTF-8, then passes the text and full path to LoadFromJson. LoadFromJson accepts either an object
 * holding a "program" object with optional id and title fields, or a bare program object, and
 * throws InvalidOperationException when parsing fails. EnsureExecutionId can then fill in a
 * missing id.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using Quicker.ActionRuntime.Abstractions;

namespace Quicker.ActionRuntime.Integration;

/// <summary>从文件或 JSON 字符串读取包（与 Abstraction 的 <see cref="ActionExecutionPackage"/> 字段对齐）。</summary>
public static class ActionExecutionPackageLoader
{
    public static ActionExecutionPackage LoadFromFile(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        // The path is trimmed before resolving, so " a.json" and "a.json" name the same file, and
        // the full path is what error messages show.
        var full = Path.GetFullPath(path.Trim());
        if (!File.Exists(full))
            throw new FileNotFoundException("Package file not found: " + full, full);
        var text = File.ReadAllText(full, Encoding.UTF8);
        return LoadFromJson(text, full);
    }

    public static ActionExecutionPackage LoadFromJson(string json, string? sourcePath = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(json);
        var root = JToken.Parse(json);
        if (root is not JObject obj)
            throw new InvalidOperationException("Package JSON must be an object.");

        // A "program" key takes priority; if its value is not an object, the root itself is parsed
        // as a bare program.
        if (obj["program"] is JObject programObj)
        {
            if (!XActionProgramJson.TryParse(programObj, out var program, out var err))
                throw new InvalidOperationException(err ?? "Invalid program JSON.");

            return new ActionExecutionPackage
            {
                ExecutionId = obj.Value<string>("executionId"),
                ActionId = obj.Value<string>("actionId"),
                ActionTitle = obj.Value<string>("actionTitle"),
                Program = program
            };
        }

        // Only this branch prefixes the error with the source path, or with "input" when no path
        // was given.
        if (!XActionProgramJson.TryParse(obj, out var plainProgram, out var plainError))
            throw new InvalidOperationException((string.IsNullOrWhiteSpace(sourcePath) ? "input" : sourcePath) + ": " + (plainError ?? "Invalid xaction JSON."));

        return new ActionExecutionPackage { Program = plainProgram };
    }

    /// <summary>若 <see cref="ActionExecutionPackage.ExecutionId"/> 为空则写入新 Guid。</summary>
    public static void EnsureExecutionId(ActionExecutionPackage package)
    {
        ArgumentNullException.ThrowIfNull(package);
        // A whitespace-only id also counts as missing; the "N" format gives 32 hex digits with no
        // hyphens.
        if (string.IsNullOrWhiteSpace(package.ExecutionId))
            package.ExecutionId = Guid.NewGuid().ToString("N");
    }
}
