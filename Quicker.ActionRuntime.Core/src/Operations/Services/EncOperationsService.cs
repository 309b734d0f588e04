/*
 * Stateless adapter that exposes EncOperations through IEncOperations: Hash takes a plain hash
 * request and Hmac a keyed one, and each returns the static helper's EncResult unchanged.
 */
namespace Quicker.ActionRuntime.Core.Operations.Services;

public sealed class EncOperationsService :
    Quicker.ActionRuntime.Abstractions.Operations.Core.IEncOperations
{
    public Quicker.ActionRuntime.Abstractions.Operations.Core.EncResult Hash(
        Quicker.ActionRuntime.Abstractions.Operations.Core.EncHashRequest request)
    {
        return EncOperations.Hash(request);
    }

    public Quicker.ActionRuntime.Abstractions.Operations.Core.EncResult Hmac(
        Quicker.ActionRuntime.Abstractions.Operations.Core.EncHmacRequest request)
    {
        return EncOperations.Hmac(request);
    }
}
