/*
 * Replacement backend that HttpOperations calls synchronously, from both sync and async paths,
 * instead of real HTTP.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using System;
using HttpRequestOptions = Quicker.ActionRuntime.Abstractions.Operations.Core.HttpRequestOptions;

namespace Quicker.ActionRuntime.Core.Operations;

public interface IHttpRequestBackend
{
    HttpResponseResult Execute(HttpRequestOptions options, Action<string>? logWarning = null);
}
