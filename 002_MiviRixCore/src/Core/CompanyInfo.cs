namespace MiviRix.Core;

public static class CompanyInfo
{
    public const string Name = "Servicios Informáticos Ejemplo";
    /// <summary>NIF/CIF del titular para los textos legales; vacío si no se muestra.</summary>
    public const string TaxId = "";
    public const string Phone = "+34 600 000 000";
    public const string WhatsAppNumber = "34600000000";
    public const string Email = "contacto@taller-ejemplo.example";
    public const string WebHardware = "taller-ejemplo.example";
    public const string WebSoftware = "software-ejemplo.example";
    public const string Tagline = "Personas. Tecnología. Resultados.";

    /// <summary>
    /// Instalador completo de MiviRix, descargado por HTTPS.
    /// </summary>
    public const string DownloadUrl = "https://taller-ejemplo.example/mivirix/MiviRix.exe";

    /// <summary>
    /// Manifiesto de actualizaciones. Según el ejecutable sea de 64 o 32 bits, el
    /// programa consulta su propio manifiesto para ofrecer siempre la versión correcta.
    /// </summary>
    public static string UpdateManifestUrl => Environment.Is64BitProcess
        ? "https://taller-ejemplo.example/mivirix/version.json"
        : "https://taller-ejemplo.example/mivirix/version-x86.json";
}
