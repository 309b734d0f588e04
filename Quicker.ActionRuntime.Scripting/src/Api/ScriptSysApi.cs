using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Scripting.Api;

/// <summary>
/// System helpers for script actions。/// </summary>
public sealed class ScriptSysApi
{
    /// <summary>Generate GUID。/// </summary>
    public string Guid(string format = "D")
    {
        return SysOperations.NewGuid(format);
    }

    /// <summary>Generate random number。/// </summary>
    public object? Random(double min = 0, double max = 100, bool integer = true)
    {
        return SysOperations.Random(min, max, integer);
    }

    /// <summary>Return current local date time。/// </summary>
    public string Now(string? format = null)
    {
        var now = DateTime.Now;
        return string.IsNullOrWhiteSpace(format) ? now.ToString("O") : now.ToString(format);
    }

    /// <summary>Return unix timestamp in milliseconds。/// </summary>
    public long Timestamp()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}
