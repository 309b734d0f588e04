/*
 * Checks whether a dependency is present. A registered IDependencyCheckOperations handles the
 * check when one resolves; otherwise PackageId is treated as a file or directory path. The
 * fallback reports isInstalled, a placeholder version and the full path, each only when requested.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

/// <summary>依赖包检查操作实现；优先使用已注册的实现。</summary>
public static class DependencyCheckOperations
{
    /// <summary>未注册实现时，将 PackageId 视为路径并检查是否存在。</summary>
    public static DependencyCheckResult Execute(DependencyCheckRequest request)
    {
        // The registered handler receives the request before the null check below runs.
        if (RuntimeServices.TryResolve<IDependencyCheckOperations>(out var handler))
            return handler.Execute(request);

        // 将标识符视为磁盘路径，并存在性检查。
        ArgumentNullException.ThrowIfNull(request);
        var id = request.PackageId?.Trim();
        if (string.IsNullOrEmpty(id))
        {
            return DependencyCheckResult.Fail("PackageId 不能为空。");
        }

        var resolved = ResolvePackagePath(id);
        var installed = resolved is not null;
        var dict = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        if (request.IncludeIsInstalled)
            dict["isInstalled"] = installed;
        // No real version is read: a found path reports "unknown", and a missing one reports null.
        if (request.IncludeVersion)
            dict["version"] = installed ? "unknown" : null;
        if (request.IncludePackagePath && resolved is not null)
            dict["packagePath"] = resolved;

        // A step that reads isInstalled gets "not installed" as a result, not as a failure.
        if (!installed && !request.IncludeIsInstalled)
            return DependencyCheckResult.Fail("依赖包未找到：" + id);

        return DependencyCheckResult.Ok(dict);
    }

    /// <summary>
    /// The id is tried as given and then after RuntimePathHelper.ExpandPath. The first candidate
    /// that names an existing file or directory is returned as a full path; if none does, the
    /// result is null.
    /// </summary>
    private static string? ResolvePackagePath(string packageId)
    {
        foreach (var candidate in new[] { packageId, RuntimePathHelper.ExpandPath(packageId) })
        {
            if (string.IsNullOrWhiteSpace(candidate)) continue;
            if (File.Exists(candidate) || Directory.Exists(candidate))
                return Path.GetFullPath(candidate);
        }

        return null;
    }
}
