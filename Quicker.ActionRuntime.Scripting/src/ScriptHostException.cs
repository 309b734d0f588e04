/*
 * Exception the script host throws for unsupported step keys, missing subprograms, failed steps
 * and stopped actions.
 */
using System;

namespace Quicker.ActionRuntime.Scripting;

public sealed class ScriptHostException : Exception
{
    public ScriptHostException(string message) : base(message)
    {
    }
}
