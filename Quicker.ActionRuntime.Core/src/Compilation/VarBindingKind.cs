/*
 * Names the six kinds of value a variable binding can hold.
 */
using Quicker.ActionRuntime.Abstractions.Models;
using Quicker.ActionRuntime.Core.Operations;

namespace Quicker.ActionRuntime.Core.Compilation;

internal enum VarBindingKind
{
    Text,
    Integer,
    Number,
    Boolean,
    List,
    Object,
}
