/*
 * Executes a download request and returns a DownloadResult.
 */
using Quicker.ActionRuntime.Abstractions;

namespace Quicker.ActionRuntime.Abstractions.Operations.Network;

public interface IDownloadOperations
{
    DownloadResult Execute(DownloadRequest request);
}
