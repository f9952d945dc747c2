using System.Globalization;

namespace MiviRix.Core.Settings;

/// <summary>Paleta de MiviRix, fuente única: valores en #RRGGBB para el
/// tema oscuro y el claro, más los colores de acento.</summary>
public static class ThemePalette
{
    public const string DefaultAccent = "windows";

    /// <summary>Superficies y neutros (oscuro, claro).</summary>
    public static readonly IReadOnlyDictionary<string, (string Dark, string Light)> Colors =
        new Dictionary<string, (string, string)>
        {
            ["Bg0"] = ("#1A1A1A", "#EFEFEF"), ["Bg1"] = ("#202020", "#F5F5F5"),
            ["Card"] = ("#2B2B2B", "#FFFFFF"), ["CardHover"] = ("#333333", "#F2F2F2"),
            ["Line"] = ("#3B3B3B", "#E0E0E0"), ["LineBright"] = ("#505050", "#C4C4C4"),
            ["Ink"] = ("#FFFFFF", "#1A1A1A"), ["Ink2"] = ("#CFCFCF", "#4F4F4F"),
            ["Ink3"] = ("#A3A3A3", "#616161"),
            ["Blue"] = ("#60CDFF", "#005FB8"), ["Green"] = ("#6CCB5F", "#0F7B0F"),
            ["Amber"] = ("#FFC83D", "#8A5100"), ["Red"] = ("#FF99A4", "#C42B1C"),
            ["Violet"] = ("#B4A0FF", "#6B4FBB")
        };

    public static readonly IReadOnlyList<AccentOption> Accents =
    [
        new("windows", "Azul Windows", "#60CDFF", "#005FB8"),
        new("cian", "Cian MiviRix", "#22D3EE", "#0E7490"),
        new("azul", "Azul", "#60A5FA", "#1D4ED8"),
        new("turquesa", "Turquesa", "#2DD4BF", "#0F766E"),
        new("violeta", "Violeta", "#A78BFA", "#6D28D9"),
        new("indigo", "Indigo", "#A5ADFB", "#4338CA")
    ];

    /// <summary>
    /// A null or unknown key falls back to Accents[0], so the first entry should stay the
    /// DefaultAccent one.
    /// </summary>
    public static AccentOption Accent(string? key) =>
        Accents.FirstOrDefault(a => a.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
        ?? Accents[0];

    /// <summary>Tinta legible sobre el acento: casi negra en el tema oscuro
    /// (el acento es claro), blanca en el claro (el acento es oscuro).</summary>
    public static string AccentInk(bool light) => light ? "#FFFFFF" : "#04121C";

    /// <summary>
    /// An unknown key throws KeyNotFoundException. Only keys in Colors are accepted.
    /// </summary>
    public static string Hex(string key, bool light)
        => light ? Colors[key].Light : Colors[key].Dark;

    /// <summary>#RRGGBB (o ARGB de 8 dígitos) ⇒ bytes R, G, B.</summary>
    public static (byte r, byte g, byte b) Parse(string hex)
    {
        hex = hex.TrimStart('#');
        // Drops the alpha digits, e.g. "#FF60CDFF" becomes "60CDFF", which gives (96, 205, 255).
        // Other lengths are not checked: fewer than 6 digits throws.
        if (hex.Length == 8) hex = hex[2..];
        return (byte.Parse(hex[..2], NumberStyles.HexNumber),
                byte.Parse(hex[2..4], NumberStyles.HexNumber),
                byte.Parse(hex[4..6], NumberStyles.HexNumber));
    }

    private static double Lin(byte c)
    {
        var x = c / 255.0;
        // sRGB to linear light, e.g. 255 gives 1.0 and 0 gives 0.
        return x <= 0.04045 ? x / 12.92 : Math.Pow((x + 0.055) / 1.055, 2.4);
    }

    public static double Luminance(string hex)
    {
        var (r, g, b) = Parse(hex);
        // The weights add up to 1, so white gives 1.0 and black gives 0.
        return 0.2126 * Lin(r) + 0.7152 * Lin(g) + 0.0722 * Lin(b);
    }

    /// <summary>Contraste WCAG entre dos colores (operando en luminancia,
    /// independiente de cuál sea el más claro).</summary>
    public static double Contrast(string a, string b)
    {
        var la = Luminance(a);
        var lb = Luminance(b);
        // The +0.05 keeps the ratio between 1 and 21. White on black gives 1.05 / 0.05 = 21.
        return (Math.Max(la, lb) + 0.05) / (Math.Min(la, lb) + 0.05);
    }
}
