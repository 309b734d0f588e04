/*
 * CloudDataOperationKind names get, set, delete and list, plus Unsupported. Data requests go
 * through a single Execute that returns CloudResult.
 */
using Quicker.ActionRuntime.Abstractions;

namespace Quicker.ActionRuntime.Abstractions.Operations.Network;

public enum CloudDataOperationKind
{
    Get,
    Set,
    Delete,
    List,
    Unsupported
}

public interface ICloudDataOperations
{
    CloudResult Execute(CloudDataRequest request);
}
