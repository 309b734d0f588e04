/*
 * UI output contract: text output, notifications, message boxes that return a result, and plain
 * information and error messages.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Ui;

public interface IUiReader
{
    void OutputText(TextOutputOptions options);
    void Notify(NotificationOptions options);
    UiMessageBoxResult MessageBox(MessageBoxOptions options);
    void ShowInformation(string message);
    void ShowError(string message);
}
