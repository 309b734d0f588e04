/*
 * Uploads an image described by a temporary image-bed request and returns the result.
 */
using Quicker.ActionRuntime.Abstractions;

namespace Quicker.ActionRuntime.Abstractions.Operations.Media;

public interface IImageBedOperations
{
    ImageBedResult Upload(TempImageBedRequest request);
}
