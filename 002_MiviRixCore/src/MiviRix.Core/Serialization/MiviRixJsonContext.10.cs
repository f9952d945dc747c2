using System.Text.Json;
using System.Text.Json.Serialization;
using MiviRix.Core.Models;
using MiviRix.Core.Reports;
using MiviRix.Core.Tools;
using MiviRix.Core.Maintenance;

namespace MiviRix.Core.Serialization;

/// <summary>
/// Fuente de serialización source-generated para JSON. Cubre los tipos
/// que serializamos en la app: snapshots de hardware, specs, reportes,
/// resultados de stress test, estado de seguridad, health reports,
/// registros de equipo y trabajos de backup.
///
/// Salida indentada, nombres en camelCase, nulls omitidos y enums como string.
/// </summary>
[JsonSerializable(typeof(HardwareSnapshot))]
[JsonSerializable(typeof(SystemSpecs))]
[JsonSerializable(typeof(DiagnosticReport))]
[JsonSerializable(typeof(StressTestResult))]
[JsonSerializable(typeof(SecurityStatus))]
[JsonSerializable(typeof(HealthReport))]
[JsonSerializable(typeof(EquipmentRecord))]
[JsonSerializable(typeof(List<BackupJob>))]
[JsonSourceGenerationOptions(
    WriteIndented = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    UseStringEnumConverter = true)]
public sealed partial class MiviRixJsonContext : JsonSerializerContext;
