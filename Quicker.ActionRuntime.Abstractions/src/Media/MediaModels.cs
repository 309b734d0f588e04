/*
 * Request and result types of the screen-capture, QR-code, image-bed and image services. Nothing
 * builds or reads them, so they carry no members of their own; results keep their outputs in
 * OperationResultBase.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Media;

// ========== Capture ==========

public sealed class ScreenCaptureRequest { }

public sealed class LongScreenshotRequest { }

public sealed class CaptureResult : OperationResultBase { }

// ========== QrCode ==========

public sealed class CreateQrCodeRequest { }

public sealed class ReadQrCodeRequest { }

public sealed class QrCodeResult : OperationResultBase { }

// ========== ImageBed ==========

public sealed class TempImageBedRequest { }

public sealed class ImageBedResult : OperationResultBase { }

// ========== Image ==========

public sealed class ImageInfoRequest { }

public sealed class ImageConvertRequest { }

public sealed class WriteImageFileRequest { }

public sealed class ImageProcessRequest { }

public sealed class ImageSearchRequest { }

public sealed class ImageOperationResult : OperationResultBase { }
