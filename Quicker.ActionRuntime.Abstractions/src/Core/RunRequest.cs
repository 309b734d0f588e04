namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

/// <summary>
/// 程序运行请求。
/// </summary>
public sealed class RunRequest
{
    /// <summary>
    /// 工具的路径（相对于 Quicker 内建路径或全路径）。
    /// </summary>
    public required string Path { get; init; }

    /// <summary>
    /// 命令行参数。
    /// </summary>
    public string Arguments { get; init; }

    /// <summary>
    /// 如果主路径的 PATH 无法识别，则使用的备选路径。
    /// </summary>
    public string AlternativePath { get; init; }

    /// <summary>
    /// 工作目录路径。
    /// </summary>
    public string SetWorkingDir { get; init; }

    /// <summary>
    /// 窗口样式：Normal, MIN, MAX, Hide。
    /// </summary>
    public string WindowStyle { get; init; }

    /// <summary>
    /// 是否以管理员身份运行。
    /// </summary>
    public bool RunAsAdmin { get; init; }

    /// <summary>
    /// 是否等待程序空闲状态。
    /// </summary>
    public bool WaitInputIdle { get; init; }

    /// <summary>
    /// 是否等待进程退出。
    /// </summary>
    public bool WaitExit { get; init; }

    /// <summary>
    /// CLI 输出编码类型：oem(OEM代码页)/utf8(UTF-8无BOM)/unicode(UTF-16LE)/utf32/base64。
    /// </summary>
    public string OutputEncoding { get; init; } = "oem";

    /// <summary>
    /// 运行用户名称。
    /// </summary>
    public string Username { get; init; }

    /// <summary>
    /// 运行用户密码。
    /// </summary>
    public string Password { get; init; }

    /// <summary>
    /// 环境变量，格式: Key:Value|Key2:Value2。
    /// </summary>
    public string EnvVariables { get; init; }

    /// <summary>
    /// 是否输出进程 PID。
    /// </summary>
    public bool IncludePid { get; init; }

    /// <summary>
    /// 是否输出进程主窗口句柄。
    /// </summary>
    public bool IncludeMainWinHandle { get; init; }

    /// <summary>
    /// 是否输出窗口标题。
    /// </summary>
    public bool IncludeMainWinTitle { get; init; }

    /// <summary>
    /// 是否输出标准输出流（按命令文本返回字符串；自定义实现未收集输出时为 null）。
    /// </summary>
    public bool IncludeStdout { get; init; }

    /// <summary>
    /// 是否输出 CombinedOutput 结果列表。
    /// </summary>
    public bool IncludeStdoutOnly { get; init; }

    /// <summary>
    /// 是否输出标准错误流（按命令文本返回字符串；自定义实现未收集输出时为 null）。
    /// </summary>
    public bool IncludeStderr { get; init; }

    /// <summary>
    /// 是否输出退出代码。
    /// </summary>
    public bool IncludeExitCode { get; init; }
}
