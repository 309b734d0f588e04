/*
 * Implements the host-services callbacks by writing tagged text lines instead of showing any UI.
 * Warnings and errors go to ErrorWriter and all other output goes to OutputWriter. No method reads
 * input, so prompts and dialogs answer with fixed values.
 */
using Quicker.ActionRuntime.Abstractions;

namespace Quicker.ActionRuntime.Integration;

/// <summary>
/// 将宿主服务调用输出到控制台的默认实现。
/// </summary>
/// <remarks>
/// 供控制台调试环境使用，
/// 能让脚本里的 MsgBox、notify、outputText、userInput 等宿主 API 正常落到控制台。
/// </remarks>
public sealed class ConsoleHostServices : IHostServices
{
    /// <summary>
    /// 普通日志输出流。默认写到标准输出。
    /// </summary>
    public TextWriter OutputWriter { get; init; } = Console.Out;

    /// <summary>
    /// 错误/告警输出流。默认写到标准错误。
    /// </summary>
    public TextWriter ErrorWriter { get; init; } = Console.Error;

    /// <summary>
    /// 显示警告消息。
    /// </summary>
    public void ShowWarning(string message)
    {
        ErrorWriter.WriteLine("[warning] " + message);
    }

    /// <summary>
    /// 显示错误消息。
    /// </summary>
    public void ShowError(string message)
    {
        ErrorWriter.WriteLine("[error] " + message);
    }

    /// <summary>
    /// 显示一般提示或调试信息。
    /// </summary>
    public void ShowInformation(string message)
    {
        OutputWriter.WriteLine("[info] " + message);
    }

    /// <summary>
    /// 通过控制台输出模拟 MsgBox 对话框。
    /// </summary>
    public HostMessageResult ShowMessageBox(string message, string title, HostMessageButton buttons = HostMessageButton.OK, HostMessageIcon icon = HostMessageIcon.None)
    {
        OutputWriter.WriteLine($"[msgbox:{icon}:{buttons}] {title}: {message}");
        // No key is read: yes/no style boxes always answer YES and every other button set answers
        // Ok, so scripts take the affirmative branch.
        return buttons is HostMessageButton.YesNo or HostMessageButton.YesNoCancel ? HostMessageResult.YES : HostMessageResult.Ok;
    }

    /// <summary>
    /// 将文本输出或粘贴到控制台输出流。
    /// </summary>
    public void SendTextToWindow(TextOutputRequest request)
    {
        // UseCopyPaste only changes the tag; the content is written the same way in both modes.
        var mode = request.UseCopyPaste ? "paste" : "input";
        OutputWriter.WriteLine($"[outputText:{mode}] {request.Content}");
    }

    /// <summary>
    /// 通过控制台输出模拟气泡通知。
    /// </summary>
    public void ShowNotification(NotificationRequest request)
    {
        OutputWriter.WriteLine($"[notify:{request.Level}] {request.Message}");
    }

    /// <summary>
    /// 尝试获取剪贴板文本。控制台环境下始终返回 null。
    /// </summary>
    public string? TryGetClipboardText() => null;

    /// <summary>
    /// 通过控制台提示输入文本。
    /// </summary>
    public string? PromptText(string message, string? defaultValue = null, string? title = null)
    {
        OutputWriter.WriteLine($"[prompt:{title ?? "Input"}] {message}");
        // An empty default prints no extra line but is still returned unchanged.
        if (!string.IsNullOrEmpty(defaultValue))
        {
            OutputWriter.WriteLine($"default: {defaultValue}");
        }

        // The console is never read, so the prompt answers with the default value, which may be
        // null.
        return defaultValue;
    }
}
