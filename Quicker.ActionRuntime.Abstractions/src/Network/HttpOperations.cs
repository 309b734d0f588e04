/*
 * HTTP contracts: a client request call, and a server contract whose start, stop and Unsupported
 * kinds all run through one Execute.
 */
using Quicker.ActionRuntime.Abstractions;

namespace Quicker.ActionRuntime.Abstractions.Operations.Network;

public interface IHttpReader
{
    HttpRequestResult Request(HttpRequestOptions options);
}

public enum HttpServerOperationKind
{
    Start,
    Stop,
    Unsupported
}

public interface IHttpServerOperations
{
    HttpServerResult Execute(HttpServerRequest request);
}
