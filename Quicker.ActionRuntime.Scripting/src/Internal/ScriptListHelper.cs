/*
 * Converts a value to a list of strings, rethrowing an InvalidOperationException from the
 * conversion as ScriptHostException with the same message.
 */
using System;
using System.Collections.Generic;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Scripting.Internal;

internal static class ScriptListHelper
{
    internal static IList<string> ToStringList(object value)
    {
        try
        {
            return ListOperations.ToStringList(value);
        }
        catch (InvalidOperationException ex)
        {
            throw new ScriptHostException(ex.Message);
        }
    }
}
