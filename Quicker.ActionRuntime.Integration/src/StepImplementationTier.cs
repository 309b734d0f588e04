namespace Quicker.ActionRuntime.Integration;

/// <summary>
/// Describes how a step type is implemented inside this project.
/// </summary>
public enum StepImplementationTier
{
    Full,

    Partial,

    MockOnly,

    /// <summary>
    /// Not implemented end-to-end.
    /// </summary>
    Unsupported,
}
