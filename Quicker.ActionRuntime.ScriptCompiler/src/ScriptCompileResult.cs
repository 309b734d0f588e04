/*
 * Carries the result of a compile: the required `Script` text, an optional `CSharpScript`, and
 * lists of warnings and unsupported steps.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.ScriptCompiler;

public sealed class ScriptCompileResult
{
    public required string Script { get; init; }

    public string? CSharpScript { get; init; }

    /// <summary>
    /// Defaults to an empty array, so callers can enumerate it without a null check when it is not
    /// set.
    /// </summary>
    public IReadOnlyList<string> Warnings { get; init; } = System.Array.Empty<string>();

    public IReadOnlyList<UnsupportedStepInfo> UnsupportedSteps { get; init; } = System.Array.Empty<UnsupportedStepInfo>();
}

/// <summary>
/// 记录一次「虽下沉了但该步骤没有精确 JS 等价」的条目。
/// </summary>
public sealed class UnsupportedStepInfo
{
    /// <summary>步骤在 <c>Steps</c> 扁平列表中的索引（从 0 开始）。</summary>
    public required int StepIndex { get; init; }

    /// <summary>触发下沉的 <c>StepRunnerKey</c>。</summary>
    public required string StepRunnerKey { get; init; }

    /// <summary>已知缺失的进一步细节（可空）。</summary>
    public string? Note { get; init; }
}
