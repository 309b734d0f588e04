/*
 * Maps step runner keys to code emitters that turn an ActionStep into a list of C# statement
 * strings. Keys compare case-insensitively, and registering a second emitter under the same key
 * replaces the first. CreateDefault returns a registry preloaded with the built-in emitters.
 * CanEmit lets a caller test a key first, and EmitStatements returns an empty list, not an error,
 * for a key with no emitter.
 */
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Codegen;

/// <summary>
/// 步骤发射器注册表：按 stepRunnerKey 查找激活时的 C# 代码生成器。
/// </summary>
public sealed class StepCodeEmitterRegistry
{
    /// <summary>
    /// The case-insensitive comparer makes "Http" and "http" resolve to the same emitter.
    /// </summary>
    private readonly Dictionary<string, IStepCodeEmitter> _emitters = new(StringComparer.OrdinalIgnoreCase);

    public void Register(IStepCodeEmitter emitter)
    {
        ArgumentNullException.ThrowIfNull(emitter);
        // Indexer assignment, not Add, so a later emitter with the same key overwrites the earlier
        // one instead of throwing.
        _emitters[emitter.StepRunnerKey] = emitter;
    }

    public void RegisterRange(IEnumerable<IStepCodeEmitter> emitters)
    {
        foreach (var emitter in emitters)
            Register(emitter);
    }

    public bool CanEmit(string stepRunnerKey)
        => !string.IsNullOrWhiteSpace(stepRunnerKey) && _emitters.ContainsKey(stepRunnerKey);

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        ArgumentNullException.ThrowIfNull(step);
        // An unregistered key yields an empty array, so the step contributes no statements.
        return _emitters.TryGetValue(step.StepRunnerKey, out var emitter)
            ? emitter.EmitStatements(step)
            : Array.Empty<string>();
    }

    public static StepCodeEmitterRegistry CreateDefault()
    {
        var registry = new StepCodeEmitterRegistry();
        // Order only matters if two emitters share a key, because the later one would win.
        registry.RegisterRange(new IStepCodeEmitter[]
        {
            new GetSysInfoStepCodeEmitter(),
            new GetActionInfoStepCodeEmitter(),
            new WaitTimeStepCodeEmitter(),
            new BreakStepCodeEmitter(),
            new ContinueStepCodeEmitter(),
            new StopActionStepCodeEmitter(),
            new AssignValueStepCodeEmitter(),
            new ComputeStepCodeEmitter(),
            new EvalExpressionStepCodeEmitter(),
            new OutputTextStepCodeEmitter(),
            new NotifyStepCodeEmitter(),
            new MessageBoxStepCodeEmitter(),
            new SplitStringStepCodeEmitter(),
            new StringReplaceStepCodeEmitter(),
            new JoinListStepCodeEmitter(),
            new FormatStringStepCodeEmitter(),
            new RegexExtractStepCodeEmitter(),
            new JsonExtractStepCodeEmitter(),
            new ReadFileStepCodeEmitter(),
            new WriteTextFileStepCodeEmitter(),
            new CheckPathExistsStepCodeEmitter(),
            new GenerateTempFileStepCodeEmitter(),
            new FileOperationStepCodeEmitter(),
            new HttpStepCodeEmitter(),
        });
        return registry;
    }
}
