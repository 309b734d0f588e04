/*
 * Request and result shapes of the screen-capture, QR-code, image-bed and image services. Images
 * come as a source kind plus a value (a path, Base64 text or an image object); results keep their
 * outputs in OperationResultBase.
 */
using System.Collections.Generic;

namespace Quicker.ActionRuntime.Abstractions.Operations.Media;

// ========== Capture ==========

public sealed class ScreenCaptureRequest
{
    public CaptureRegionKind Region { get; init; }

    /// <summary>
    /// Region 为 Region 时的区域，格式 x,y,width,height。
    /// </summary>
    public string? Rect { get; init; }

    /// <summary>
    /// 保存路径；为空时只输出图片对象。
    /// </summary>
    public string? SavePath { get; init; }
}

public sealed class LongScreenshotRequest
{
    public string? SavePath { get; init; }

    public int MaxHeight { get; init; }
}

public sealed class CaptureResult : OperationResultBase
{
    public static CaptureResult Ok(Dictionary<string, object> outputs = null) => Ok<CaptureResult>(outputs);
    public static CaptureResult Fail(string message) => Fail<CaptureResult>(message);
}

// ========== QrCode ==========

public sealed class CreateQrCodeRequest
{
    public required string Content { get; init; }

    public int Size { get; init; } = 256;

    public string? SavePath { get; init; }
}

public sealed class ReadQrCodeRequest
{
    public ImageSourceKind Source { get; init; }

    public object? Image { get; init; }
}

public sealed class QrCodeResult : OperationResultBase
{
    public static QrCodeResult Ok(Dictionary<string, object> outputs = null) => Ok<QrCodeResult>(outputs);
    public static QrCodeResult Fail(string message) => Fail<QrCodeResult>(message);
}

// ========== ImageBed ==========

public sealed class TempImageBedRequest
{
    public ImageSourceKind Source { get; init; }

    public object? Image { get; init; }
}

public sealed class ImageBedResult : OperationResultBase
{
    public static ImageBedResult Ok(Dictionary<string, object> outputs = null) => Ok<ImageBedResult>(outputs);
    public static ImageBedResult Fail(string message) => Fail<ImageBedResult>(message);
}

// ========== Image ==========

public sealed class ImageInfoRequest
{
    public ImageSourceKind Source { get; init; }

    public object? Image { get; init; }
}

public sealed class ImageConvertRequest
{
    public ImageSourceKind Source { get; init; }

    public object? Image { get; init; }

    /// <summary>
    /// 输出格式，如 png、jpg。
    /// </summary>
    public string Format { get; init; } = "png";
}

public sealed class WriteImageFileRequest
{
    public ImageSourceKind Source { get; init; }

    public object? Image { get; init; }

    public required string FilePath { get; init; }

    public string? Format { get; init; }
}

public sealed class ImageProcessRequest
{
    public required ImageProcessKind Operation { get; init; }

    public string? OperationKey { get; init; }

    public ImageSourceKind Source { get; init; }

    public object? Image { get; init; }

    /// <summary>
    /// 操作参数（尺寸、区域、角度、阈值等）。
    /// </summary>
    public string? Parameters { get; init; }
}

public sealed class ImageSearchRequest
{
    /// <summary>
    /// 要查找的图片。
    /// </summary>
    public object? Template { get; init; }

    /// <summary>
    /// 在其中查找的图片；为空时在屏幕上查找。
    /// </summary>
    public object? Image { get; init; }

    public double Similarity { get; init; } = 0.9;
}

public sealed class ImageOperationResult : OperationResultBase
{
    public static ImageOperationResult Ok(Dictionary<string, object> outputs = null) => Ok<ImageOperationResult>(outputs);
    public static ImageOperationResult Fail(string message) => Fail<ImageOperationResult>(message);
}
