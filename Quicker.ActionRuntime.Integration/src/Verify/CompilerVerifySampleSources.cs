/*
 * Loads the sample-source settings from a JSON file with Newtonsoft.Json. The settings hold an
 * optional query block and a list of actions to pull by ActionId.
 */
using Newtonsoft.Json;

namespace Quicker.ActionRuntime.Integration.Verify;

public sealed class CompilerVerifySampleSources
{
    public CompilerVerifySampleQuery? Query { get; init; }

    public IReadOnlyList<CompilerVerifySamplePullEntry> Pull { get; init; } = Array.Empty<CompilerVerifySamplePullEntry>();

    public static CompilerVerifySampleSources Load(string path)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        var json = File.ReadAllText(path);
        // A JSON literal null deserializes to null, so an empty instance is returned instead, with
        // no query and an empty Pull list.
        return JsonConvert.DeserializeObject<CompilerVerifySampleSources>(json) ?? new CompilerVerifySampleSources();
    }
}

public sealed class CompilerVerifySamplePullEntry
{
    public string? Id { get; init; }

    public required string ActionId { get; init; }
}

public sealed class CompilerVerifySampleQuery
{
    public int Limit { get; init; } = 5;

    public bool Enabled { get; init; }

    public string? Filter { get; init; }

    public string? Scope { get; init; }
}
