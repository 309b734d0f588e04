namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 录制声音请求。
/// </summary>
public sealed class RecordSoundRequest
{
    /// <summary>
    /// 输出文件路径（WAV 格式）。
    /// </summary>
    public required string OutputPath { get; init; }

    /// <summary>
    /// 录制持续时间（毫秒）。为 0 时使用默认超时时间。
    /// </summary>
    public int DurationMs { get; init; }

    /// <summary>
    /// 是否包含文件路径输出。
    /// </summary>
    public bool IncludeFilePath { get; init; }
}
