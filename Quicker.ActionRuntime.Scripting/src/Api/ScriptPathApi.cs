/*
 * Wraps System.IO.Path for scripts and keeps no state. Segment values of any type are turned into
 * strings, and parsed parts come back in a dictionary with case-insensitive keys. ChangeFileName
 * and ChangeDirectory rebuild their result through Combine, so they join segments by the same
 * rules.
 */
namespace Quicker.ActionRuntime.Scripting.Api;

/// <summary>
/// Path helpers for script actions.
/// /// </summary>
public sealed class ScriptPathApi
{
    /// <summary>Combine multiple path segments。/// </summary>
    public string Combine(params object?[] segments)
    {
        if (segments.Length == 0)
        {
            return string.Empty;
        }

        // Null segments become empty strings. Path.Combine drops everything before a rooted
        // segment, so Combine("a", "/b") yields "/b".
        return Path.Combine(segments.Select(segment => segment?.ToString() ?? string.Empty).ToArray());
    }

    /// <summary>Parse a path into parts。/// </summary>
    public Dictionary<string, object?> Parse(string fullPath)
    {
        return new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
        {
            ["directory"] = Path.GetDirectoryName(fullPath) ?? string.Empty,
            ["fileName"] = Path.GetFileName(fullPath),
            ["extension"] = Path.GetExtension(fullPath),
            ["nameWithoutExtension"] = Path.GetFileNameWithoutExtension(fullPath)
        };
    }

    /// <summary>Expand environment variables in a path。/// </summary>
    public string Expand(string path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return string.Empty;
        }

        var result = path;
        // Expansion is attempted only when a percent sign is present, and
        // ExpandEnvironmentVariables leaves unknown names as written. The result is trimmed in
        // either case.
        if (result.Contains('%'))
        {
            result = Environment.ExpandEnvironmentVariables(result);
        }

        return result.Trim();
    }

    /// <summary>Replace file extension。/// </summary>
    public string ChangeExtension(string path, string extension)
    {
        // A leading dot is added when missing, so "txt" and ".txt" both turn "a.md" into "a.txt".
        // An empty extension becomes "." and gives "a.".
        return Path.ChangeExtension(path, extension.StartsWith('.') ? extension : "." + extension) ?? string.Empty;
    }

    /// <summary>Replace file name。/// </summary>
    public string ChangeFileName(string path, string fileName)
    {
        // When the path has no directory part, or is a root, dir is empty and Combine returns just
        // the new file name.
        var dir = Path.GetDirectoryName(path) ?? string.Empty;
        return Combine(dir, fileName);
    }

    /// <summary>Replace directory。/// </summary>
    public string ChangeDirectory(string path, string directory)
    {
        return Combine(directory, Path.GetFileName(path));
    }
}
