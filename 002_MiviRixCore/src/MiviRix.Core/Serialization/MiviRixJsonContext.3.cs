using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MiviRix.Core.Serialization;

/// <summary>
/// Contexto de serialización JSON trim-safe (AOT) para los contratos que se
/// guardan o exportan.
/// </summary>
[JsonSourceGenerationOptions(
    UseStringEnumConverter = true,
    WriteIndented = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]

// ── Contratos no-genéricos ──
[JsonSerializable(typeof(Models.HardwareSnapshot))]
[JsonSerializable(typeof(Models.SystemSpecs))]
[JsonSerializable(typeof(Reports.DiagnosticReport))]
[JsonSerializable(typeof(Tools.StressTestResult))]
[JsonSerializable(typeof(Models.SecurityStatus))]
[JsonSerializable(typeof(Models.HealthReport))]
[JsonSerializable(typeof(Reports.EquipmentRecord))]
[JsonSerializable(typeof(List<Maintenance.BackupJob>))]

public sealed partial class MiviRixJsonContext : JsonSerializerContext;
