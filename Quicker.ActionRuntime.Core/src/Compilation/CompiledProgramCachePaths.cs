/*
 * Resolves the disk cache directory from two environment variables. A disabling value wins first.
 * An explicit directory comes next, and with neither of these, an enabling value selects the
 * default folder under local application data.
 */
namespace Quicker.ActionRuntime.Core.Compilation;

/// <summary>编译缓存目录与开关解析。</summary>
public static class CompiledProgramCachePaths
{
    /// <summary>环境变量：覆盖默认磁盘缓存目录。</summary>
    public const string CacheDirectoryEnvVar = "ACTION_RUNTIME_COMPILE_CACHE_DIR";

    /// <summary>环境变量：启用/关闭持久编译缓存（与宿主无关，默认关闭）。</summary>
    public const string CacheEnabledEnvVar = "ACTION_RUNTIME_COMPILE_CACHE";

    /// <summary>解析持久缓存目录；未启用时返回 null。</summary>
    public static string? ResolveDirectory()
    {
        if (IsExplicitlyDisabled())
            return null;

        var configured = Environment.GetEnvironmentVariable(CacheDirectoryEnvVar);
        // A directory setting turns caching on even without the enable flag. It is trimmed and
        // made absolute, so a relative path is resolved against the current directory.
        if (!string.IsNullOrWhiteSpace(configured))
            return Path.GetFullPath(configured.Trim());

        // Unset or unrecognised values such as "yes" neither disable nor enable, so this returns
        // null.
        if (!IsExplicitlyEnabled())
            return null;

        return GetDefaultDirectory();
    }

    /// <summary>桌面端默认目录：<c>%LocalAppData%\Quicker\ActionRuntime\compile-cache</c>。</summary>
    public static string GetDefaultDirectory()
    {
        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        return Path.Combine(localAppData, "Quicker", "ActionRuntime", "compile-cache");
    }

    public static bool IsExplicitlyDisabled()
    {
        var raw = Environment.GetEnvironmentVariable(CacheEnabledEnvVar);
        // Comparison ignores case, so "FALSE" and "Off" also disable; an unset variable is not a
        // disable.
        return string.Equals(raw, "0", StringComparison.OrdinalIgnoreCase)
               || string.Equals(raw, "false", StringComparison.OrdinalIgnoreCase)
               || string.Equals(raw, "off", StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsExplicitlyEnabled()
    {
        var raw = Environment.GetEnvironmentVariable(CacheEnabledEnvVar);
        return string.Equals(raw, "1", StringComparison.OrdinalIgnoreCase)
               || string.Equals(raw, "true", StringComparison.OrdinalIgnoreCase)
               || string.Equals(raw, "on", StringComparison.OrdinalIgnoreCase);
    }
}
