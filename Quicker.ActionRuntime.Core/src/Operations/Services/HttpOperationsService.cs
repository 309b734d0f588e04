/*
 * Forwards HTTP requests to HttpOperations in synchronous and asynchronous forms, each call
 * wrapped in RuntimeServices.ExecuteWithoutResolve; the optional logWarning callback is passed
 * through untouched.
 */
namespace Quicker.ActionRuntime.Core.Operations.Services;

public sealed class HttpOperationsService :
    Quicker.ActionRuntime.Abstractions.Operations.Core.IHttpOperations
{
    public Quicker.ActionRuntime.Abstractions.Operations.Core.HttpResponseResult Execute(
        Quicker.ActionRuntime.Abstractions.Operations.Core.HttpRequestOptions options,
        System.Action<string> logWarning = null)
    {
        return RuntimeServices.ExecuteWithoutResolve(
            () => HttpOperations.Execute(options, logWarning));
    }

    public System.Threading.Tasks.Task<Quicker.ActionRuntime.Abstractions.Operations.Core.HttpResponseResult>
        ExecuteAsync(
            Quicker.ActionRuntime.Abstractions.Operations.Core.HttpRequestOptions options,
            System.Action<string> logWarning = null)
    {
        // This method does not await anything; it returns the Task from
        // HttpOperations.ExecuteAsync as the wrapper hands it back.
        return RuntimeServices.ExecuteWithoutResolve(
            () => HttpOperations.ExecuteAsync(options, logWarning));
    }
}
