/*
 * Checks that user-facing steps go through the IHostServices given in the execution package and
 * fail the run when there is none. A recording host logs each call as a line of text and gives
 * fixed answers. The test then compares both the variables the steps wrote and the exact order of
 * host calls.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Abstractions.Operations.Core;
using Quicker.ActionRuntime.Abstractions.Operations.Host;
using static Quicker.ActionRuntime.Tests.Core.CoreTestPrograms;

namespace Quicker.ActionRuntime.Tests.Core;

public class HostStepTests
{
    [Fact]
    public void HostStepsGoThroughThePackageHostServices()
    {
        var host = new RecordingHost();
        var program = new XAction
        {
            Steps =
            [
                Step("sys:MsgBox", new() { ["message"] = "Continue?", ["buttons"] = "YesNo", ["icon"] = "Question" }, new() { ["result"] = "choice", ["okOrYes"] = "yes" }),
                Step("sys:userInput", new() { ["message"] = "Name?", ["defaultValue"] = "Ann" }, new() { ["output"] = "name" }),
                Step("sys:notify", new() { ["msg"] = "line1\nline2", ["type"] = "error", ["maxLines"] = 1 }),
                Step("sys:outputText", new() { ["content"] = "$${name}!", ["method"] = "input" }),
                Step("sys:showText", new() { ["title"] = "T", ["content"] = Var("name") }),
                Step("sys:showmenu", new() { ["items"] = "a|b" }, new() { ["selected"] = "menu" }),
                Step("sys:selectFile", new() { ["title"] = "Pick" }, new() { ["path"] = "file" }),
            ],
        };

        var result = Run(program, host: host);

        Assert.True(result.IsSuccess, result.ErrorMessage);
        var vars = result.OutputVars!;
        // The Yes answer becomes the text "Yes" and sets okOrYes to true; the prompt returns
        // "typed " plus the default.
        Assert.Equal(("Yes", true, "typed Ann"), (vars["choice"], vars["yes"], vars["name"]));
        Assert.Equal(("b", "/picked/Pick"), (vars["menu"], vars["file"]));
        // The list must match exactly, so each step makes exactly one host call, in step order,
        // and no other host methods are called.
        Assert.Equal(
            [
                "box Continue?|Quicker|YesNo|Question",
                "prompt Name?",
                "notify Error line1",
                "send typed Ann!|False",
                "text T|typed Ann",
                "menu a,b",
                "select Pick",
            ],
            host.Calls);
    }

    [Fact]
    public void HostStepWithoutHostSupportFailsTheRun()
    {
        // No host is passed, so the package has none.
        var result = Run(Step("sys:showText", new() { ["content"] = "x" }));

        Assert.False(result.IsSuccess);
        // The error message names the step that needed the host.
        Assert.Contains("showText", result.ErrorMessage);
    }

    /// <summary>
    /// Logs each call as text and answers with fixed values so the results can be checked exactly.
    /// </summary>
    private sealed class RecordingHost : IHostServices
    {
        public List<string> Calls { get; } = [];

        public void ShowWarning(string message) => Calls.Add("warn " + message);

        public void ShowError(string message) => Calls.Add("error " + message);

        public void ShowInformation(string message) => Calls.Add("info " + message);

        public HostMessageResult ShowMessageBox(string message, string title, HostMessageButton buttons, HostMessageIcon icon)
        {
            Calls.Add($"box {message}|{title}|{buttons}|{icon}");
            return HostMessageResult.Yes;
        }

        public void SendTextToWindow(TextOutputRequest request) => Calls.Add($"send {request.Content}|{request.UseCopyPaste}");

        public void ShowNotification(NotificationRequest request) => Calls.Add($"notify {request.Level} {request.Message}");

        /// <summary>
        /// Gives no clipboard text; none of these steps reads it.
        /// </summary>
        public string? TryGetClipboardText() => null;

        public string? PromptText(string message, string? defaultValue, string? title)
        {
            Calls.Add("prompt " + message);
            return "typed " + defaultValue;
        }

        public HostUiResult ShowTextWindow(ShowTextRequest request)
        {
            Calls.Add($"text {request.Title}|{request.Content}");
            return HostUiResult.Ok();
        }

        public HostUiResult ShowMenu(ShowMenuRequest request)
        {
            Calls.Add("menu " + string.Join(",", request.Items));
            // Picks the last item and returns it under "selected", the key the menu step maps to
            // its output variable.
            return HostUiResult.Ok(new() { ["selected"] = request.Items[^1] });
        }

        public SelectPathResult? ShowSelectPathDialog(SelectPathRequest request)
        {
            Calls.Add("select " + request.Title);
            // Returns a path built from the dialog title, so the test can see that the title was
            // passed through.
            return SelectPathResult.Ok(new() { ["path"] = "/picked/" + request.Title });
        }
    }
}
