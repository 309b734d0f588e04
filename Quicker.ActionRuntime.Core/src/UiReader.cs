/*
 * Adapts UI operations to the host services: the methods that take options objects reject null,
 * turn loosely typed string settings into host enums, and pass a request object to the host. Text
 * output copies its option fields across unchanged. Notifications may be cut to a line limit
 * before sending. Message boxes get a default title, and the result reports whether the user chose
 * OK or Yes.
 */
using Quicker.ActionRuntime.Abstractions;

namespace Quicker.ActionRuntime.Core;

internal sealed class UiReader : Quicker.ActionRuntime.Abstractions.Operations.Ui.IUiReader
{
    private readonly IHostServices _hostUi;

    public UiReader(IHostServices hostServices)
    {
        _hostUi = hostServices;
    }

    public void OutputText(Quicker.ActionRuntime.Abstractions.Operations.Ui.TextOutputOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);

        _hostUi.SendTextToWindow(new TextOutputRequest
        {
            Content = options.Content,
            UseCopyPaste = options.UseCopyPaste,
            AppendReturn = options.AppendReturn,
            DelayBeforePasteMs = options.DelayBeforePasteMs,
            DelayAfterPasteMs = options.DelayAfterPasteMs,
            DelayBetweenCharMs = options.DelayBetweenCharMs,
            HideInHistory = options.HideInHistory
        });
    }

    public void Notify(Quicker.ActionRuntime.Abstractions.Operations.Ui.NotificationOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);

        var message = options.Message;
        // A MaxLines of zero or less turns truncation off, and the message is sent whole.
        if (options.MaxLines > 0)
        {
            // "\r\n" is listed first so a CRLF counts as one break, not two. For example,
            // "a\r\nb\r\nc" with MaxLines 2 becomes "a" and "b" joined by Environment.NewLine.
            // Text that is not cut keeps its own line breaks.
            var lines = message.Split(["\r\n", "\r", "\n"], StringSplitOptions.None);
            if (lines.Length > options.MaxLines)
            {
                message = string.Join(Environment.NewLine, lines.Take(options.MaxLines));
            }
        }

        // MaxLines is still sent to the host even though the text may already be cut.
        _hostUi.ShowNotification(new NotificationRequest
        {
            Message = message,
            Level = ParseNotificationLevel(options.Type),
            MaxLines = options.MaxLines,
            ClickAction = options.ClickAction,
            UseAlternateStyle = string.Equals(options.Style, "Style2", StringComparison.OrdinalIgnoreCase)
        });
    }

    public Quicker.ActionRuntime.Abstractions.Operations.Ui.UiMessageBoxResult MessageBox(
        Quicker.ActionRuntime.Abstractions.Operations.Ui.MessageBoxOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);

        // A null, empty or whitespace-only title falls back to "Quicker".
        var title = string.IsNullOrWhiteSpace(options.Title) ? "Quicker" : options.Title;
        var result = _hostUi.ShowMessageBox(
            options.Message,
            title,
            ParseButtons(options.Buttons),
            ParseIcon(options.Icon));

        // Result holds the host enum name as text. OkOrYes is true only for Ok or Yes, so Cancel
        // and No both give false.
        return new Quicker.ActionRuntime.Abstractions.Operations.Ui.UiMessageBoxResult
        {
            Result = result.ToString(),
            OkOrYes = result is HostMessageResult.Ok or HostMessageResult.Yes
        };
    }

    public void ShowInformation(string message)
    {
        _hostUi.ShowInformation(message);
    }

    public void ShowError(string message)
    {
        _hostUi.ShowError(message);
    }

    /// <summary>
    /// Matching ignores case. Null or an unknown type falls back to Information.
    /// </summary>
    private static HostNotificationLevel ParseNotificationLevel(string type)
    {
        return type?.ToLowerInvariant() switch
        {
            "success" => HostNotificationLevel.Success,
            "warning" => HostNotificationLevel.Warning,
            "error" => HostNotificationLevel.Error,
            "windowstoast" => HostNotificationLevel.WindowsToast,
            _ => HostNotificationLevel.Information
        };
    }

    /// <summary>
    /// Null or an unknown value falls back to a single OK button.
    /// </summary>
    private static HostMessageButton ParseButtons(string value)
    {
        return value?.ToUpperInvariant() switch
        {
            "OKCANCEL" => HostMessageButton.OkCancel,
            "YESNO" => HostMessageButton.YesNo,
            "YESNOCANCEL" => HostMessageButton.YesNoCancel,
            _ => HostMessageButton.Ok
        };
    }

    /// <summary>
    /// Null and unknown values show the Information icon. Only "NONE" shows no icon.
    /// </summary>
    private static HostMessageIcon ParseIcon(string value)
    {
        return value?.ToUpperInvariant() switch
        {
            "HAND" or "ERROR" => HostMessageIcon.Error,
            "QUESTION" => HostMessageIcon.Question,
            "WARNING" or "EXCLAMATION" => HostMessageIcon.Warning,
            "INFORMATION" or "INFO" or "ASTERISK" => HostMessageIcon.Information,
            "NONE" => HostMessageIcon.None,
            _ => HostMessageIcon.Information
        };
    }
}
