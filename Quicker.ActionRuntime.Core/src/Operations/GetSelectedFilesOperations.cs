/*
 * Handles getSelectedFiles by passing the request to a registered IGetSelectedFilesOperations
 * service; without one, null arguments throw and any other request returns a failure result.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

public static class GetSelectedFilesOperations
{
    public static GetSelectedFilesResult Execute(GetSelectedFilesRequest request, IHostServices hostServices)
    {
        if (RuntimeServices.TryResolve<IGetSelectedFilesOperations>(out var ops))
            return ops.Execute(request);

        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(hostServices);
        return GetSelectedFilesResult.Fail("getSelectedFiles requires Quicker desktop UI and is not supported in ActionRuntime.");
    }
}
