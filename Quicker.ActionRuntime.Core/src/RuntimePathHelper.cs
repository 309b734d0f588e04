/*
 * Cleans path strings and resolves encoding names for the runtime's file code. RuntimePaths makes
 * path expansion available outside the assembly.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace Quicker.ActionRuntime.Core;

public static class RuntimePaths
{
    public static string ExpandPath(string path) => RuntimePathHelper.ExpandPath(path);
}

internal static partial class RuntimePathHelper
{
    /// <summary>
    /// Matches zero-width space, non-joiner and joiner, and the BOM character, which can be
    /// invisible in pasted paths.
    /// </summary>
    [GeneratedRegex(@"[\u200B-\u200D\uFEFF]", RegexOptions.Compiled)]
    private static partial Regex ZeroWidthRegex();

    internal static string ExpandPath(string path)
    {
        // Null or whitespace input returns an empty string, never null.
        if (string.IsNullOrWhiteSpace(path)) return string.Empty;
        var cleaned = ZeroWidthRegex().Replace(path, string.Empty);
        // Environment variables are expanded only when a '%' appears, and the result is trimmed
        // afterwards. For example, " %TEMP%\a " becomes the expanded path with no surrounding
        // spaces.
        if (cleaned.Contains('%')) cleaned = Environment.ExpandEnvironmentVariables(cleaned);
        return cleaned.Trim();
    }

    internal static Encoding ResolveEncoding(string encodingName, Encoding fallback)
    {
        if (string.IsNullOrWhiteSpace(encodingName)) return fallback;
        // "default" returns Encoding.Default, while "auto" and blank names return the caller's
        // fallback.
        if (encodingName.Equals("default", StringComparison.OrdinalIgnoreCase)) return Encoding.Default;
        if (encodingName.Equals("auto", StringComparison.OrdinalIgnoreCase)) return fallback;
        // Unknown or unavailable encoding names return the fallback and raise no error.
        try { return Encoding.GetEncoding(encodingName); } catch (Exception) { return fallback; }
    }

    internal static void EnsureParentDirectory(string filePath)
    {
        // A bare file name has no parent part, so no folder is created for it.
        var parent = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(parent)) Directory.CreateDirectory(parent);
    }
}
