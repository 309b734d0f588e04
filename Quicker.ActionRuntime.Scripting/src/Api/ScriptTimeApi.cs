/*
 * Time helpers for scripts that delegate to TimeOperations. Option objects are read through
 * CreateInputs, and private readers turn absent or null keys into null, false or 0. Add and Diff
 * first pass their inputs through TimeOperations.CoerceDateTime, so a script may hand over any
 * value that method accepts. The context given to the constructor is discarded.
 */
using Quicker.ActionRuntime.Core.Operations;
using Quicker.ActionRuntime.Scripting.Internal;

namespace Quicker.ActionRuntime.Scripting.Api;

/// <summary>
/// Time helpers for script actions。/// </summary>
public sealed class ScriptTimeApi
{
    internal ScriptTimeApi(ScriptContextFacade ctx)
    {
        _ = ctx;
    }

    /// <summary>Get current local time。/// </summary>
    public object Now(bool utc = false, string? format = null)
    {
        var value = TimeOperations.Now(utc);
        // Without a format, the value from TimeOperations.Now is returned as is; with a format,
        // the formatted text is returned instead.
        return string.IsNullOrWhiteSpace(format) ? value : TimeOperations.Format(value, format);
    }

    /// <summary>Parse text to date time。/// </summary>
    public object Parse(string text, object? options = null)
    {
        var map = ScriptApiOptions.CreateInputs(options);
        return TimeOperations.Parse(text, new Abstractions.Operations.Core.TimeParseOptions
        {
            InputFormat = ReadString(map, "inputFormat"),
            UseUtc = ReadBool(map, "useUtc")
        });
    }

    /// <summary>Add offsets to a date time。/// </summary>
    public object Add(object? time, object? options = null)
    {
        var map = ScriptApiOptions.CreateInputs(options);
        // Omitted offsets read as 0 and leave that unit unchanged. Convert.ToInt32 rounds
        // fractional offsets to the nearest even integer, so addDays 1.5 adds 2 days and 2.5 also
        // adds 2.
        return TimeOperations.Add(TimeOperations.CoerceDateTime(time), new Abstractions.Operations.Core.TimeAddOptions
        {
            AddYears = ReadInt(map, "addYears"),
            AddMonths = ReadInt(map, "addMonths"),
            AddDays = ReadInt(map, "addDays"),
            AddHours = ReadInt(map, "addHours"),
            AddMinutes = ReadInt(map, "addMinutes"),
            AddSeconds = ReadInt(map, "addSeconds")
        });
    }

    /// <summary>Return date time difference in seconds。/// </summary>
    public object Diff(object? start, object? end)
    {
        var startDate = TimeOperations.CoerceDateTime(start);
        var endDate = TimeOperations.CoerceDateTime(end);
        // Start is passed before end, in that order, to DiffSeconds.
        return TimeOperations.DiffSeconds(startDate, endDate);
    }

    private static string? ReadString(IReadOnlyDictionary<string, object?> map, string key)
    {
        if (!map.TryGetValue(key, out var value)) return null;
        return value switch { string s => s, null => null, _ => value.ToString() };
    }

    private static bool ReadBool(IReadOnlyDictionary<string, object?> map, string key)
    {
        // Only the single key is checked, with no alias. Convert.ToBoolean throws on text other
        // than "true"/"false".
        return map.TryGetValue(key, out var value) && value is not null && Convert.ToBoolean(value);
    }

    private static int ReadInt(IReadOnlyDictionary<string, object?> map, string key)
    {
        if (!map.TryGetValue(key, out var value) || value is null)
        {
            return 0;
        }

        return Convert.ToInt32(value);
    }
}
