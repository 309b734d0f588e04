namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 音频控制请求。
/// </summary>
public sealed class AudioControlRequest
{
    /// <summary>
    /// 音频控制种类。
    /// </summary>
    public required AudioControlKind Operation { get; init; }

    /// <summary>
    /// 设置音量值，取值范围 0-100。
    /// </summary>
    public double Volume { get; init; }

    /// <summary>
    /// 是否额外输出当前音量。
    /// </summary>
    public bool IncludeVolume { get; init; }

    /// <summary>
    /// 是否额外输出静音状态。
    /// </summary>
    public bool IncludeIsMuted { get; init; }
}
