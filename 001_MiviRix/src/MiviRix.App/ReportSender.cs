/*
 * Saves diagnostic reports to a local folder and offers ways to open, show or launch things, but
 * never sends anything itself. The chosen destination is kept as an enum name in its own text file
 * in the data folder. SaveAsync reads that destination, asks WritableFolder for a folder it has
 * just proven writable, and builds a name with FileBase. It then tries a PDF on a background task
 * and writes HTML when HTML was requested or the PDF step threw, returning the PDF error text for
 * the caller to show.
 */
using System.IO;
using System.Runtime.InteropServices;
using MiviRix.Core.Repairs;
using MiviRix.Core.Reports;
using MiviRix.Core.Tools;

namespace MiviRix.App;

/// <summary>
/// Guarda el informe localmente y ofrece los caminos para llevarlo al servicio técnico. No hay
/// envío en segundo plano: el usuario siempre revisa y elige dónde enviarlo.
/// </summary>
public static class ReportSender
{
    /// <summary>
    /// Shell known-folder lookup, used only by DownloadsFolder; a return value of 0 means success.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid,
        uint flags, IntPtr token, out string path);

    private static readonly string SettingsFile = Path.Combine(App.DataFolder, "destino_informes.txt");
    /// <summary>
    /// Known-folder id passed to SHGetKnownFolderPath to locate the user's Downloads folder.
    /// </summary>
    private static readonly Guid DownloadsId = new("374DE290-123F-4565-9164-39C4925E467B");

    public static ReportDestination Destination
    {
        get
        {
            try
            {
                // A missing file, a read error or text that does not parse as a ReportDestination
                // all fall through to Escritorio.
                if (File.Exists(SettingsFile)
                    && Enum.TryParse(File.ReadAllText(SettingsFile).Trim(), out ReportDestination d))
                    return d;
            }
            catch { }
            return ReportDestination.Escritorio;
        }
        set
        {
            // Creates the data folder first so the first save works; failures are only logged, so
            // the getter keeps returning the default.
            try { Directory.CreateDirectory(App.DataFolder); File.WriteAllText(SettingsFile, value.ToString()); }
            catch (Exception ex) { App.Log(ex); }
        }
    }

    /// <summary>
    /// Any value other than Descargas maps to the desktop.
    /// </summary>
    public static string FolderOf(ReportDestination d) => d == ReportDestination.Descargas
        ? DownloadsFolder()
        : Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

    private static string WritableFolder(ReportDestination preferred)
    {
        var other = preferred == ReportDestination.Escritorio ? ReportDestination.Descargas : ReportDestination.Escritorio;
        // Order matters: portable mode tries its own reports folder first, otherwise the app's
        // Informes subfolder is the last resort. For example, Descargas outside portable mode
        // tries Downloads, then Desktop, then DataFolder\Informes.
        string[] candidates = PortableMode.IsActive
            ? [PortableMode.ReportsFolder, FolderOf(preferred), FolderOf(other)]
            : [FolderOf(preferred), FolderOf(other), Path.Combine(App.DataFolder, "Informes")];

        foreach (var candidate in candidates)
        {
            try
            {
                Directory.CreateDirectory(candidate);
                // A randomly named probe file tests real write access, which CreateDirectory alone
                // does not prove when the folder already exists.
                var probe = Path.Combine(candidate, $".mivirix_{Guid.NewGuid():N}.tmp");
                File.WriteAllText(probe, "ok");
                File.Delete(probe);
                return candidate;
            }
            catch (Exception ex)
            {
                App.Log(new IOException($"No se puede escribir en {candidate}: {ex.Message}", ex));
            }
        }
        // Reached only when every candidate threw; the temp folder is returned without a probe.
        return Path.GetTempPath();
    }

    public static string SaveText(string fileName, string content)
    {
        var dir = WritableFolder(Destination);
        var path = Path.Combine(dir, fileName);
        // UTF8Encoding(true) writes a byte order mark, unlike the HTML report, which is written
        // without one.
        File.WriteAllText(path, content, new System.Text.UTF8Encoding(true));
        return path;
    }

    private static string FileBase(DiagnosticReport report, string folder)
    {
        // Keeps only letters, digits, '-' and '_' so the name is a valid file name, e.g. "Mi
        // PC.01" becomes "MiPC01".
        var pc = new string(report.Specs.ComputerName.Where(ch => char.IsLetterOrDigit(ch) || ch is '-' or '_')
                                                    .ToArray());
        string kind = report.Basic ? "Básico" : "Completo";
        // The timestamp has minute resolution, so two saves of the same kind within one minute
        // target the same base name.
        return Path.Combine(folder, $"Informe_{kind}_MiviRix_{pc}_{DateTime.Now:yyyyMMdd_HHmm}");
    }

    /// <summary>Guarda el informe como PDF (o HTML). Devuelve la ruta y, si algo falla, avisa.</summary>
    public static async Task<(string Path, bool IsPdf, string? PdfError)> SaveAsync(DiagnosticReport report, bool html)
    {
        var folder = WritableFolder(Destination);
        var file = FileBase(report, folder);
        string? pdfError = null;

        if (!html)
        {
            try
            {
                var logo = LoadLogo();
                // Generation runs on the thread pool so the calling thread stays free while the
                // PDF is built.
                var bytes = await Task.Run(() => PdfReportGenerator.Generate(report, logo));
                await File.WriteAllBytesAsync(file + ".pdf", bytes);
                return (file + ".pdf", true, null);
            }
            catch (Exception ex)
            {
                // Any failure in generating or writing the PDF is logged, and its message is kept
                // for the fallback result.
                App.Log(ex);
                pdfError = ex.Message;
            }
        }

        // Reached when html is true or the PDF step failed; PdfError is null only in the first
        // case.
        var markup = await Task.Run(() => HtmlReportGenerator.Generate(report));
        await File.WriteAllTextAsync(file + ".html", markup, new System.Text.UTF8Encoding(false));
        return (file + ".html", false, pdfError);
    }

    /// <summary>Instrucciones concretas de envío.</summary>
    public static string Instructions(string path) =>
        $"""
         Informe guardado en:
         {path}

         Para enviarlo a GarriNor:

         WhatsApp:  +34 600 000 000
            Abre el chat, pulsa el clip (adjuntar) > Documento y elige el archivo.
            También puedes arrastrar el archivo a la ventana de WhatsApp.

         Correo:  soporte@servicio-tecnico.example
            Crea un correo nuevo y adjunta el archivo.

         Se abrirá la carpeta con el archivo seleccionado.
         """;

    /// <returns>false si no se pudo abrir (se registra en el diario).</returns>
    public static bool OpenUrl(string url)
    {
        // ShellLauncher returns null on success or an error text otherwise.
        var error = ShellLauncher.Open(url, ActionLog.IsElevated);
        if (error is null) return true;
        // The URL is cut to 80 characters in the log entry.
        App.Log(new InvalidOperationException($"No se ha podido abrir {url[..Math.Min(80, url.Length)]}: {error}"));
        return false;
    }

    public static void RunTool(string file, string arguments = "")
    {
        // Primero tal cual; si falla, se busca en System32.
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(file, arguments) { UseShellExecute = true }); return; }
        catch (Exception ex) { App.Log(ex); }
        try
        {
            // The retry runs only if the file exists in System32; otherwise nothing starts and
            // only the first exception is logged.
            var p = Path.Combine(Core.NativeSystem.System32, file);
            if (File.Exists(p)) System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo(p, arguments) { UseShellExecute = true });
        }
        catch (Exception ex) { App.Log(ex); }
    }

    public static void ShowInFolder(string path)
    {
        // "/select," opens Explorer with the file highlighted; the path is quoted so spaces
        // survive.
        try { System.Diagnostics.Process.Start(SystemTools.Resolve("explorer.exe"), $"/select,\"{path}\""); }
        catch (Exception ex) { App.Log(ex); }
    }

    private static string DownloadsFolder()
    {
        // A non-zero result, an empty path or an exception falls back to UserProfile\Downloads.
        try { if (SHGetKnownFolderPath(DownloadsId, 0, IntPtr.Zero, out var p) == 0 && p.Length > 0) return p; }
        catch { }
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
    }

    private static byte[]? LoadLogo()
    {
        try
        {
            // The logo is read from an embedded pack resource; null is returned when it is missing
            // or unreadable.
            var info = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Assets/MiviRix.png"));
            if (info is null) return null;
            using var ms = new MemoryStream();
            info.Stream.CopyTo(ms);
            return ms.ToArray();
        }
        catch { return null; }
    }
}
