/*
 * OCR contract with separate calls for general text recognition and math recognition.
 */
using Quicker.ActionRuntime.Abstractions;

namespace Quicker.ActionRuntime.Abstractions.Operations.Network;

public interface IOcrOperations
{
    OcrResult Recognize(OcrRequest request);
    OcrResult RecognizeMath(MathOcrRequest request);
}
