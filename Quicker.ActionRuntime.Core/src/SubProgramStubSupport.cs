using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;
namespace Quicker.ActionRuntime.Core;

/// <summary>
/// Shared output synthesis for mock subprogram returns.
/// </summary>
internal static class SubProgramStubSupport
{
    internal const string DefaultResultText = "mock-subprogram-result";

    /// <summary>
    /// If the value is empty, use settings or synthetic text.
    /// </summary>
    internal static object? ResolveStubOutputValue(object? value)
    {
        if (!string.IsNullOrEmpty(Convert.ToString(value)))
        {
            return value;
        }

        return ResolveStubResultText();
    }

    internal static string ResolveStubResultText()
    {
        if (RuntimeServices.TryResolve<ISubProgramStubSettings>(out var settings)
            && !string.IsNullOrWhiteSpace(settings.ResultText))
        {
            return settings.ResultText;
        }

        return DefaultResultText;
    }
}
