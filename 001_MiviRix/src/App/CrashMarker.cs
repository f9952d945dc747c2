using System.Diagnostics;
using System.IO;
using System.Windows;
using MiviRix.Core.Localization;

namespace MiviRix.App;

/// <summary>Marca de cierre inesperado y tiempos de arranque. Si MiviRix cae del todo, deja una marca
/// que el siguiente arranque usa para ofrecer el envío del informe; además registra cuánto tarda en
/// pintarse la primera ventana.</summary>
public static class CrashMarker
{
    private static string MarkerPath => Path.Combine(App.DataFolder, "cierre_inesperado.txt");

    /// <summary>Registro con los últimos tiempos de arranque.</summary>
    private static string StartupLogPath => Path.Combine(App.DataFolder, "arranque.log");

    /// <summary>Reloj que arranca con el proceso.</summary>
    public static readonly Stopwatch Startup = Stopwatch.StartNew();

    /// <summary>Hitos del arranque, con el tiempo transcurrido en cada uno.</summary>
    public static readonly List<string> Marks = [];
    public static void Mark(string what)
    {
        lock (Marks) Marks.Add($"{Startup.ElapsedMilliseconds,6} ms  {what}");
    }

    /// <summary>Milisegundos desde el inicio hasta la primera pintura de la ventana.</summary>
    public static long FirstRenderMs { get; private set; }

    public static void Write(Exception? ex)
    {
        try
        {
            Directory.CreateDirectory(App.DataFolder);
            File.WriteAllText(MarkerPath,
                DateTime.Now.ToString("dd/MM/yyyy HH:mm") + "\n" + ex?.GetType().Name + ": " + ex?.Message);
        }
        catch { }
    }

    /// <summary>Si la última vez MiviRix se cerró solo, ofrece enviar el informe; si el cierre fue normal, no dice nada.</summary>
    public static void OfferReportIfNeeded(Window owner)
    {
        if (App.IsDevSnapshot) return;
        string marker;
        try
        {
            if (!File.Exists(MarkerPath)) return;
            marker = File.ReadAllText(MarkerPath);
            File.Delete(MarkerPath); // se avisa una sola vez, y aunque luego el envío falle
        }
        catch { return; }

        string[] parts = marker.Split('\n', 2);
        string when = parts[0].Trim();
        string detail = parts.Length > 1 ? parts[1].Trim() : "";

        if (MessageBox.Show(owner,
                Tr.F("MiviRix se cerró inesperadamente el {0}.", when) + "\n\n" +
                Tr.T("¿Quieres enviar el informe del fallo a GarriNor por WhatsApp para que lo arreglemos? Se abrirá WhatsApp con el mensaje y la carpeta con el archivo para adjuntarlo; tú decides si lo envías."),
                "MiviRix", MessageBoxButton.YesNo, MessageBoxImage.Information) != MessageBoxResult.Yes) return;

        try { ErrorReporter.SendByWhatsApp(ErrorReporter.BuildPackage(Tr.F("Cierre inesperado: {0}", detail))); }
        catch (Exception ex) { App.Log(ex); }
    }

    public static void RecordStartup()
    {
        try
        {
            long ms = Startup.ElapsedMilliseconds;
            FirstRenderMs = ms;
            if (App.IsDevSnapshot) return;
            Directory.CreateDirectory(App.DataFolder);
            var lines = File.Exists(StartupLogPath) ? File.ReadAllLines(StartupLogPath).TakeLast(19).ToList() : [];
            lines.Add($"{DateTime.Now:yyyy-MM-dd HH:mm:ss}\t{ms} ms\t{AppInfo.Version}");
            File.WriteAllLines(StartupLogPath, lines);
            Trace.WriteLine($"[MiviRix] Arranque: {ms} ms"); // visible en la salida del depurador
        }
        catch { }
    }
}
