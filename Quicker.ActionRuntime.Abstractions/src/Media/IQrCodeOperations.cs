/*
 * QR code contract: one call creates a code from a request and one reads a code; both return
 * QrCodeResult.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Media;

public interface IQrCodeOperations
{
    QrCodeResult Create(CreateQrCodeRequest request);
    QrCodeResult Read(ReadQrCodeRequest request);
}
