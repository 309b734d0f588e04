/*
 * Finds the repository root and compiler-verify sample files by walking upward from several
 * starting directories. DotNetTestRunner's test-project lookup shares EnumerateSearchRoots, so
 * both search the same roots in the same order. ResolveManifestPath uses the root when the
 * argument is the default token, and ResolveSampleFile resolves each manifest entry against the
 * manifest directory and then that root.
 */
namespace Quicker.ActionRuntime.Integration.Verify;

/// <summary>
/// Resolves compiler-verify sample manifest paths in both the dev repo and the deploy mirror.
/// </summary>
public static class CompilerVerifySamplePaths
{
    public const string DefaultManifestRelativePath = "samples/compiler-verify/manifest.json";

    public const string DefaultManifestToken = "default";

    /// <summary>
    /// Walks each root up at most 12 levels and returns the first directory that holds the default
    /// manifest or the solution file, or null if none does.
    /// </summary>
    public static string? FindRepoRoot(string? startDirectory = null)
    {
        foreach (var directory in EnumerateSearchRoots(startDirectory))
        {
            var current = directory;
            for (var step = 0; step < 12 && current != null; step++, current = current.Parent)
            {
                if (File.Exists(Path.Combine(current.FullName, DefaultManifestRelativePath)))
                {
                    return current.FullName;
                }

                if (File.Exists(Path.Combine(current.FullName, "Quicker.ActionRuntime.sln")))
                {
                    return current.FullName;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Roots come in priority order and are not deduplicated, so the same tree may be walked more
    /// than once.
    /// </summary>
    internal static IEnumerable<DirectoryInfo> EnumerateSearchRoots(string? startDirectory = null)
    {
        if (!string.IsNullOrWhiteSpace(startDirectory))
        {
            yield return new DirectoryInfo(startDirectory);
        }

        yield return new DirectoryInfo(Directory.GetCurrentDirectory());
        yield return new DirectoryInfo(AppContext.BaseDirectory);

        var assemblyLocation = typeof(CompilerVerifySamplePaths).Assembly.Location;
        if (!string.IsNullOrWhiteSpace(assemblyLocation))
        {
            var assemblyDirectory = Path.GetDirectoryName(assemblyLocation);
            if (!string.IsNullOrWhiteSpace(assemblyDirectory))
            {
                yield return new DirectoryInfo(assemblyDirectory);
            }
        }
    }

    /// <summary>
    /// Blank input means no manifest. The value is trimmed and matched case-insensitively, so '
    /// Default ' matches the token. Any other value becomes absolute against the current directory.
    /// </summary>
    public static string? ResolveManifestPath(string? samplesArgument)
    {
        if (string.IsNullOrWhiteSpace(samplesArgument))
        {
            return null;
        }

        if (string.Equals(samplesArgument.Trim(), DefaultManifestToken, StringComparison.OrdinalIgnoreCase))
        {
            var repoRoot = FindRepoRoot();
            return repoRoot == null ? null : Path.Combine(repoRoot, DefaultManifestRelativePath);
        }

        return Path.GetFullPath(samplesArgument.Trim());
    }

    /// <summary>
    /// A manifest-relative candidate is used only if it exists. The repo-root fallback is returned
    /// without that check, with '/' turned into the platform separator.
    /// </summary>
    public static string ResolveSampleFile(string file, string? manifestDirectory, string? repoRoot)
    {
        if (Path.IsPathRooted(file))
        {
            return file;
        }

        if (!string.IsNullOrWhiteSpace(manifestDirectory))
        {
            var candidate = Path.Combine(manifestDirectory, file);
            if (File.Exists(candidate))
            {
                return candidate;
            }
        }

        if (!string.IsNullOrWhiteSpace(repoRoot))
        {
            return Path.Combine(repoRoot, file.Replace('/', Path.DirectorySeparatorChar));
        }

        return file;
    }
}
