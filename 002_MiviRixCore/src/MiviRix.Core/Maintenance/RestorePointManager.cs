using System.Runtime.InteropServices;
using System.Management;

namespace MiviRix.Core.Maintenance;

public sealed record RestorePointInfo(int Sequence, string Description, DateTime Created);

/// <summary>
/// Puntos de restauración de Windows — la red de seguridad de verdad.
/// MiviRix los crea a mano, semanalmente con una tarea programada y de forma automática
/// si no hay uno de la última semana. Todo con comandos nativos del propio Windows
/// (Checkpoint-Computer, schtasks, SystemRestore por WMI) sin PowerShell interactivo.
/// Windows solo crea un punto cada 24 horas: si ya hay uno reciente no se crea otro y eso
/// también se cuenta como cubierto.
/// </summary>
public static class RestorePointManager
{
    public static string FullName(string name)
    {
        // Only letters, digits and " -_.,()/" survive, so a quote in the name cannot close the
        // single-quoted -Description string built in CreateAsync.
        var clean = new string((name ?? "").Where(c =>
            char.IsLetterOrDigit(c) || " -_.,()/".Contains(c)).ToArray()).Trim();
        // The name is capped at 60 characters, before the "MiviRix - " prefix and the timestamp
        // are added.
        if (clean.Length > 60) clean = clean[..60];
        return $"MiviRix - {(clean.Length == 0 ? "Punto manual" : clean)} - {DateTime.Now:dd/MM/yyyy HH:mm}";
    }

    public static async Task<(bool ok, string message)> CreateAsync(string name, CancellationToken ct = default)
    {
        var full = FullName(name);
        // UTF-8 console output matches OutputKind.Utf8 below. The TP_OK, TP_WARN and TP_ERR
        // markers are what the checks after the run look for.
        var ps = "[Console]::OutputEncoding=[Text.Encoding]::UTF8; $w=$null; try { " +
            $"Checkpoint-Computer -Description '{full}' -RestorePointType MODIFY_SETTINGS " +
            "-WarningVariable w -WarningAction SilentlyContinue -ErrorAction Stop; " +
            "if ($w) { 'TP_WARN: ' + ($w -join ' ') } else { 'TP_OK' } } catch { 'TP_ERR: ' + $_.Exception.Message; exit 1 }";
        var r = await Repairs.CommandRunner.RunAsync(new Repairs.CommandSpec(
            "powershell", new[] { "-NoProfile", "-NonInteractive", "-ExecutionPolicy", "Bypass", "-Command", ps },
            TimeSpan.FromMinutes(5), Repairs.OutputKind.Utf8), ct: ct);
        var o = r.StandardOutput;

        if (o.Contains("TP_OK")) return (true, "Punto de restauración creado: " + FullName(name));
        // 1440 minutes is 24 hours. A warning that mentions it means Windows skipped the point
        // because one already exists, and that counts as success.
        if (o.Contains("TP_WARN") && o.Contains("1440"))
            return (true, "Ya hay un punto de restauración de las últimas 24 horas: Windows no crea " +
                "otro hasta manana, y ese sirve para volver atrás.");
        // Windows words this message in the system language, so both English and Spanish forms are
        // matched.
        var low = o.ToLowerInvariant();
        if (low.Contains("disabled") || low.Contains("deshabilit") || low.Contains("desactiv") || low.Contains("0x80042306"))
            return (false, "Restaurar sistema está desactivado: activa la protección del sistema " +
                "en la unidad C: (botón Protección del sistema).");
        if (low.Contains("access") || low.Contains("acceso"))
            return (false, "Hay que abrir MiviRix como administrador para crear puntos de restauración.");
        return (false, "No se ha podido crear el punto de restauración. " + o.Replace("TP_ERR:", "").Trim());
    }

    /// <summary>Los puntos de restauración, más recientes primero; null si no se pueden leer (hace falta ser administrador).</summary>
    public static IReadOnlyList<RestorePointInfo>? List()
    {
        var list = new System.Collections.Generic.List<RestorePointInfo>();
        try
        {
            // Reading this class needs administrator rights. Any failure returns null rather than
            // an empty list, so callers can tell "none" from "unreadable".
            using var s = new ManagementObjectSearcher(@"root\default",
                "SELECT SequenceNumber, Description, CreationTime FROM SystemRestore");
            foreach (var o in s.Get().Cast<ManagementObject>())
            {
                DateTime created;
                { var when = o["CreationTime"] as string;
                    // A point with no CreationTime gets MinValue and sorts last.
                    created = when != null ? ManagementDateTimeConverter.ToDateTime(when) : DateTime.MinValue; }
                list.Add(new RestorePointInfo(Convert.ToInt32(o["SequenceNumber"]),
                    o["Description"]?.ToString() ?? "", created));
            }
        }
        catch { return null; }
        // Más recientes primero, que es lo que interesa al decidir cuál usar.
        return list.OrderByDescending(p => p.Created).ToList();
    }

    /// <summary>Red de seguridad silenciosa: si no hay un punto de la última semana, crea
    /// uno. No molesta si ya hay uno o si no hay privilegios.</summary>
    public static async Task<string?> AutoIfDueAsync(CancellationToken ct)
    {
        if (!Repairs.ActionLog.IsElevated) return null;
        // An unreadable or empty list leaves last null, which also leads to creating a point.
        var last = List()?.FirstOrDefault();
        if (last != null && last.Created > DateTime.Now.AddDays(-7)) return null;
        var (ok, msg) = await CreateAsync("Automático semanal", ct);
        Repairs.ActionLog.Note("Punto de restauración automático: " + msg);
        // A failure is only logged; the caller gets null, the same as when nothing was due.
        return ok ? msg : null;
    }

    /// <summary>
    /// The backslash places the task inside a MiviRix folder in Task Scheduler.
    /// </summary>
    const string TaskName = @"MiviRix\Punto de restauración semanal";

    public static async Task<(bool ok, string message)> ScheduleWeeklyAsync()
    {
        // The description is built inside the task, so it carries the date of each run, not the
        // date it was scheduled.
        var payload = "powershell -NoProfile -WindowStyle Hidden -Command Checkpoint-Computer " +
            "-Description ('MiviRix - Automático semanal - ' + (Get-Date -Format 'dd/MM/yyyy HH:mm')) " +
            "-RestorePointType MODIFY_SETTINGS";
        // /F replaces an existing task with the same name. SYSTEM with HIGHEST runs it elevated
        // with nobody logged on.
        var r = await Repairs.CommandRunner.RunAsync(new Repairs.CommandSpec(
            "schtasks", new[] { "/Create", "/F", "/TN", TaskName, "/SC", "WEEKLY", "/D", "SUN",
                "/ST", "12:00", "/RU", "SYSTEM", "/RL", "HIGHEST", "/TR", payload },
            TimeSpan.FromSeconds(30), Repairs.OutputKind.Oem), ct: CancellationToken.None);
        return r.Success
            ? (true, "Programado: cada domingo a las 12:00 Windows creará un punto de restauración " +
                "con la fecha, aunque MiviRix esté cerrado.")
            : (false, "Windows no ha aceptado la programación: " + r.Output.Trim());
    }

    public static async Task<bool> UnscheduleWeeklyAsync()
    {
        var r = await Repairs.CommandRunner.RunAsync(new Repairs.CommandSpec(
            "schtasks", new[] { "/Delete", "/F", "/TN", TaskName }, TimeSpan.FromSeconds(30), Repairs.OutputKind.Oem),
            ct: CancellationToken.None);
        return r.Success;
    }

    public static async Task<bool> IsWeeklyScheduledAsync()
    {
        try
        {
            var r = await Repairs.CommandRunner.RunAsync(new Repairs.CommandSpec(
                "schtasks", new[] { "/Query", "/TN", TaskName }, TimeSpan.FromSeconds(15), Repairs.OutputKind.Oem),
                ct: CancellationToken.None);
            // A successful query means the task exists.
            return r.Success;
        }
        catch { return false; }
    }
}
