/*
 * Request shapes for host UI steps and one shared result type. The steps cover text, menu, wait
 * window, selection, selected text, key input, progress, list and image. The requests are plain
 * init-only property bags. HostUiResult builds success and failure results through the base
 * class's generic factories. Unsupported is the failure for a step that needs the desktop UI.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Host;

// ========== ShowText ==========

public sealed class ShowTextRequest
{
    public string? Title { get; init; }

    public required string Content { get; init; }

    /// <summary>
    /// Defaults to true, so a request that omits it shows read-only text.
    /// </summary>
    public bool ReadOnly { get; init; } = true;
}

// ========== ShowMenu ==========

public sealed class ShowMenuRequest
{
    public required IReadOnlyList<string> Items { get; init; }

    public int X { get; init; }

    public int Y { get; init; }

    public bool IncludeSelected { get; init; }
}

// ========== ShowWaitWindow ==========

public sealed class ShowWaitWindowRequest
{
    public string? Message { get; init; }

    public bool Close { get; init; }
}

// ========== SelectionDialog ==========

public sealed class SelectionDialogRequest
{
    public required IReadOnlyList<string> Items { get; init; }

    public string? Title { get; init; }

    public bool MultiSelect { get; init; }

    public bool IncludeSelected { get; init; }
}

// ========== GetSelectedText ==========

public sealed class GetSelectedTextRequest
{
    public string? Method { get; init; }

    public bool IncludeText { get; init; }
}

// ========== InputScript ==========

public sealed class InputScriptRequest
{
    public required string Keys { get; init; }
}

// ========== ReportProgress ==========

public sealed class ReportProgressRequest
{
    public double Percent { get; init; }

    public string? Message { get; init; }
}

// ========== ManageList ==========

public sealed class ManageListRequest
{
    /// <summary>
    /// Typed as object, so any list shape is accepted here, and its shape is not checked by this
    /// type.
    /// </summary>
    public required object List { get; init; }

    public string? Title { get; init; }

    public bool IncludeList { get; init; }
}

// ========== ShowImage ==========

public sealed class ShowImageRequest
{
    public required string Source { get; init; }
}

// ========== Result ==========

public sealed class HostUiResult : Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase
{
    /// <summary>
    /// The new modifier hides the base class's static Ok, so HostUiResult.Ok returns a HostUiResult
    /// rather than the base type. outputs may be null.
    /// </summary>
    public static new HostUiResult Ok(Dictionary<string, object?>? outputs = null) =>
        Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase.Ok<HostUiResult>(outputs);

    public static new HostUiResult Fail(string message) =>
        Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase.Fail<HostUiResult>(message);

    /// <summary>
    /// Always a failure built through Fail. The message is the step key followed by a fixed
    /// sentence, e.g. showText gives "showText requires Quicker desktop UI and is not supported in
    /// ActionRuntime."
    /// </summary>
    public static HostUiResult Unsupported(string stepKey) =>
        Fail(stepKey + " requires Quicker desktop UI and is not supported in ActionRuntime.");
}
