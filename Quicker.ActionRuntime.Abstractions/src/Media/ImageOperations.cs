/*
 * Image contract covering info, Base64 conversion, file writing, processing and search, each
 * returning ImageOperationResult.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Media;

/// <summary>
/// Transform kinds, with Unsupported placed last, after the real transforms.
/// </summary>
public enum ImageProcessKind
{
    Resize,
    Crop,
    Rotate,
    Flip,
    Grayscale,
    Threshold,
    Unsupported
}

/// <summary>
/// The places an input image can come from.
/// </summary>
public enum ImageSourceKind
{
    File,
    Base64,
    Clipboard,
    Variable
}

public interface IImageOperations
{
    ImageOperationResult GetInfo(ImageInfoRequest request);
    ImageOperationResult ToBase64(ImageConvertRequest request);
    ImageOperationResult WriteFile(WriteImageFileRequest request);
    ImageOperationResult Process(ImageProcessRequest request);
    ImageOperationResult Search(ImageSearchRequest request);
}
