using System.Reflection;

namespace MiviRix.Core;

/// <summary>
/// Las marcas (logos incrustados como recursos). Los logos se leen del recurso
/// embebido una sola vez.
/// </summary>
public static class Brand
{
    public static byte[]? Info { get; } = Load("brand_info.png");

    /// <summary>Versión redonda del logo; si no existe, el logo normal.</summary>
    public static byte[]? InfoRounded { get; } = Load("brand_info_redondo.png") ?? Info;

    public static byte[]? AiLight { get; } = Load("brand_ai_claro.png");

    /// <summary>Fragmento HTML con las marcas enlazadas a su web.</summary>
    public static string HtmlLogos()
    {
        if (Info == null || AiLight == null) return ""; // sin recursos: nada que mostrar
        return $"<div style=\"margin-bottom:8px\"><a href=\"https://{CompanyInfo.WebHardware}\">" +
               $"<img alt=\"{CompanyInfo.WebHardware}\" height=\"34\" src=\"data:image/png;base64,{System.Convert.ToBase64String(Info)}\"></a>" +
               $"&nbsp;&nbsp;<a href=\"https://{CompanyInfo.WebSoftware}\">" +
               $"<img alt=\"{CompanyInfo.WebSoftware}\" height=\"34\" src=\"data:image/png;base64,{System.Convert.ToBase64String(AiLight)}\"></a></div>";
    }

    private static byte[]? Load(string name)
    {
        try
        {
            var asm = typeof(Brand).Assembly;
            var res = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(name, System.StringComparison.OrdinalIgnoreCase));
            if (res == null) return null;
            using var s = asm.GetManifestResourceStream(res)!;
            using var ms = new System.IO.MemoryStream();
            s.CopyTo(ms);
            return ms.ToArray();
        }
        catch { return null; }
    }
}
