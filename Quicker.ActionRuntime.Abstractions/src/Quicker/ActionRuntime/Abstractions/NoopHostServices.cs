/*
 * Answers every host call with a fixed result and no side effects: message boxes report Ok,
 * clipboard reads return null and prompts return the caller's default, so runs without a UI
 * proceed as if each prompt were accepted. Interface members with default bodies keep those
 * defaults.
 */
namespace Quicker.ActionRuntime.Abstractions;

/// <summary>
/// Host services implementation that ignores all requests; prompts return the default value.
/// </summary>
public sealed class NoopHostServices : IHostServices
{
    public static NoopHostServices Instance { get; } = new();

    public void ShowWarning(string message)
    {
    }

    public void ShowError(string message)
    {
    }

    public void ShowInformation(string message)
    {
    }

    public HostMessageResult ShowMessageBox(
        string message,
        string title,
        HostMessageButton buttons = HostMessageButton.Ok,
        HostMessageIcon icon = HostMessageIcon.None) => HostMessageResult.Ok;

    public void SendTextToWindow(TextOutputRequest request)
    {
    }

    public void ShowNotification(NotificationRequest request)
    {
    }

    public string? TryGetClipboardText() => null;

    public string? PromptText(string message, string? defaultValue = null, string? title = null) => defaultValue;
}
