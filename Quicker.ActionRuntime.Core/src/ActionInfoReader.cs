/*
 * Exposes action metadata through IActionInfoReader by passing each lookup to IActionInfoServices.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Info;

namespace Quicker.ActionRuntime.Core;

internal sealed class ActionInfoReader : IActionInfoReader
{
    private readonly IRuntimeContext context;
    private readonly IActionInfoServices services;

    public ActionInfoReader(IRuntimeContext context, IActionInfoServices services)
    {
        this.context = context;
        this.services = services;
    }

    /// <summary>
    /// Only the current-action lookup needs the runtime context held from construction, to know
    /// which action is running.
    /// </summary>
    public ActionInfoSnapshot Current()
    {
        return services.TryGetCurrent(context);
    }

    /// <summary>
    /// The lookup by id uses only the arguments. includeDefinitionJson defaults to false and is
    /// passed on unchanged.
    /// </summary>
    public ActionInfoSnapshot ById(string actionId, bool includeDefinitionJson = false)
    {
        return services.TryGetById(actionId, includeDefinitionJson);
    }
}
