/*
 * Holds one scheduled copy job's settings: the source paths, a destination and when it runs.
 * Defaults on every property make a new instance usable at once.
 */
using System.Text.Json.Serialization;

namespace MiviRix.Core.Maintenance;

/// <summary>Trabajo de copia programada: archivos/carpetas → destino.</summary>
public sealed class BackupJob
{
    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens, and the range keeps the first 8, so each
    /// default Id is 8 characters long.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N")[..8];
    public string Name { get; set; } = "Mis documentos";
    public List<string> Sources { get; set; } = new();
    public string Destination { get; set; } = "";
    public BackupSchedule Schedule { get; set; } = BackupSchedule.Weekly;
    public string Time { get; set; } = "20:00";
    public DayOfWeek Day { get; set; } = DayOfWeek.Friday;
    public DateTimeOffset? LastRun { get; set; }
    public int LastCode { get; set; } = -1;
}
