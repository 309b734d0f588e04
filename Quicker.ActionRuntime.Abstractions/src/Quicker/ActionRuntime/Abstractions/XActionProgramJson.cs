/*
 * Reads an action program from JSON. Keys are the model's member names, matched without regard to
 * case (camelCase in files): variables, steps and subPrograms of a program; stepRunnerKey,
 * inputParams ({ "name": { "varKey": ... } or { "value": ... } }), outputParams
 * ({ "name": "variable" }), ifSteps, elseSteps, note, disabled, collapsed, delayMs and stepId of a
 * step; key, type, defaultValue and isOutput of a variable. An object with none of the program
 * keys, or whose values do not fit the model, is refused with a message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Abstractions;

/// <summary>
/// Parses program JSON into an <see cref="XAction"/>.
/// </summary>
public static class XActionProgramJson
{
    private static readonly string[] ProgramKeys = { nameof(XAction.Variables), nameof(XAction.Steps), nameof(XAction.SubPrograms) };

    /// <summary>
    /// Returns true with the program, or false with an error message when the object is not a program.
    /// </summary>
    public static bool TryParse(JObject json, out XAction? program, out string? error)
    {
        program = null;
        error = null;
        if (json is null || !ProgramKeys.Any(key => json.GetValue(key, StringComparison.OrdinalIgnoreCase) != null))
        {
            error = "Program JSON has none of the keys variables, steps, subPrograms.";
            return false;
        }

        try
        {
            program = json.ToObject<XAction>();
        }
        catch (JsonException ex)
        {
            error = "Invalid program JSON: " + ex.Message;
            return false;
        }

        if (program is null)
        {
            error = "Program JSON is empty.";
            return false;
        }

        return true;
    }
}
