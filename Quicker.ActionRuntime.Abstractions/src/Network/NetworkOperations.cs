/*
 * Network contracts for translation, SMTP mail, WebSocket and temporary cloud storage. Each one
 * runs through a single Execute that takes a request.
 */
using Quicker.ActionRuntime.Abstractions;

namespace Quicker.ActionRuntime.Abstractions.Operations.Network;

/// <summary>
/// Connect, send, receive and close steps, plus Unsupported.
/// </summary>
public enum WebSocketOperationKind
{
    Connect,
    Send,
    Receive,
    Close,
    Unsupported
}

public enum TempCloudStoreOperationKind
{
    Put,
    Get,
    Delete,
    Unsupported
}

public interface ITranslationOperations
{
    TranslationResult Execute(TranslationRequest request);
}

public interface ISmtpOperations
{
    SmtpResult Execute(SmtpRequest request);
}

public interface IWebSocketOperations
{
    WebSocketResult Execute(WebSocketRequest request);
}

/// <summary>
/// Returns CloudResult, the same result type as the cloud data and cloud object contracts.
/// </summary>
public interface ITempCloudStoreOperations
{
    CloudResult Execute(TempCloudStoreRequest request);
}
