/*
 * Parses and normalizes the verification tier names P0 to P3 and maps each tier to a dotnet test
 * filter. GetTestFilter matches exact uppercase names, so it expects the normalized form that
 * TryParse produces. P1, P2 and unknown tiers get no filter.
 */
namespace Quicker.ActionRuntime.Integration.Verify;

public static class CompilerVerifyTiers
{
    public const string P0 = "P0";

    public const string P1 = "P1";

    public const string P2 = "P2";

    public const string P3 = "P3";

    /// <summary>
    /// P0 currently maps to explicit compiler test classes.
    /// </summary>
    public const string P0TestFilter = "FullyQualifiedName~StepExecutionEquivalenceTests|FullyQualifiedName~JavaScriptToCSharpTranspilerTests|FullyQualifiedName~CSharpRunnerBodySnippetTests";

    public const string P3TestFilter = "FullyQualifiedName~CompiledProgramCacheTests|FullyQualifiedName~CompiledProgramDiskCacheTests|FullyQualifiedName~WarmCompiledProgramCache|FullyQualifiedName~CutoverExecutorTests";

    /// <summary>
    /// Blank input defaults to P0. Otherwise the value is trimmed and upper-cased, so ' p3 '
    /// becomes P3. On failure, normalized still holds the upper-cased text, and error quotes the
    /// raw input.
    /// </summary>
    public static bool TryParse(string? tier, out string normalized, out string? error)
    {
        normalized = string.Empty;
        error = null;

        if (string.IsNullOrWhiteSpace(tier))
        {
            normalized = P0;
            return true;
        }

        normalized = tier.Trim().ToUpperInvariant();
        if (normalized is P0 or P1 or P2 or P3)
        {
            return true;
        }

        error = $"Unknown tier '{tier}'. Use P0, P1, P2, or P3.";
        return false;
    }

    public static string? GetTestFilter(string tier)
    {
        return tier switch
        {
            P0 => P0TestFilter,
            P1 => null,
            P2 => null,
            P3 => P3TestFilter,
            _ => null,
        };
    }
}
