/*
 * Converts hardware snapshots, system specs and diagnostic reports to JSON text with
 * System.Text.Json, passing it the matching type metadata from MiviRixJsonContext.Default.
 */
using MiviRix.Core.Models;
using MiviRix.Core.Reports;

namespace MiviRix.Core.Serialization;

public static class MiviRixJson
{
    /// <summary>
    /// The overload is chosen by the argument's compile-time type, so each call uses the metadata
    /// for that type.
    /// </summary>
    public static string Serialize(HardwareSnapshot snapshot)
        => System.Text.Json.JsonSerializer.Serialize(snapshot, MiviRixJsonContext.Default.HardwareSnapshot);

    public static string Serialize(SystemSpecs specs)
        => System.Text.Json.JsonSerializer.Serialize(specs, MiviRixJsonContext.Default.SystemSpecs);

    public static string Serialize(DiagnosticReport report)
        => System.Text.Json.JsonSerializer.Serialize(report, MiviRixJsonContext.Default.DiagnosticReport);
}
