/*
 * Sets the cache-enable environment variable to "1" for the process, once, unless the user has
 * disabled caching, set an enable value or set a cache directory. The shared cache reads these
 * variables only when it is first created, so the call must come before that.
 */
namespace Quicker.ActionRuntime.Core.Compilation;

/// <summary>宿主在进程早期调用，确保 Quicker Desktop 默认启用持久编译缓存。</summary>
public static class CompiledProgramCacheBootstrap
{
    private static int _quickerDesktopEnabled;

    /// <summary>
    /// 将 <c>ACTION_RUNTIME_COMPILE_CACHE</c> 默认设为 1；尊重用户已设置的取值。
    /// 应在首次访问 <see cref="CompiledProgramCacheHost"/> 之前调用。
    /// </summary>
    public static void EnableForQuickerDesktop()
    {
        // Only the first call gets past this check, even across threads; later calls return even
        // if the first one stopped early.
        if (Interlocked.CompareExchange(ref _quickerDesktopEnabled, 1, 0) != 0)
            return;

        if (CompiledProgramCachePaths.IsExplicitlyDisabled())
            return;

        var enabled = Environment.GetEnvironmentVariable(CompiledProgramCachePaths.CacheEnabledEnvVar);
        var customDir = Environment.GetEnvironmentVariable(CompiledProgramCachePaths.CacheDirectoryEnvVar);
        // A custom directory already turns the cache on through ResolveDirectory, so the flag is
        // left unset.
        if (!string.IsNullOrWhiteSpace(enabled) || !string.IsNullOrWhiteSpace(customDir))
            return;

        Environment.SetEnvironmentVariable(CompiledProgramCachePaths.CacheEnabledEnvVar, "1");
    }
}
