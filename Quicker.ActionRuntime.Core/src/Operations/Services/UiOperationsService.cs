/*
 * Exposes UiOperations through IUiOperations for message boxes, pasting text, prompts and
 * notifications. Unlike the other adapters it holds state: the host services given at construction
 * are passed as the first argument to every static UiOperations call.
 */
namespace Quicker.ActionRuntime.Core.Operations.Services;

public sealed class UiOperationsService :
    Quicker.ActionRuntime.Abstractions.Operations.Core.IUiOperations
{
    /// <summary>
    /// Fixed for the instance's lifetime and shared by all four members.
    /// </summary>
    private readonly Quicker.ActionRuntime.Abstractions.IHostServices _hostServices;

    public UiOperationsService(Quicker.ActionRuntime.Abstractions.IHostServices hostServices)
    {
        // A null host is refused here, so the UiOperations calls made later never receive a null
        // host from this class.
        _hostServices = hostServices
                        ?? throw new System.ArgumentNullException(nameof(hostServices));
    }

    public System.Collections.Generic.Dictionary<string, object> ShowMessageBox(
        Quicker.ActionRuntime.Abstractions.Operations.Core.ShowMessageBoxRequest request)
    {
        return UiOperations.ShowMessageBox(_hostServices, request);
    }

    public void PasteText(
        Quicker.ActionRuntime.Abstractions.Operations.Core.PasteTextRequest request)
    {
        UiOperations.PasteText(_hostServices, request);
    }

    public string Prompt(
        Quicker.ActionRuntime.Abstractions.Operations.Core.PromptRequest request)
    {
        return UiOperations.Prompt(_hostServices, request);
    }

    public void Notify(
        Quicker.ActionRuntime.Abstractions.Operations.Core.NotifyRequest request)
    {
        UiOperations.Notify(_hostServices, request);
    }
}
