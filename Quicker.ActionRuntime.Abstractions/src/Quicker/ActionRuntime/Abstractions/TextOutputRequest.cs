/*
 * Holds the parameters for two host requests, text output to the focused window and a
 * notification, as init-only objects whose defaults reproduce the usual behavior, so a step only
 * sets what differs. A request built with only Content set asks the host for the copy-and-paste
 * path, with 50 + 10 = 60 ms of delay around the paste keystroke and no per-character delay. Both
 * types are passed unchanged to IHostServices, whose implementations decide how each field is
 * honored.
 */
namespace Quicker.ActionRuntime.Abstractions;

/// <summary>
/// RE-equivalent parameters for sending text to the foreground window
/// (<c>ProViewService.SendText</c>).
/// </summary>
public sealed class TextOutputRequest
{
    /// <summary>The text payload to output; already interpolated by the calling step.</summary>
    public string Content { get; init; } = "";

    /// <summary>
    /// When true (default), simulates the OS clipboard 旧内容保护/新内容输出 sequence by copying
    /// the payload before pasting, with a small settle delay. This preserves text embedded
    /// before Quicker pastes and avoids racing the clipboard hand-off.
    /// </summary>
    public bool UseCopyPaste { get; init; } = true;

    /// <summary>
    /// Milliseconds to wait between copying to the clipboard and sending the paste keystroke,
    /// so the OS has time to commit the new clipboard contents. Quicker's default is 50ms.
    /// </summary>
    public int DelayBeforePasteMs { get; init; } = 50;

    /// <summary>
    /// Milliseconds to wait after sending the paste keystroke before returning to the next step.
    /// Quicker's default is 10ms.
    /// </summary>
    public int DelayAfterPasteMs { get; init; } = 10;

    /// <summary>
    /// When true (and <see cref="Content"/> is empty), the real Quicker adds a single press of
    /// the host's default "enter"/"return" keystroke after restoring the clipboard
    /// (<c>ProViewService.SendText</c>: <c>returnKey = string.IsNullOrEmpty(text); input.AppendHotkey(b.Hotkey, returnKey)</c>).
    /// When <see cref="Content"/> is non-empty the host appends nothing; interpolate the literal
    /// text with a trailing <c>{回车}</c> in <see cref="Content"/> if you need both.
    /// </summary>
    public bool AppendReturn { get; init; }

    /// <summary>
    /// Millisecond delay to insert between consecutive characters when typing the payload char by
    /// char (no clipboard path). 0 disables the throttle.
    /// </summary>
    public int DelayBetweenCharMs { get; init; }

    /// <summary>
    /// When true, excludes this text output from Quicker's history. Host integrations
    /// should forward this through their keyboard/pasteboard APIs where available.
    /// </summary>
    public bool HideInHistory { get; init; }
}

/// <summary>
/// Options for one notification, mirroring
/// <c>WindowsService.ShowNotifyForm</c> / <c>NotifyFormInfo</c>.
/// </summary>
public sealed class NotificationRequest
{
    /// <summary>
    /// Defaults to empty, so a host receives an empty string, never null, when no message is set.
    /// </summary>
    public string Message { get; init; } = "";

    /// <summary>
    /// When unset, this is the zero value of HostNotificationLevel.
    /// </summary>
    public HostNotificationLevel Level { get; init; }

    /// <summary>Maps to <c>NotifyFormInfo.MaxLines</c>; 0 lets the host pick its default.</summary>
    public int MaxLines { get; init; }

    /// <summary>Maps to <c>NotifyFormInfo.ClickAction</c> (lambda executed on notification click).</summary>
    public string? ClickAction { get; init; }

    /// <summary>Maps to <c>NotifyFormInfo.UseAlternateStyle</c> (window background and opacity tweak).</summary>
    public bool UseAlternateStyle { get; init; }
}
