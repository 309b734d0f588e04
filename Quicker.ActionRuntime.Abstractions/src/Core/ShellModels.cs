/*
 * Request and result shapes for character info, clipboard read, write and wait, colour, and
 * compare steps. Requests hold inputs with defaults, plus Include flags that choose which outputs
 * a step wants. Results reuse OperationResultBase, hiding its Ok and Fail so the factories return
 * the derived type. ClipboardOperationResult and ClipboardExtendedResult have the same factory
 * shape and differ only in type.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Core;

// ========== CharInfo ==========

public sealed class CharInfoRequest
{
    /// <summary>
    /// A string rather than a char, so it may hold several characters or none. This type checks no
    /// length.
    /// </summary>
    public string? Char { get; init; }

    public bool IncludeUnicodeNum { get; init; }

    public bool IncludeUnicodeHex { get; init; }

    public bool IncludePinyin { get; init; }

    public bool IncludePinyinFirstChar { get; init; }

    public bool IncludePinyinAll { get; init; }

    public bool IncludePinyinFirstCharAll { get; init; }
}

public sealed class CharInfoResult : Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase
{
    public static new CharInfoResult Ok(Dictionary<string, object?>? outputs = null) =>
        Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase.Ok<CharInfoResult>(outputs);

    public static new CharInfoResult Fail(string message) =>
        Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase.Fail<CharInfoResult>(message);
}

// ========== Clipboard (basic) ==========

public sealed class GetClipboardTextRequest
{
    /// <summary>
    /// Defaults to the UnicodeText format, utf-8 encoding and a 400 ms wait. Encoding is nullable,
    /// so a request can still set it to null.
    /// </summary>
    public string Format { get; init; } = "UnicodeText";

    public string? CustomFormat { get; init; }

    public string? Encoding { get; init; } = "utf-8";

    public int WaitMs { get; init; } = 400;

    public bool IncludeCleanHtml { get; init; }

    public bool IncludeHtmlDoc { get; init; }

    public bool IncludeUrl { get; init; }

    public bool IncludeElapsedMs { get; init; }
}

public sealed class WriteClipboardRequest
{
    /// <summary>
    /// Type defaults to auto. Input is object-typed, while Html and Text sit beside it as separate
    /// strings.
    /// </summary>
    public string Type { get; init; } = "auto";

    public string? CustomFormat { get; init; }

    public object? Input { get; init; }

    public string? Html { get; init; }

    public string? Text { get; init; }

    public string? SuccessMsg { get; init; }
}

// ========== Clipboard (extended) ==========

public sealed class ClipboardOperationResult : Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase
{
    public static new ClipboardOperationResult Ok(Dictionary<string, object?>? outputs = null) =>
        Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase.Ok<ClipboardOperationResult>(outputs);

    public static new ClipboardOperationResult Fail(string message) =>
        Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase.Fail<ClipboardOperationResult>(message);
}

public sealed class GetClipboardImageRequest
{
    public bool IncludeImage { get; init; }

    public bool IncludeBase64 { get; init; }
}

public sealed class GetClipboardFilesRequest
{
    public bool IncludeFileList { get; init; }
}

public sealed class WriteClipboardFilesRequest
{
    public IReadOnlyList<string>? FilePaths { get; init; }

    public bool CopyFile { get; init; }
}

public sealed class WaitClipboardChangeRequest
{
    /// <summary>
    /// Waits up to 5000 ms by default. The type allows a null Formats list.
    /// </summary>
    public int TimeoutMs { get; init; } = 5000;

    public IReadOnlyList<string>? Formats { get; init; }

    public bool IncludeChangedFormat { get; init; }
}

public sealed class ClipboardExtendedResult : Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase
{
    public static new ClipboardExtendedResult Ok(Dictionary<string, object?>? outputs = null) =>
        Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase.Ok<ClipboardExtendedResult>(outputs);

    public static new ClipboardExtendedResult Fail(string message) =>
        Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase.Fail<ClipboardExtendedResult>(message);
}

// ========== Color ==========

public sealed class ColorRequest
{
    public required ColorOperationKind Operation { get; init; }

    public string? OperationKey { get; init; }

    public string? Color { get; init; }

    public string? Color2 { get; init; }

    /// <summary>
    /// A plain double with default 0. No range is enforced here.
    /// </summary>
    public double Factor { get; init; }

    public string? OutputFormat { get; init; }

    /// <summary>
    /// Each Include flag asks for one output component: value, text, A, R, G, B, hue, HSL
    /// saturation and lightness, HSV saturation and value. All of them default to false.
    /// </summary>
    public bool IncludeValue { get; init; }

    public bool IncludeTextValue { get; init; }

    public bool IncludeA { get; init; }

    public bool IncludeR { get; init; }

    public bool IncludeG { get; init; }

    public bool IncludeB { get; init; }

    public bool IncludeHue { get; init; }

    public bool IncludeHslS { get; init; }

    public bool IncludeHslL { get; init; }

    public bool IncludeHsvS { get; init; }

    public bool IncludeHsvV { get; init; }
}

public sealed class ColorResult : Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase
{
    public static new ColorResult Ok(Dictionary<string, object?>? outputs = null) =>
        Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase.Ok<ColorResult>(outputs);

    public static new ColorResult Fail(string message) =>
        Quicker.ActionRuntime.Abstractions.Operations.OperationResultBase.Fail<ColorResult>(message);
}

// ========== Compare ==========

public sealed class CompareRequest
{
    public required CompareKind Operation { get; init; }

    public string? OperationKey { get; init; }

    public object? Left { get; init; }

    public object? Right { get; init; }

    /// <summary>
    /// CaseSensitive and IsNumeric default to false. Left and Right are object-typed, so values of
    /// any type reach the comparison.
    /// </summary>
    public bool CaseSensitive { get; init; }

    public bool IsNumeric { get; init; }

    public bool IncludeValue { get; init; }
}
