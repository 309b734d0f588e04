/*
 * Parses a color given as 6- or 8-digit hex, with an optional leading #, or as rgb(r,g,b). It then
 * reports the channels, HSL and HSV components and a formatted text form in a case-insensitive
 * dictionary. ParseOperation maps a key to a ColorOperationKind. Execute rejects kinds it cannot
 * run, parses with TryParseColor, converts with RgbToHsl and RgbToHsv, and renders text through
 * FormatColorText. Colors pass between these methods as an (A, R, G, B) byte tuple, where alpha
 * 255 is opaque. Hue is in degrees, and the other components are percentages from 0 to 100.
 */
using Quicker.ActionRuntime.Abstractions.Operations.Core;

namespace Quicker.ActionRuntime.Core.Operations;

/// <summary>颜色操作实现。</summary>
public static class ColorOperations
{
    /// <summary>
    /// Keys are trimmed and matched ignoring case, so " Parse " gives FromString; a null key acts
    /// as empty and, like any unlisted key, gives Unknown.
    /// </summary>
    public static ColorOperationKind ParseOperation(string? operationKey) =>
        (operationKey ?? string.Empty).Trim().ToLowerInvariant() switch
        {
            "fromstring" or "parse" => ColorOperationKind.FromString,
            "tohex" => ColorOperationKind.ToHex,
            "torgb" => ColorOperationKind.ToRgb,
            "lighten" => ColorOperationKind.Lighten,
            "darken" => ColorOperationKind.Darken,
            "mix" => ColorOperationKind.Mix,
            _ => ColorOperationKind.Unknown
        };

    public static ColorResult Execute(ColorRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        if (request.Operation is ColorOperationKind.Lighten or ColorOperationKind.Darken or ColorOperationKind.Mix)
        {
            return ColorResult.Fail((request.OperationKey ?? request.Operation.ToString()) +
                                    " requires Quicker color helpers and is not supported in ActionRuntime.");
        }

        // Three host-UI keys get a specific explanation; any other unknown key is echoed back, or
        // "(empty)" when null.
        if (request.Operation == ColorOperationKind.Unknown)
        {
            var message = (request.OperationKey ?? string.Empty).Trim().ToLowerInvariant() switch
            {
                "selectfromscreen" => "屏幕取色需要 Quicker 宿主 UI，ActionRuntime 不支持。",
                "fromscreenposition" => "屏幕坐标取色需要 Quicker 宿主 UI，ActionRuntime 不支持。",
                "editorselectcolor" => "颜色编辑器需要 Quicker 宿主 UI，ActionRuntime 不支持。",
                _ => "不支持的颜色操作：" + (request.OperationKey ?? "(empty)")
            };
            return ColorResult.Fail(message);
        }

        // FromString, ToHex and ToRgb all continue down the same path, so the result depends on
        // the Include flags and OutputFormat, not on which of the three was requested.
        if (string.IsNullOrWhiteSpace(request.Color))
        {
            return ColorResult.Fail("颜色文本值为空");
        }

        if (!TryParseColor(request.Color, out var rgba))
        {
            return ColorResult.Fail("无法解析颜色：" + request.Color);
        }

        var dict = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        // With no output flag set, the color is still parsed so that bad input fails, but the
        // success result carries no dictionary.
        var anyDetail = request.IncludeValue || request.IncludeTextValue || request.IncludeA ||
                        request.IncludeR || request.IncludeG || request.IncludeB ||
                        request.IncludeHue || request.IncludeHslS || request.IncludeHslL ||
                        request.IncludeHsvS || request.IncludeHsvV;
        if (!anyDetail)
        {
            return ColorResult.Ok(null);
        }

        var (hue, hslS, hslL) = RgbToHsl(rgba.R, rgba.G, rgba.B);
        var (_, hsvS, hsvV) = RgbToHsv(rgba.R, rgba.G, rgba.B);

        if (request.IncludeA)
            dict["a"] = (double)rgba.A;
        if (request.IncludeR)
            dict["r"] = (double)rgba.R;
        if (request.IncludeG)
            dict["g"] = (double)rgba.G;
        if (request.IncludeB)
            dict["b"] = (double)rgba.B;
        if (request.IncludeHue)
            dict["hue"] = hue;
        if (request.IncludeHslS)
            dict["hslS"] = hslS;
        if (request.IncludeHslL)
            dict["hslL"] = hslL;
        if (request.IncludeHsvS)
            dict["hsvS"] = hsvS;
        if (request.IncludeHsvV)
            dict["hsvV"] = hsvV;

        // value and textValue hold the same string; opaque red with OutputFormat "rgba" gives
        // "rgba(255,0,0,1)" for both.
        var colorText = FormatColorText(rgba, request.OutputFormat);
        if (request.IncludeTextValue)
            dict["textValue"] = colorText;
        if (request.IncludeValue)
            dict["value"] = colorText;

        return ColorResult.Ok(dict);
    }

    /// <summary>
    /// A null key means HEX_RGB, and unrecognized keys also fall back to uppercase #RRGGBB, so
    /// formatting never fails. Alpha becomes a 0–1 fraction with at most two decimals: A 128 gives
    /// 128/255 ≈ 0.502, printed as 0.5.
    /// </summary>
    internal static string FormatColorText((byte A, byte R, byte G, byte B) rgba, string? formatKey)
    {
        var key = (formatKey ?? "HEX_RGB").Trim().ToLowerInvariant();
        var alpha = rgba.A / 255.0;
        // For A 255, R 255, G 128, B 0: hex_argb gives #FFFF8000, dot_argb gives 255,255,128,0,
        // and float_rgba gives 1f, 0.5f, 0f, 1f.
        return key switch
        {
            "hex_rgb" => $"#{rgba.R:X2}{rgba.G:X2}{rgba.B:X2}",
            "hex_argb" => $"#{rgba.A:X2}{rgba.R:X2}{rgba.G:X2}{rgba.B:X2}",
            "rgba" => FormattableString.Invariant($"rgba({rgba.R},{rgba.G},{rgba.B},{alpha:0.##})"),
            "rgb" => FormattableString.Invariant($"rgb({rgba.R},{rgba.G},{rgba.B})"),
            "dot_rgb" => FormattableString.Invariant($"{rgba.R},{rgba.G},{rgba.B}"),
            "dot_rgba" => FormattableString.Invariant($"{rgba.R},{rgba.G},{rgba.B},{rgba.A}"),
            "dot_argb" => FormattableString.Invariant($"{rgba.A},{rgba.R},{rgba.G},{rgba.B}"),
            "float_rgba" => FormattableString.Invariant($"{rgba.R / 255.0:0.##}f, {rgba.G / 255.0:0.##}f, {rgba.B / 255.0:0.##}f, {alpha:0.##}f"),
            "hsla" or "hsl" => FormatHslText(rgba, key == "hsla"),
            "hsv_hsb" => FormatHsvText(rgba),
            _ => $"#{rgba.R:X2}{rgba.G:X2}{rgba.B:X2}"
        };
    }

    private static string FormatHslText((byte A, byte R, byte G, byte B) rgba, bool includeAlpha)
    {
        var (h, s, l) = RgbToHsl(rgba.R, rgba.G, rgba.B);
        if (includeAlpha)
            return FormattableString.Invariant($"hsla({h:0.#},{s:0.#}%,{l:0.#}%,{rgba.A / 255.0:0.##})");
        return FormattableString.Invariant($"hsl({h:0.#},{s:0.#}%,{l:0.#}%)");
    }

    /// <summary>
    /// Unlike the HSL text, saturation and value carry no % sign; red gives 0°,100,100.
    /// </summary>
    private static string FormatHsvText((byte A, byte R, byte G, byte B) rgba)
    {
        var (h, s, v) = RgbToHsv(rgba.R, rgba.G, rgba.B);
        return FormattableString.Invariant($"{h:0.#}°,{s:0.#},{v:0.#}");
    }

    /// <summary>
    /// Lightness is the midpoint of the largest and smallest scaled channel, and saturation divides
    /// their spread by max+min or by 2−max−min depending on the lightness half. For (255,0,0) this
    /// gives max 1, min 0, l 0.5 and s 100, so the result is (0, 100, 50).
    /// </summary>
    private static (double H, double S, double L) RgbToHsl(byte r, byte g, byte b)
    {
        var red = r / 255.0;
        var green = g / 255.0;
        var blue = b / 255.0;
        var max = Math.Max(red, Math.Max(green, blue));
        var min = Math.Min(red, Math.Min(green, blue));
        var delta = max - min;
        var l = (max + min) / 2.0;
        // A gray has no spread, so hue and saturation are 0; (128,128,128) gives (0, 0, ≈50.2).
        // Returning here also keeps a zero delta out of the divisions below.
        if (delta <= double.Epsilon)
            return (0, 0, l * 100);

        var s = l <= 0.5 ? (delta / (max + min)) * 100 : (delta / (2 - max - min)) * 100;
        double h;
        // Hue depends on which channel is largest, tested red, then green, then blue. With red
        // largest and green below blue, adding 6 keeps hue within 0–360: (255,0,128) gives (−0.502
        // + 6)·60 ≈ 329.9. Blue largest, as in (0,0,255), gives 4·60 = 240.
        if (Math.Abs(max - red) < double.Epsilon)
            h = ((green - blue) / delta + (green < blue ? 6 : 0)) * 60;
        else if (Math.Abs(max - green) < double.Epsilon)
            h = ((blue - red) / delta + 2) * 60;
        else
            h = ((red - green) / delta + 4) * 60;
        return (h, s, l * 100);
    }

    private static (double H, double S, double V) RgbToHsv(byte r, byte g, byte b)
    {
        var red = r / 255.0;
        var green = g / 255.0;
        var blue = b / 255.0;
        var max = Math.Max(red, Math.Max(green, blue));
        var min = Math.Min(red, Math.Min(green, blue));
        var delta = max - min;
        // Beyond this check max is above 0, so delta / max cannot divide by zero; red gives (0,
        // 100, 100).
        if (delta <= double.Epsilon)
            return (0, 0, max * 100);

        double h;
        if (Math.Abs(max - red) < double.Epsilon)
            h = ((green - blue) / delta + (green < blue ? 6 : 0)) * 60;
        else if (Math.Abs(max - green) < double.Epsilon)
            h = ((blue - red) / delta + 2) * 60;
        else
            h = ((red - green) / delta + 4) * 60;
        return (h, (delta / max) * 100, max * 100);
    }

    /// <summary>
    /// Any other form, such as rgba(...), 3-digit hex or a color name, returns false and leaves
    /// rgba at its default value.
    /// </summary>
    private static bool TryParseColor(string input, out (byte A, byte R, byte G, byte B) rgba)
    {
        rgba = default;
        var text = input.Trim();
        if (text.StartsWith('#'))
            text = text[1..];

        if (text.Length is 6 or 8 && IsHex(text))
        {
            // #80FF0000 gives A 128, R 255, G 0, B 0; six digits get alpha 255.
            if (text.Length == 8)
            {
                rgba.A = byte.Parse(text[..2], System.Globalization.NumberStyles.HexNumber,
                    System.Globalization.CultureInfo.InvariantCulture);
                text = text[2..];
            }
            else
            {
                rgba.A = 255;
            }

            rgba.R = byte.Parse(text[..2], System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
            rgba.G = byte.Parse(text.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
            rgba.B = byte.Parse(text.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
            return true;
        }

        // The prefix is matched ignoring case, and the parts are trimmed, so "RGB( 255, 128, 0 )"
        // parses. A part above 255, a decimal, or a part count other than three gives false.
        if (text.StartsWith("rgb(", StringComparison.OrdinalIgnoreCase) && text.EndsWith(')'))
        {
            var parts = text[4..^1].Split(',', StringSplitOptions.TrimEntries);
            if (parts.Length != 3)
                return false;
            if (!byte.TryParse(parts[0], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var red) ||
                !byte.TryParse(parts[1], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var green) ||
                !byte.TryParse(parts[2], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var blue))
                return false;
            rgba.A = 255;
            rgba.R = red;
            rgba.G = green;
            rgba.B = blue;
            return true;
        }

        return false;
    }

    private static bool IsHex(string text)
    {
        foreach (var c in text)
        {
            if (!Uri.IsHexDigit(c))
                return false;
        }

        return true;
    }
}
