/*
 * Exposes message box, confirm, prompt and paste calls to scripts. Each public method turns a
 * loosely typed options object into a key-value map through ScriptApiOptions.CreateInputs. It then
 * reads typed fields from that map and passes them, with the stored host services, to
 * UiOperations. When a key is missing or null, the private readers return null, false or a given
 * default.
 */
using System;
using System.Collections.Generic;
using Quicker.ActionRuntime.Core.Operations;
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Scripting.Internal;

namespace Quicker.ActionRuntime.Scripting.Api;

public sealed class ScriptUiApi
{
    private readonly Abstractions.IHostServices _hostServices;

    internal ScriptUiApi(Abstractions.IHostServices hostServices)
    {
        _hostServices = hostServices;
    }

    public Dictionary<string, object?> MessageBox(string message, object? options = null)
    {
        var inputs = ScriptApiOptions.CreateInputs(options);
        var msgOptions = new UiMessageBoxOptions
        {
            Title = ReadString(inputs, "title"),
            Buttons = ReadString(inputs, "buttons"),
            Icon = ReadString(inputs, "icon"),
            Operation = ReadString(inputs, "operation"),
        };

        return UiOperations.ShowMessageBox(_hostServices, message, msgOptions);
    }

    public void Paste(string content, object? options = null)
    {
        var inputs = ScriptApiOptions.CreateInputs(options);
        var pasteOptions = new PasteTextOptions
        {
            Method = ReadString(inputs, "method"),
            AppendReturn = ReadBool(inputs, "appendReturn"),
            DelayBeforePasteMs = ReadInt(inputs, "delayBeforePaste", 50),
            DelayAfterPasteMs = ReadInt(inputs, "delayAfterPaste", 10),
            DelayBetweenCharMs = ReadInt(inputs, "delayBetweenChar", 0),
            HideInHistory = ReadBool(inputs, "hideInHistory"),
        };

        UiOperations.PasteText(_hostServices, content, pasteOptions);
    }

    public bool Confirm(string message, object? options = null)
    {
        var inputs = ScriptApiOptions.CreateInputs(options);
        inputs["message"] = message;
        // TryAdd keeps any buttons or icon the caller supplied and fills the default only when the
        // key is absent. The ?? fallbacks below cover a key that is present but null.
        inputs.TryAdd("buttons", "OKCancel");
        inputs.TryAdd("icon", "Question");
        var result = UiOperations.ShowMessageBox(_hostServices, message, new UiMessageBoxOptions
        {
            Title = ReadString(inputs, "title"),
            Buttons = ReadString(inputs, "buttons") ?? "OKCancel",
            Icon = ReadString(inputs, "icon") ?? "Question",
        });

        // If the returned map has no "okOrYes" key, the dictionary indexer throws. A null value
        // converts to false.
        return System.Convert.ToBoolean(result["okOrYes"]);
    }

    public string? Prompt(string message, object? options = null)
    {
        var inputs = ScriptApiOptions.CreateInputs(options);
        return UiOperations.Prompt(_hostServices, message, new PromptOptions
        {
            DefaultValue = ReadString(inputs, "defaultValue"),
            Title = ReadString(inputs, "title"),
            Prompt = ReadString(inputs, "prompt"),
        });
    }

    private static string? ReadString(IReadOnlyDictionary<string, object?> map, string key)
    {
        if (!map.TryGetValue(key, out var value)) return null;
        if (value is null) return null;
        // Non-string values become text through ToString, so the number 3 is read as "3".
        return value.ToString();
    }

    private static bool ReadBool(IReadOnlyDictionary<string, object?> map, string key)
    {
        // A missing or null value short-circuits to false. Otherwise Convert.ToBoolean accepts
        // values such as "True" or nonzero numbers and throws on strings it cannot parse.
        return map.TryGetValue(key, out var value) && value is not null && System.Convert.ToBoolean(value);
    }

    private static int ReadInt(IReadOnlyDictionary<string, object?> map, string key, int defaultValue = 0)
    {
        if (!map.TryGetValue(key, out var value) || value is null) return defaultValue;
        // Convert.ToInt32 rounds a double to the nearest even integer, so 2.5 becomes 2. It throws
        // on non-numeric strings.
        return System.Convert.ToInt32(value);
    }
}
