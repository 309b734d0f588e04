/*
 * The declared type of a variable. Callers spell several types in more than one way; each meaning
 * has one value and the other spellings are aliases of it (Int and Long, Bool and Boolean, Decimal,
 * Double and Real, ListString and List, JsonObject and Dictionary). The zero value Unspecified
 * (also None and Any) means no fixed type: the variable holds any object.
 */
namespace Quicker.ActionRuntime.Abstractions.Models;

/// <summary>
/// Variable type of an <see cref="ActionVariable"/>.
/// </summary>
public enum ActionVarType
{
    /// <summary>No declared type; the value may be any object.</summary>
    Unspecified = 0,
    None = Unspecified,
    Any = Unspecified,

    String = 1,
    MultilineString = 2,

    /// <summary>64-bit integer.</summary>
    Int = 3,
    Long = Int,

    /// <summary>Floating-point number.</summary>
    Decimal = 4,
    Double = Decimal,
    Real = Decimal,

    Bool = 5,
    Boolean = Bool,

    DateTime = 6,

    /// <summary>List of strings.</summary>
    ListString = 7,
    List = ListString,

    /// <summary>List of arbitrary objects.</summary>
    ObjectList = 8,

    /// <summary>String-keyed dictionary / JSON object.</summary>
    JsonObject = 9,
    Dictionary = JsonObject,

    /// <summary>File or folder path text.</summary>
    Path = 10,

    /// <summary>Composite value that expressions cannot use directly.</summary>
    Struct = 11,
}
