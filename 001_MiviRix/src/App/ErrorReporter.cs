using System.IO;
using System.IO.Compression;
using System.Management;
using System.Text;
using System.Windows;
using MiviRix.Core.Localization;
using MiviRix.Core.Repairs;

namespace MiviRix.App;

/// <summary>Prepara un paquete con lo que MiviRix tiene guardado para que GarriNor sepa
/// por qué algo ha fallado. El paquete se deja en el Escritorio.</summary>
public static class ErrorReporter
{
    private const string SupportEmail = "soporte@informes.example";
    private const string SupportWhatsApp = "34600000000";

    /// <summary>Lo que se manda, para enseñárselo al usuario antes de mandar nada.</summary>
    public const string Contents =
        "Registro de errores de MiviRix, últimas acciones realizadas, versión de MiviRix y de Windows y modelo del equipo. No incluye documentos, fotos ni contraseñas.";

    /// <summary>Registro de errores de la aplicación.</summary>
    public static string ErrorLog => Path.Combine(App.DataFolder, "error.log");

    public static bool HasErrors => File.Exists(ErrorLog) && new FileInfo(ErrorLog).Length > 0;

    public static string BuildPackage(string? note = null)
    {
        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            $"MiviRix-informe-fallo-{DateTime.Now:yyyyMMdd-HHmm}.zip");
        if (File.Exists(path)) File.Delete(path);

        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);

        var info = new StringBuilder();
        info.AppendLine($"MiviRix {AppInfo.Version}");
        info.AppendLine($"Fecha: {DateTime.Now:dd/MM/yyyy HH:mm}");
        info.AppendLine($"Windows: {Environment.OSVersion.VersionString} · {(Environment.Is64BitOperatingSystem ? "64" : "32")} bits");
        info.AppendLine($"Administrador: {(ActionLog.IsElevated ? "si" : "no")}");
        info.AppendLine($"Idioma: {Tr.Language}");
        if (TryModel() is { Length: > 0 } model) info.AppendLine($"Equipo: {model}");
        if (!string.IsNullOrWhiteSpace(note)) info.AppendLine().AppendLine("Nota: " + note);
        AddText(zip, "info.txt", info.ToString());

        if (File.Exists(ErrorLog)) AddText(zip, "error.log", Tail(ErrorLog, 300_000));

        string actions = Core.AppData.Logs;
        if (Directory.Exists(actions))
        {
            // Solo los últimos registros de acciones: el resto no aporta nada y el zip pesaría más.
            foreach (var f in new DirectoryInfo(actions).GetFiles("*.log", SearchOption.AllDirectories)
                         .OrderByDescending(f => f.LastWriteTime).Take(3))
                AddText(zip, "acciones/" + f.Name, Tail(f.FullName, 100_000));
        }

        return path;
    }

    private static string? TryModel()
    {
        try
        {
            using var cs = new ManagementObjectSearcher("SELECT Manufacturer, Model FROM Win32_ComputerSystem");
            foreach (var o in cs.Get())
                return $"{o["Manufacturer"]} {o["Model"]}".Trim();
        }
        catch { }
        return null;
    }

    private static string Tail(string path, int max)
    {
        try
        {
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            if (stream.Length > max) stream.Seek(-max, SeekOrigin.End);
            using var reader = new StreamReader(stream, Encoding.UTF8);
            return reader.ReadToEnd();
        }
        // Si no se puede leer, el paquete lo dice en lugar del contenido.
        catch (Exception ex) { return "(no se pudo leer: " + ex.Message + ")"; }
    }

    private static void AddText(ZipArchive zip, string name, string text)
    {
        using var stream = zip.CreateEntry(name).Open();
        using var w = new StreamWriter(stream, new UTF8Encoding(false));
        w.Write(text);
    }

    private static string Message(string zip) => Tr.F(
        "Hola, MiviRix {0} ha tenido un fallo. Os adjunto el informe: {1}", AppInfo.Version, Path.GetFileName(zip));

    public static void SendByEmail(string zip)
    {
        string subject = Uri.EscapeDataString(Tr.F("Informe de fallo de MiviRix {0}", AppInfo.Version));
        ReportSender.OpenUrl("mailto:" + SupportEmail + "?subject=" + subject + "&body=" + Uri.EscapeDataString(Message(zip)));
        ReportSender.ShowInFolder(zip);
    }

    public static void SendByGmail(string zip)
    {
        string subject = Uri.EscapeDataString(Tr.F("Informe de fallo de MiviRix {0}", AppInfo.Version));
        ReportSender.OpenUrl("https://mail.google.com/mail/?view=cm&fs=1&to=" + SupportEmail +
                             "&su=" + subject + "&body=" + Uri.EscapeDataString(Message(zip)));
        ReportSender.ShowInFolder(zip);
    }

    public static void SendByWhatsApp(string zip)
    {
        ReportSender.OpenUrl("https://wa.me/" + SupportWhatsApp + "?text=" + Uri.EscapeDataString(Message(zip)));
        ReportSender.ShowInFolder(zip);
    }
}
