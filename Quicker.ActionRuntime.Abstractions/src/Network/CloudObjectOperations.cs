/*
 * CloudObjectOperationKind names upload, download, delete and URL lookup, plus Unsupported. Object
 * requests go through a single Execute that returns CloudResult.
 */
using Quicker.ActionRuntime.Abstractions;

namespace Quicker.ActionRuntime.Abstractions.Operations.Network;

public enum CloudObjectOperationKind
{
    Upload,
    Download,
    Delete,
    GetUrl,
    Unsupported
}

public interface ICloudObjectOperations
{
    CloudResult Execute(CloudObjectRequest request);
}
