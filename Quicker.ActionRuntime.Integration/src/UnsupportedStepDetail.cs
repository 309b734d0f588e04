/*
 * Holds why one step could not migrate: a required runner key plus optional pack, package and
 * implementation-tier context.
 */
namespace Quicker.ActionRuntime.Integration;

/// <summary>迁移失败详情（包引用上下文）。</summary>
public sealed class UnsupportedStepDetail
{
    public required string StepRunnerKey { get; init; }

    public string? RequiredPackId { get; init; }

    public string? RequiredPackDisplayName { get; init; }

    public string? RequiredPackageId { get; init; }

    public StepImplementationTier? ImplementationTier { get; init; }
}
