/*
 * Exposes Quicker host and current-action facts through IQuickerInfoReader. Each method passes its
 * call to IQuickerInfoServices, and calls that concern the running action also pass the stored
 * runtime context.
 */
using Quicker.ActionRuntime.Abstractions;
using Quicker.ActionRuntime.Abstractions.Operations.Info;

namespace Quicker.ActionRuntime.Core;

internal sealed class QuickerInfoReader : IQuickerInfoReader
{
    private readonly IRuntimeContext context;
    private readonly IQuickerInfoServices services;

    /// <summary>
    /// The context is fixed for the reader's lifetime, so action-level answers always refer to the
    /// context this reader was built with.
    /// </summary>
    public QuickerInfoReader(IRuntimeContext context, IQuickerInfoServices services)
    {
        this.context = context;
        this.services = services;
    }

    /// <summary>
    /// Host-level queries such as this one take no context.
    /// </summary>
    public bool IsAutoRun() => services.IsAutoRun();

    public int QuickerVersion() => services.GetQuickerVersion();

    public double QuickerStartupSeconds() => services.GetQuickerStartupSeconds();

    public string ActionId() => services.GetActionId(context);

    public string ActionName() => services.GetActionName(context);

    public string SharedActionId() => services.GetSharedActionId(context);

    public int SharedActionRevision() => services.GetSharedActionRevision(context);

    public int ActionCount() => services.GetActionCount(context);

    public bool IsDebugging() => services.IsDebugging(context);

    public string Trigger() => services.GetTrigger(context);

    public string TextParam() => services.GetTextParam(context);

    /// <summary>
    /// markUsed is passed on unchanged. What marking means is left to the service.
    /// </summary>
    public object ImageParam(bool markUsed) => services.GetImageParam(context, markUsed);

    public bool IsPro() => services.IsPro();

    public string UnionId() => services.GetUnionId();

    public bool HasBaiduAccount() => services.HasBaiduAccount();

    public string QuickerThemeMode() => services.GetQuickerThemeMode();

    public bool IsPaused() => services.IsPaused();
}
