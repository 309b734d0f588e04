/*
 * Reports the code of the first character of the request text as a number and as uppercase hex,
 * each only when requested. Any pinyin flag makes the call fail and discards those values.
 */
using System.Globalization;
using Quicker.ActionRuntime.Abstractions.Operations.Core;
namespace Quicker.ActionRuntime.Core.Operations;

public static class CharInfoOperations
{
    public static CharInfoResult Execute(CharInfoRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        var charText = request.Char ?? string.Empty;
        if (string.IsNullOrEmpty(charText))
        {
            return CharInfoResult.Fail("获取字符信息的参数为空！");
        }

        var values = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        // Only the first UTF-16 code unit is read and the rest of the text is ignored; for "Ab"
        // the results are 65 and "41".
        uint code = charText[0];
        if (request.IncludeUnicodeNum)
        {
            values["unicodeNum"] = (int)code;
        }

        if (request.IncludeUnicodeHex)
        {
            values["unicodeHex"] = code.ToString("X", CultureInfo.InvariantCulture);
        }

        if (request.IncludePinyin || request.IncludePinyinFirstChar || request.IncludePinyinAll || request.IncludePinyinFirstCharAll)
        {
            return CharInfoResult.Fail("拼音相关输出需要 Quicker 拼音库，ActionRuntime 暂不支持。");
        }

        return CharInfoResult.Ok(values);
    }
}
