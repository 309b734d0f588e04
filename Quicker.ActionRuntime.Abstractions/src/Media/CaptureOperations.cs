/*
 * Screen capture contract with a regular capture and a long-screenshot call. CaptureRegionKind
 * names full-screen, monitor, window and region targets.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Media;

public enum CaptureRegionKind { FullScreen, Monitor, Window, Region }

public interface ICaptureOperations
{
    CaptureResult Capture(ScreenCaptureRequest request);
    CaptureResult LongScreenshot(LongScreenshotRequest request);
}
