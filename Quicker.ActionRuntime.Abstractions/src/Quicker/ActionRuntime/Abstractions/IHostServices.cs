using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Abstractions.Operations.Host;

namespace Quicker.ActionRuntime.Abstractions;

/// <summary>
/// 运行引擎宿主端能力接口。
/// Abstractions 只描述契约；WPF 通知、具体窗口和剪贴板实现由宿主项注入。
/// </summary>
public interface IHostServices
{
    /// <summary>对应 RE <c>RS.记录警告日志</c> + Windows 系统警告音。</summary>
    void ShowWarning(string message);

    /// <summary>对应 RE <c>RS.记录错误日志</c> + Windows 系统错误音。</summary>
    void ShowError(string message);

    /// <summary>对应 RE <c>RS.记录提示日志</c>（无专门提示声）。</summary>
    void ShowInformation(string message);

    /// <summary>对应 <c>ws.ShowMessageBox</c>；同步返回用户选择。</summary>
    HostMessageResult ShowMessageBox(
        string message,
        string title,
        HostMessageButton buttons = HostMessageButton.Ok,
        HostMessageIcon icon = HostMessageIcon.None);

    /// <summary>Sends text to the currently focused window (<c>ProViewService.SendText</c>).</summary>
    void SendTextToWindow(TextOutputRequest request);

    /// <summary>Shows a RE notify/balloon form with parameterized level, click action, and style.</summary>
    void ShowNotification(NotificationRequest request);

    /// <summary>Reads the host clipboard text. Returns null when no text is available.</summary>
    string? TryGetClipboardText();

    /// <summary>
    /// Prompts the user for a free-form string.
    /// </summary>
    string? PromptText(string message, string? defaultValue = null, string? title = null);

    /// <summary>Shows the built-in select-path dialog. Default large-package port is host-owned.</summary>
    public SelectPathResult? ShowSelectPathDialog(SelectPathRequest request) => null;

    /// <summary>Shows a Quicker result/text window (ShowTextForm parity). Default host-owned.</summary>
    public HostUiResult ShowTextWindow(ShowTextRequest request) => null!;

    /// <summary>Shows the Quicker menu (ShowMenu parity). Default host-owned.</summary>
    public HostUiResult ShowMenu(ShowMenuRequest request) => null!;

    /// <summary>Shows/updates/hides the wait window (ShowWaitWindow parity). Default host-owned.</summary>
    public void ShowWaitWindow(ShowWaitWindowRequest request) { }

    /// <summary>Specific selection dialog (CommonSelectionForm parity). Default host-owned.</summary>
    public HostUiResult ShowSelectionDialog(SelectionDialogRequest request) => null!;

    /// <summary>Gets selected text (GetSelectedText parity). Default host-owned.</summary>
    public HostUiResult GetSelectedText(GetSelectedTextRequest request) => null!;

    /// <summary>Text selection tool dialog after simulated Ctrl+C (ShowTextSelectTools parity). Default host-owned.</summary>
    public HostUiResult ShowTextSelectTools(GetSelectedTextRequest request) => null!;

    /// <summary>C#/Python code editor (InputScript parity). Default host-owned.</summary>
    public HostUiResult InputScript(InputScriptRequest request) => null!;

    /// <summary>Reports progress to the wait window (DispatcherService.ReportProgress parity). Default host-owned.</summary>
    public void ReportProgress(ReportProgressRequest request) { }

    /// <summary>Generic list management dialog (ManageList parity). Default host-owned.</summary>
    public HostUiResult ManageList(ManageListRequest request) => null!;

    /// <summary>Shows an image window with zoom/save/close (ShowImage parity). Default host-owned.</summary>
    public void ShowImage(ShowImageRequest request) { }
}
