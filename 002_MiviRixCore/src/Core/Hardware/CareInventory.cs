using System;
using System.Collections.Generic;
using System.Linq;

namespace MiviRix.Core.Hardware;

/// <summary>
/// Copias de seguridad y arranque: estado declarado en el registro de Windows (OneDrive y
/// Historial de archivos son claves bien conocidas) y el tiempo de arranque que el propio
/// Windows calcula y registra en el log Diagnostics-Performance tras cada boot (evento 100).
/// </summary>
public sealed record BackupStatus
{
    /// <summary>Alguna cuenta de OneDrive iniciada en este equipo.</summary>
    public bool OneDriveSignedIn { get; init; }
    /// <summary>OneDrive protege actualmente las carpetas del usuario (escritorio o documentos).</summary>
    public bool OneDriveProtectsFolders { get; init; }
    /// <summary>
    /// True only when a positive protected-up-to time was recorded.
    /// </summary>
    public bool FileHistoryOn { get; init; }
    /// <summary>Última vez que Historial de archivos copió a salvo (Protected Up To Time).</summary>
    public DateTime? FileHistoryLast { get; init; }
    /// <summary>
    /// A signed-in OneDrive account that does not cover the user folders does not count.
    /// </summary>
    public bool HasAnyBackup => OneDriveProtectsFolders || FileHistoryOn;
}

public sealed record BootInfo
{
    /// <summary>
    /// LastSeconds and AverageSeconds are null when no event gave a usable time.
    /// </summary>
    public double? LastSeconds { get; init; }
    public double? AverageSeconds { get; init; }
    public int Samples { get; init; }
}

public static class CareInventory
{
    /// <summary>Copia de seguridad declarada vía registro (estado explícito: lectura sin elevación).</summary>
    public static BackupStatus ReadBackup()
    {
        bool signedIn = false, protectsFolders = false, fileHistory = false;
        DateTime? historyLast = null;

        // An exception stops the scan, but flags already set stay as they are.
        try
        {
            using var accounts = Microsoft.Win32.Registry.CurrentUser
                .OpenSubKey(@"Software\Microsoft\OneDrive\Accounts");
            var folders = new List<string>();
            // A missing Accounts key yields no accounts. An account counts only if it has both
            // UserFolder and UserEmail.
            foreach (var scope in accounts?.GetSubKeyNames() ?? Array.Empty<string>())
            {
                using var acc = accounts!.OpenSubKey(scope);
                var userFolder = acc?.GetValue("UserFolder") as string;
                if (string.IsNullOrEmpty(userFolder)) continue;
                if (acc!.GetValue("UserEmail") is string email && email.Length > 0)
                {
                    signedIn = true;
                    folders.Add(userFolder);
                }
            }
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            var docs = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            protectsFolders = folders.Any(f =>
                desktop.StartsWith(f, StringComparison.OrdinalIgnoreCase)
                || docs.StartsWith(f, StringComparison.OrdinalIgnoreCase));
        }
        catch { }

        try
        {
            using var fh = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                @"Software\Microsoft\Windows\CurrentVersion\FileHistory");
            // The value must be a QWORD (long) FILETIME above zero. FromFileTime converts it to
            // local time.
            if (fh?.GetValue("ProtectedUpToTime") is long ft && ft > 0)
            {
                fileHistory = true;
                historyLast = DateTime.FromFileTime(ft);
            }
        }
        catch { }

        return new BackupStatus
        {
            OneDriveSignedIn = signedIn,
            OneDriveProtectsFolders = protectsFolders,
            FileHistoryOn = fileHistory,
            FileHistoryLast = historyLast,
        };
    }

    /// <summary>
    /// Tiempo de los últimos arranques registrados en el evento 100 (BootTime en milisegundos,
    /// tomado a partir del quinto dato del evento).
    /// </summary>
    public static BootInfo ReadBoot()
    {
        // At most 10 events are read, and a null result becomes an empty list.
        var events = SoftwareInventory.QueryEvents("Microsoft-Windows-Diagnostics-Performance/Operational",
            "*[System[(EventID=100)]]", 10) ?? new();
        var seconds = new List<double>();
        foreach (var e in events)
        {
            // Non-numeric fields become −1. The first four are skipped, and the first value
            // between 1 s and 1 h is taken in ms. If none is found, FirstOrDefault gives 0 and the
            // event is dropped. For example, 23456 gives 23.456 s.
            double ms = e.Data.Select(d => double.TryParse(d, out double v) ? v : -1)
                .Skip(4).FirstOrDefault(v => v > 1000 && v < 3_600_000);
            if (ms > 0) seconds.Add(ms / 1000d);
        }
        return new BootInfo
        {
            LastSeconds = seconds.Count > 0 ? seconds[0] : null,
            AverageSeconds = seconds.Count > 0 ? seconds.Average() : null,
            Samples = seconds.Count,
        };
    }
}
