namespace MiviRix.Core;

/// <summary>
/// Carpeta de MiviRix: logs y copias de seguridad. Por defecto está en la
/// carpeta local de datos de aplicación del usuario; se puede cambiar.
/// </summary>
public static class AppData
{
    public static string Folder { get; set; } =
        System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
            "MiviRix");

    public static string Logs => System.IO.Path.Combine(Folder, "Logs");
    public static string Backups => System.IO.Path.Combine(Folder, "Backups");
}
