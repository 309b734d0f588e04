/*
 * Defines UI step settings as init-only option objects with string-typed choices, along with a
 * message-box result and the output key names these steps publish.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Ui;

public sealed class TextOutputOptions
{
    public string Content { get; init; } = "";
    /// <summary>
    /// These defaults match TextOutputRequest field for field: copy-and-paste on, 50 ms before the
    /// paste and 10 ms after it.
    /// </summary>
    public bool UseCopyPaste { get; init; } = true;
    public int DelayBeforePasteMs { get; init; } = 50;
    public int DelayAfterPasteMs { get; init; } = 10;
    public bool AppendReturn { get; init; }
    public int DelayBetweenCharMs { get; init; }
    public bool HideInHistory { get; init; }
}

public sealed class NotificationOptions
{
    public string Message { get; init; } = "";
    /// <summary>
    /// Type and Style are free strings defaulting to "Info" and "Default"; no conversion to
    /// HostNotificationLevel happens in this type.
    /// </summary>
    public string Type { get; init; } = "Info";
    public int MaxLines { get; init; }
    public string? ClickAction { get; init; }
    public string Style { get; init; } = "Default";
}

public sealed class MessageBoxOptions
{
    public string Message { get; init; } = "";
    public string Title { get; init; } = "Quicker";
    public string Buttons { get; init; } = "OK";
    public string Icon { get; init; } = "Information";
}

public sealed class UiMessageBoxResult
{
    public required string Result { get; init; }
    public bool OkOrYes { get; init; }
}

public static class UiOutputCatalog
{
    public static readonly IReadOnlyList<string> OutputTextOutputs = new[] { "isSuccess" };
    public static readonly IReadOnlyList<string> MessageBoxOutputs = new[] { "result", "okOrYes" };
}
