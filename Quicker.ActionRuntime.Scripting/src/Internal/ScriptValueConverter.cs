/*
 * Converts values passing between scripts and the runtime. JS values are unwrapped, UTC dates
 * become local, ExpandoObject becomes a case-insensitive dictionary and object[] becomes a List,
 * with nested values converted the same way. The parameter helpers leave the expanding to
 * ScriptReturnValueNormalizer.TryNormalize, then run each value through FromScriptValue.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Jint.Native;
using Jint.Native.Object;

namespace Quicker.ActionRuntime.Scripting.Internal;

/// <summary>
/// 脚本侧值与运行时 CLR 值之间的转换：JS 对象（Jint 传入时为 <see cref="ExpandoObject"/>）转为字典，
/// JS 数组（<c>object[]</c>）转为列表；C# 脚本的匿名对象按公共属性展开。
/// </summary>
internal static class ScriptValueConverter
{
    /// <summary>把写回变量的脚本值转为运行时值。</summary>
    internal static object? FromScriptValue(object? value)
    {
        // A JsValue is unwrapped and the result goes through this switch again, so a JS array ends
        // up as a List of converted items. Two expando keys that differ only in case make
        // ToDictionary throw, because the comparer treats them as one key.
        return value switch
        {
            JsValue jsValue => FromScriptValue(jsValue.ToObject()),
            DateTime { Kind: DateTimeKind.Utc } utc => utc.ToLocalTime(),
            ExpandoObject expando => expando.ToDictionary(
                pair => pair.Key,
                pair => FromScriptValue(pair.Value),
                StringComparer.OrdinalIgnoreCase),
            object[] items => items.Select(FromScriptValue).ToList(),
            _ => value,
        };
    }

    /// <summary>把参数/选项对象（JS 对象、字典或匿名对象）转为不区分大小写的字典；无法展开时返回 null。</summary>
    internal static Dictionary<string, object?>? ToParameterDictionary(object? value)
    {
        return ScriptReturnValueNormalizer.TryNormalize(value is JsValue jsValue ? jsValue.ToObject() : value);
    }

    /// <summary>把步骤/子程序的参数对象转为字典，各值按 <see cref="FromScriptValue"/> 转换；无法展开时返回 null。</summary>
    internal static Dictionary<string, object?>? ToRuntimeParameters(object? value)
    {
        // A null from the expansion stays null. Otherwise a second dictionary is built so that
        // each value also gets the FromScriptValue conversion.
        return ToParameterDictionary(value)?
            .ToDictionary(pair => pair.Key, pair => FromScriptValue(pair.Value), StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>把脚本返回的 JS 对象的属性转为变量字典。</summary>
    internal static Dictionary<string, object?> FromJsObject(ObjectInstance value)
    {
        // An object that cannot be expanded gives an empty dictionary, never null.
        return ToRuntimeParameters(value) ?? new Dictionary<string, object?>();
    }
}
