namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// 播放声音请求。
/// </summary>
public sealed class PlaySoundRequest
{
    /// <summary>
    /// 要播放的音频文件路径。留空时播放系统通知音。
    /// </summary>
    public string FilePath { get; init; }

    /// <summary>
    /// 是否等待播放完成。
    /// </summary>
    public bool Wait { get; init; }
}
