using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quicker.ActionRuntime.Integration.Verify;

/// <summary>Structured output for compile-verify (used by LLM-PRG-refine Verify tool).</summary>
public sealed class CompilerVerifyReport
{
    public required string Tier { get; init; }

    public required bool Passed { get; init; }

    public IReadOnlyList<string> FailedTests { get; init; } = Array.Empty<string>();

    public IReadOnlyList<CompilerSampleVerifyResult> CompileSamples { get; init; } = Array.Empty<CompilerSampleVerifyResult>();

    public string? SuggestedFix { get; init; }

    public string? TestSummary { get; init; }
}

public sealed class CompilerSampleVerifyResult
{
    public required string Id { get; init; }

    public required bool Ok { get; init; }

    public IReadOnlyList<string> Issues { get; init; } = Array.Empty<string>();
}

/// <summary>JSON manifest under Skills/LLM-PRG-refine/refine-assets/samples/.</summary>
public sealed class CompilerSampleManifest
{
    public IReadOnlyList<CompilerSampleEntry> Samples { get; init; } = Array.Empty<CompilerSampleEntry>();
}

public sealed class CompilerSampleEntry
{
    /// <summary>case id for action-noop, or case-N for wire step file.</summary>
    public required string Id { get; init; }

    /// <summary>Path relative to manifest file, or absolute path.</summary>
    [JsonProperty(Required = Required.Always)]
    public required string File { get; init; }
}
