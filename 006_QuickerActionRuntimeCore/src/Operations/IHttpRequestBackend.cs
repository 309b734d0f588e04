using Quicker.ActionRuntime.Abstractions.Operations.Core;
using System;
using System.Net.Http;

namespace Quicker.ActionRuntime.Core.Operations;

public interface IHttpRequestBackend
{
    HttpResponseResult Execute(HttpRequestOptions options, Action<string>? logWarning = null);
}
