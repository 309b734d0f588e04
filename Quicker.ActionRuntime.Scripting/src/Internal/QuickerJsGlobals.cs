/*
 * Installs the QuickerExec globals: quickerGetVar and quickerSetVar read and write the facade's
 * Vars, log forwards to the host log, and alert shows an information message. An unknown name
 * reads as null, and a set adds the name or overwrites it.
 */
using System;
using Jint;
using Quicker.ActionRuntime.Abstractions.Scripting;

namespace Quicker.ActionRuntime.Scripting.Internal;

internal static class QuickerJsGlobals
{
    internal static void Register(Engine engine, ScriptContextFacade contextFacade, IScriptHostApi hostApi)
    {
        engine.SetValue("quickerGetVar", (Func<string, object>)(name =>
            contextFacade.Vars.TryGetValue(name, out var v) ? v : null));

        engine.SetValue("quickerSetVar", (Action<string, object>)((name, value) =>
        {
            contextFacade.Vars[name] = value;
        }));

        engine.SetValue("log", (Action<string>)(message => hostApi.Log(message)));
        engine.SetValue("alert", (Action<string>)(message => hostApi.HostServices.ShowInformation(message)));
    }
}
