/*
 * Implements the host service interface by forwarding each call to an optional callback that is
 * set once at initialization. When a callback is unset, the call does nothing, and methods that
 * return a value fall back to a default.
 */
using Quicker.ActionRuntime.Abstractions;

namespace Quicker.ActionRuntime.Integration
{
    /// <summary>宿主服务的委托实现。</summary>
    public sealed class DelegateHostServices : IHostServices
    {
        public Action<string>? OnShowWarning { get; init; }
        public Action<string>? OnShowError { get; init; }
        public Action<string>? OnShowInformation { get; init; }
        public Func<string, string?, HostMessageButton, HostMessageIcon, HostMessageResult>? OnShowMessageBox { get; init; }
        public Action<TextOutputRequest>? OnSendTextToWindow { get; init; }
        public Action<NotificationRequest>? OnShowNotification { get; init; }
        public Func<string?>? OnGetClipboardText { get; init; }
        public Func<string?, string?, string?, string?>? OnPromptText { get; init; }

        public void ShowWarning(string message) => OnShowWarning?.Invoke(message);

        public void ShowError(string message) => OnShowError?.Invoke(message);

        public void ShowInformation(string message) => OnShowInformation?.Invoke(message);

        /// <summary>
        /// With no callback the result is Ok, whatever buttons were requested.
        /// </summary>
        public HostMessageResult ShowMessageBox(string message, string? title, HostMessageButton buttons = HostMessageButton.Ok, HostMessageIcon icon = HostMessageIcon.None) =>
            OnShowMessageBox?.Invoke(message, title, buttons, icon) ?? HostMessageResult.Ok;

        public void SendTextToWindow(TextOutputRequest request) => OnSendTextToWindow?.Invoke(request);

        public void ShowNotification(NotificationRequest request) => OnShowNotification?.Invoke(request);

        /// <summary>
        /// Returns null when no callback is set.
        /// </summary>
        public string? TryGetClipboardText() => OnGetClipboardText?.Invoke();

        /// <summary>
        /// A null result from the callback gives defaultValue, just as a missing callback does; for
        /// example, PromptText("Name?", "Bob") with no callback returns "Bob".
        /// </summary>
        public string? PromptText(string message, string? defaultValue = null, string? title = null) =>
            OnPromptText?.Invoke(message, defaultValue, title) ?? defaultValue;
    }
}
