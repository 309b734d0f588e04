/*
 * Settings for one verification run; Tier defaults to P0 and the test timeout to 900,000 ms, which
 * is fifteen minutes.
 */
namespace Quicker.ActionRuntime.Integration.Verify;

public sealed class CompilerVerifyOptions
{
    public string? TestsProjectPath { get; init; }

    public string? SamplesPath { get; init; }

    public string? RepoRoot { get; init; }

    /// <summary>Verification tier; defaults to P0.</summary>
    public string? Tier { get; init; } = "P0";

    public int TestTimeoutMs { get; init; } = 900_000;
}
