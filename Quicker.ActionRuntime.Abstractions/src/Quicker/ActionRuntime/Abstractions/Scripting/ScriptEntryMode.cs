/*
 * The two ways a script can be entered, named MainFunction and QuickerExec.
 */
namespace Quicker.ActionRuntime.Abstractions.Scripting;

public enum ScriptEntryMode
{
    MainFunction,
    QuickerExec
}
