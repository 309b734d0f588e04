namespace Quicker.ActionRuntime.Abstractions.Operations.Automation;

/// <summary>
/// FlaUI 控制请求。
/// </summary>
public sealed class FlaUiRequest : UiaRequest
{
}
